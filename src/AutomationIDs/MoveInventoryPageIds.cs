/*
 * Holds identifier strings for the move-inventory flow, in origin, stock, serial and confirm
 * groups, all under the "MoveInventoryPage" prefix. The fixed ids are computed once when the class
 * is first used. Only StockSerial builds a string on each call, so ids can be made for serial
 * numbers known only at run time.
 */
namespace Core.AutomationIDs
{
    public static class MoveInventoryPageIds
    {
        const string Prefix = "MoveInventoryPage";

        public static readonly string Root = AutomationIdGenerator.GenerateID(Prefix, "Root");
        public static readonly string CarouselView = AutomationIdGenerator.GenerateID(Prefix, "CarouselView");
        public static readonly string NextButton = AutomationIdGenerator.GenerateID(Prefix, "NextButton");
        public static readonly string PreviousButton = AutomationIdGenerator.GenerateID(Prefix, "PreviousButton");

        public static readonly string OriginCarousel = AutomationIdGenerator.GenerateID(Prefix, "OriginCarousel");
        public static readonly string OriginLocationSearchBar = AutomationIdGenerator.GenerateID(Prefix, "OriginLocationSearchBar");

        public static readonly string StockCarousel = AutomationIdGenerator.GenerateID(Prefix, "StockCarousel");
        public static readonly string StockItemSearchBar = AutomationIdGenerator.GenerateID(Prefix, "StockItemSearchBar");
        public static readonly string StockItemCollectionView = AutomationIdGenerator.GenerateID(Prefix, "StockItemCollectionView");
        public static readonly string StockSaveButton = AutomationIdGenerator.GenerateID(Prefix, "StockSaveButton");
        public static readonly string StockCancelButton = AutomationIdGenerator.GenerateID(Prefix, "StockCancelButton");
        public static readonly string MoveAllButton = AutomationIdGenerator.GenerateID(Prefix, "MoveAllButton");
        public static readonly string StockPickerEntry = AutomationIdGenerator.GenerateID(Prefix, "StockPickerEntry");
        public static readonly string SerialPopup = AutomationIdGenerator.GenerateID(Prefix, "SerialPopup");
        public static readonly string SerialSearchBar = AutomationIdGenerator.GenerateID(Prefix, "SerialSearchBar");
        public static readonly string SerialListView = AutomationIdGenerator.GenerateID(Prefix, "SerialListView");
        public static readonly string SerialCloseButton = AutomationIdGenerator.GenerateID(Prefix, "SerialCloseButton");

        /// <summary>
        /// These two use the suffix verbatim, giving
        /// "MoveInventoryPage_StockPickerIncreaseLabelButton" and its Decrease counterpart.
        /// </summary>
        public static readonly string StockPickerIncreaseLabelButton = AutomationIdGenerator.GenerateID(Prefix, "StockPickerIncreaseLabelButton");
        public static readonly string StockPickerDecreaseLabelButton = AutomationIdGenerator.GenerateID(Prefix, "StockPickerDecreaseLabelButton");

        public static readonly string ConfirmCarousel = AutomationIdGenerator.GenerateID(Prefix, "ConfirmCarousel");
        public static readonly string ConfirmLocationSearchBar = AutomationIdGenerator.GenerateID(Prefix, "ConfirmLocationSearchBar");
        public static readonly string ConfirmCollectionView = AutomationIdGenerator.GenerateID(Prefix, "ConfirmCollectionView");
        public static readonly string ConfirmButton = AutomationIdGenerator.GenerateID(Prefix, "ConfirmButton");

        /// <summary>
        /// Builds a fresh string on each call and caches nothing. The suffix itself starts with
        /// "MoveInventoryPage_", so the prefix appears twice: serial "A1" gives
        /// "MoveInventoryPage_MoveInventoryPage_RemoveStockSerial_A1". A null or empty serial gives
        /// a value ending in "RemoveStockSerial_", and any code that matches these ids must use
        /// this exact form.
        /// </summary>
        public static string StockSerial(string serialNumber)
        {
            return AutomationIdGenerator.GenerateID(Prefix, "MoveInventoryPage_RemoveStockSerial_" + serialNumber);
        }
    }
}

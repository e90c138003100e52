/*
 * Holds the stock-adjustment screen's identifier strings, each built once by joining
 * "StockAdjustmentPage", an underscore and a suffix. Several suffixes repeat those in
 * CycleCountPageIds, and only the prefix keeps the two sets of values distinct.
 */
namespace Core.AutomationIDs
{
    public static class StockAdjustmentPageIds
    {
        const string Prefix = "StockAdjustmentPage";

        public static readonly string Root = AutomationIdGenerator.GenerateID(Prefix, "Root");
        /// <summary>
        /// The suffix is used verbatim, so this value is "StockAdjustmentPage_LocationSAYT".
        /// </summary>
        public static readonly string LocationSAYT = AutomationIdGenerator.GenerateID(Prefix, "LocationSAYT");
        public static readonly string LotOrSerialEntry = AutomationIdGenerator.GenerateID(Prefix, "LotOrSerialEntry");
        public static readonly string ExpiryDatePicker = AutomationIdGenerator.GenerateID(Prefix, "ExpiryDatePicker");
        public static readonly string NoteEntry = AutomationIdGenerator.GenerateID(Prefix, "NoteEntry");
        /// <summary>
        /// Each stepper has three separate ids, one for its entry and one for each of its two
        /// buttons, e.g. "StockAdjustmentPage_FoundStepperDecrease".
        /// </summary>
        public static readonly string FoundStepperEntry = AutomationIdGenerator.GenerateID(Prefix, "FoundStepperEntry");
        public static readonly string FoundStepperIncrease = AutomationIdGenerator.GenerateID(Prefix, "FoundStepperIncrease");
        public static readonly string FoundStepperDecrease = AutomationIdGenerator.GenerateID(Prefix, "FoundStepperDecrease");
        public static readonly string DamagedStepperEntry = AutomationIdGenerator.GenerateID(Prefix, "DamagedStepperEntry");
        public static readonly string DamagedStepperIncrease = AutomationIdGenerator.GenerateID(Prefix, "DamagedStepperIncrease");
        public static readonly string DamagedStepperDecrease = AutomationIdGenerator.GenerateID(Prefix, "DamagedStepperDecrease");
        public static readonly string SaveButton = AutomationIdGenerator.GenerateID(Prefix, "SaveButton");
        public static readonly string CancelButton = AutomationIdGenerator.GenerateID(Prefix, "CancelButton");
    }
}

/*
 * Holds string keys that identify app-wide messages: per-screen orientation switches, list reloads
 * and selections, rotation locks, page refreshes, and start and finish notices for downloads.
 * Sender and receiver must use the same constant. Each value here is distinct, so no two keys
 * collide.
 */
namespace Core
{
    public static class Message
    {
        /// <summary>
        /// As const fields, these values are copied into every assembly that uses them, so a
        /// changed value needs those assemblies rebuilt too.
        /// </summary>
        public const string ReceivePortrait = "ReceivePortrait";
        public const string ReceiveLandscape = "ReceiveLandscape";

        public const string PickListPortrait = "PickListPortrait";
        public const string PickListLandscape = "PickListLandscape";

        public const string PickItemListPortrait = "PickItemListPortrait";
        public const string PickItemListLandscape = "PickItemListLandscape";

        public const string PickCOSerialButtonStatus = "PickCOSerialButtonStatus";
        public const string PickTOSerialButtonStatus = "PickTOSerialButtonStatus";

        public const string CycleListPortrait = "CycleListPortrait";
        public const string CycleListLandscape = "CycleListLandscape";
        public const string CycleDataListReload = "CycleDataListReload"; 
        public const string CycleDataShowCheckbox = "CycleDataShowCheckbox";
        public const string CycleDataHideCheckbox = "CycleDataHideCheckbox";
        public const string CycleDataItemSelected = "CycleDataItemSelected";
        public const string CycleDataItemHeaderChanged = "CycleDataItemHeaderChanged";

        /// <summary>
        /// The value is SetCycleCountContent, not the field name, so matching on the field name's
        /// text would miss it.
        /// </summary>
        public const string CylceContent = "SetCycleCountContent";

        public const string LockPortraitMode = "LockPortraitMode";
        public const string LockLandscapeMode = "LockLandscapeMode";
        public const string UnlockRotation = "UnlockRotation";

        public const string InventoryListLandscape = "InventoryListLandscape";
        public const string InventoryListPortrait = "InventoryListPortrait";

        public const string ServerChanged = "ServerChanged";
        public const string RefreshReceivePage = "RefreshReceivePage"; 
        public const string RefreshPickPage = "RefreshPickPage";

        public const string ReceiveWOPOMissingSupplier = "ReceiveWOPOMissingSupplier";
        public const string ReceiveWOPOUpdateGeneralLocation = "ReceiveWOPOUpdateGeneralLocation";
        public const string ReceiveWOPOSerialButtonStatus = "ReceiveWOPOSerialButtonStatus";

        public const string ForceUnfocus = "ForceUnfocus";

        public const string ShowSupplierPicker = "ShowSupplierPicker";

        public const string UpdateWarehouseOnHomePage = "UpdateWarehouseOnHomePage";

        public const string UpdateStockAdjustementItem = "UpdateStockAdjustementItem";

        /// <summary>
        /// Unlike the keys above, these six values are readable phrases with spaces. Matching is by
        /// exact text, so changing the wording changes the key.
        /// </summary>
        public const string RefDownloadStarted = "Reference database download started";
        public const string RefDownloadCompleted = "Reference database download completed";
        
        public const string InvDownloadStarted = "Inventory download started";
        public const string InvDownloadCompleted = "Inventory download completed";

        public const string CoreDownloadStarted = "Core download started";
        public const string CoreDownloadCompleted = "Core download completed";
    }
}

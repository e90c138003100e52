/*
 * Holds identifier strings for toolbar entries, built once from the shared helper with the
 * "ToolbarSettings" prefix; unlike the page classes here, it has no Root field.
 */
namespace Core.AutomationIDs
{
    public static class ToolbarIds
    {
        const string Prefix = "ToolbarSettings";

        /// <summary>
        /// The suffixes already end in "Toolbar", so values read like
        /// "ToolbarSettings_SettingsToolbar" and "ToolbarSettings_QuickSyncToolbar".
        /// </summary>
        public static readonly string SettingsToolbar = AutomationIdGenerator.GenerateID(Prefix, "SettingsToolbar");
        public static readonly string OneToOneToolbar = AutomationIdGenerator.GenerateID(Prefix, "OneToOneToolbar");
        public static readonly string ChangeWarehouseToolbar = AutomationIdGenerator.GenerateID(Prefix, "ChangeWarehouseToolbar");
        public static readonly string QuickSyncToolbar = AutomationIdGenerator.GenerateID(Prefix, "QuickSyncToolbar");
        public static readonly string QuickReceiveToolbar = AutomationIdGenerator.GenerateID(Prefix, "QuickReceiveToolbar");
        public static readonly string AutoFillFoundCountsToolbar = AutomationIdGenerator.GenerateID(Prefix, "AutoFillFoundCountsToolbar");
        public static readonly string CycleCountMenuToolbar = AutomationIdGenerator.GenerateID(Prefix, "CycleCountMenuToolbar");
        public static readonly string InventoryZeroStockToolbar = AutomationIdGenerator.GenerateID(Prefix, "InventoryZeroStockToolbar");
    }
}

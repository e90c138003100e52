/*
 * Holds the settings screen's identifier strings, built once from the shared helper.
 */
namespace Core.AutomationIDs
{
    public static class SettingIds
    {
        /// <summary>
        /// The prefix is "SettingsPage" while the class is SettingIds, so SyncButton is
        /// "SettingsPage_SyncButton"; those strings, not the class name, are what must match.
        /// </summary>
        const string Prefix = "SettingsPage";

        public static readonly string Root = AutomationIdGenerator.GenerateID(Prefix, "Root");
        public static readonly string ChangeWarehouseButton = AutomationIdGenerator.GenerateID(Prefix, "ChangeWarehouseButton");
        public static readonly string CameraScannerSwitch = AutomationIdGenerator.GenerateID(Prefix, "CameraScannerSwitch");
        public static readonly string OneToOneSwitch = AutomationIdGenerator.GenerateID(Prefix, "OneToOneSwitch");
        public static readonly string PartiallyAllocatedSwitch = AutomationIdGenerator.GenerateID(Prefix, "PartiallyAllocatedSwitch");
        public static readonly string SyncButton = AutomationIdGenerator.GenerateID(Prefix, "SyncButton");
        public static readonly string EmailSupportButton = AutomationIdGenerator.GenerateID(Prefix, "EmailSupportButton");
    }
}

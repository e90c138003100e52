/*
 * Holds the dashboard's identifier strings, each built once from the shared prefix-and-suffix
 * helper.
 */
namespace Core.AutomationIDs
{
    public static class HomePageIds
    {
        /// <summary>
        /// The prefix is "DashboardPage", not the class name, so UserAvatar is
        /// "DashboardPage_UserAvatar".
        /// </summary>
        const string Prefix = "DashboardPage";

        public static readonly string Root = AutomationIdGenerator.GenerateID(Prefix, "Root");
        public static readonly string NavigationMenu = AutomationIdGenerator.GenerateID(Prefix, "NavigationMenu");
        public static readonly string UserLoginLabel = AutomationIdGenerator.GenerateID(Prefix, "UserLoginLabel");
        public static readonly string WarehouseLabel = AutomationIdGenerator.GenerateID(Prefix, "WarehouseLabel");
        public static readonly string UserAvatar = AutomationIdGenerator.GenerateID(Prefix, "UserAvatar");
    }
}

/*
 * Holds the inventory screen's identifier strings, each built once on first use of the class by
 * joining "InventoryPage", an underscore and the field's suffix.
 */
namespace Core.AutomationIDs
{
    public static class InventoryPageIds
    {
        const string Prefix = "InventoryPage";

        public static readonly string Root = AutomationIdGenerator.GenerateID(Prefix, "Root");
        public static readonly string Spinner = AutomationIdGenerator.GenerateID(Prefix, "Spinner");
        public static readonly string SearchBar = AutomationIdGenerator.GenerateID(Prefix, "SearchBar");
        public static readonly string ListView = AutomationIdGenerator.GenerateID(Prefix, "ListView");
        /// <summary>
        /// Each suffix here matches its field name, e.g. LocationBreakdownModal becomes
        /// "InventoryPage_LocationBreakdownModal".
        /// </summary>
        public static readonly string LocationBreakdownListView = AutomationIdGenerator.GenerateID(Prefix, "LocationBreakdownListView");
        public static readonly string LocationBreakdownModal = AutomationIdGenerator.GenerateID(Prefix, "LocationBreakdownModal");
        public static readonly string UnexpectedButton = AutomationIdGenerator.GenerateID(Prefix, "UnexpectedButton");
    }
}

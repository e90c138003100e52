/*
 * Builds fixed identifier strings for the cycle-count screens by joining one class prefix and a
 * per-field suffix with an underscore, through the internal helper that every id class in this
 * namespace calls. Each field is computed once, when the class is first touched, and is then read
 * as a plain string that nothing changes afterwards. Because every value here starts with
 * "CycleCountPage_", a suffix reused in another class still yields a distinct string.
 */
namespace Core.AutomationIDs
{
    /// <summary>
    /// Internal to the assembly, so outside callers see only the finished strings on the public
    /// classes, not the joining rule.
    /// </summary>
    internal static class AutomationIdGenerator
    {
        /// <summary>
        /// Plain concatenation with no checks: GenerateID("CycleCountPage", "Root") gives
        /// "CycleCountPage_Root". A null part adds nothing, so a null id gives "CycleCountPage_",
        /// and an id that already contains underscores is kept as it is.
        /// </summary>
        internal static string GenerateID(string prefix, string id)
        {
            return prefix + "_" + id;
        }
    }

    public static class CycleCountPageIds
    {
        /// <summary>
        /// Const, so it is fixed at compile time and available to every static initializer below
        /// regardless of their textual order; changing it changes every value in this class.
        /// </summary>
        const string Prefix = "CycleCountPage";

        public static readonly string Root = AutomationIdGenerator.GenerateID(Prefix, "Root");
        /// <summary>
        /// The value comes from the suffix, not the field name, so it is
        /// "CycleCountPage_CycleCountList".
        /// </summary>
        public static readonly string CylceCountList = AutomationIdGenerator.GenerateID(Prefix, "CycleCountList");
        public static readonly string LocationSearchBar = AutomationIdGenerator.GenerateID(Prefix, "LocationSearchBar");

        public static readonly string LocationsModal = AutomationIdGenerator.GenerateID(Prefix, "LocationsModal");
        public static readonly string LocationList = AutomationIdGenerator.GenerateID(Prefix, "LocationList");
        public static readonly string LocationModalCancelButton = AutomationIdGenerator.GenerateID(Prefix, "LocationModalCancelButton");
        public static readonly string AddNewCycleCountButton = AutomationIdGenerator.GenerateID(Prefix, "AddNewCycleCountButton");

        /// <summary>
        /// The new-count, detail, modal and stepper groups below all keep the CycleCountPage
        /// prefix, so ids for every sub-screen share one set of strings; nothing checks for
        /// repeats, so two equal suffixes would give two fields the same value.
        /// </summary>
        public static readonly string NewCycleCountPage = AutomationIdGenerator.GenerateID(Prefix, "NewCycleCountPage");
        public static readonly string NewCycleCountSearchBar = AutomationIdGenerator.GenerateID(Prefix, "NewCycleCountSearchBar");
        public static readonly string NewCycleCountLocationList = AutomationIdGenerator.GenerateID(Prefix, "NewCycleCountLocationList");
        public static readonly string SearchByLocationButton = AutomationIdGenerator.GenerateID(Prefix, "SearchByLocationButton");
        public static readonly string SearchByItemButton = AutomationIdGenerator.GenerateID(Prefix, "SearchByItemButton");
        public static readonly string SaveNewCycleCountButton = AutomationIdGenerator.GenerateID(Prefix, "SaveNewCycleCountButton");
        public static readonly string CancelNewCycleCountButton = AutomationIdGenerator.GenerateID(Prefix, "CancelNewCycleCountButton");

        public static readonly string CycleCountDetailPage = AutomationIdGenerator.GenerateID(Prefix, "CycleCountDetailPage");
        public static readonly string CompleteLocationMenuButton = AutomationIdGenerator.GenerateID(Prefix, "CompleteLocationMenuButton");
        public static readonly string AddUnexpectedItemMenuButton = AutomationIdGenerator.GenerateID(Prefix, "AddUnexpectedItemMenuButton");
        public static readonly string RemoveLocationMenuButton = AutomationIdGenerator.GenerateID(Prefix, "RemoveLocationMenuButton");
        public static readonly string CancelMenuButton = AutomationIdGenerator.GenerateID(Prefix, "CancelMenuButton");

        public static readonly string ItemSearchBar = AutomationIdGenerator.GenerateID(Prefix, "ItemSearchBar");
        public static readonly string ItemList = AutomationIdGenerator.GenerateID(Prefix, "ItemList");
        public static readonly string CycleCountDetailCancelButton = AutomationIdGenerator.GenerateID(Prefix, "CycleCountDetailCancelButton");
        public static readonly string SaveDraftButton = AutomationIdGenerator.GenerateID(Prefix, "SaveDraftButton");
        public static readonly string SaveCycleCountButton = AutomationIdGenerator.GenerateID(Prefix, "SaveCycleCountButton");
        public static readonly string EmailEntry = AutomationIdGenerator.GenerateID(Prefix, "EmailEntry");

        public static readonly string RemoveLocationModal = AutomationIdGenerator.GenerateID(Prefix, "RemoveLocationModal");
        public static readonly string RemoveLocationConfirmButton = AutomationIdGenerator.GenerateID(Prefix, "RemoveLocationConfirmButton");
        public static readonly string RemoveLocationCancelButton = AutomationIdGenerator.GenerateID(Prefix, "RemoveLocationCancelButton");

        public static readonly string CompleteLocationModal = AutomationIdGenerator.GenerateID(Prefix, "CompleteLocationModal");
        public static readonly string CompleteLocationConfirmButton = AutomationIdGenerator.GenerateID(Prefix, "CompleteLocationConfirmButton");
        public static readonly string CompleteLocationCancelButton = AutomationIdGenerator.GenerateID(Prefix, "CompleteLocationCancelButton");

        public static readonly string CountModalPage = AutomationIdGenerator.GenerateID(Prefix, "CountModalPage");
        /// <summary>
        /// The increase and decrease ids are separate strings from the entry id, so each part of a
        /// stepper has its own value, e.g. "CycleCountPage_FoundStepperIncrease".
        /// </summary>
        public static readonly string FoundStepperEntry = AutomationIdGenerator.GenerateID(Prefix, "FoundStepperEntry");
        public static readonly string FoundStepperIncrease = AutomationIdGenerator.GenerateID(Prefix, "FoundStepperIncrease");
        public static readonly string FoundStepperDecrease = AutomationIdGenerator.GenerateID(Prefix, "FoundStepperDecrease");
        public static readonly string DamagedStepperEntry = AutomationIdGenerator.GenerateID(Prefix, "DamagedStepperEntry");
        public static readonly string DamagedStepperIncrease = AutomationIdGenerator.GenerateID(Prefix, "DamagedStepperIncrease");
        public static readonly string DamagedStepperDecrease = AutomationIdGenerator.GenerateID(Prefix, "DamagedStepperDecrease");
        public static readonly string DetailCountNotes = AutomationIdGenerator.GenerateID(Prefix, "DetailCountNotes");
        public static readonly string DetailCountSaveButton = AutomationIdGenerator.GenerateID(Prefix, "DetailCountSaveButton");
        public static readonly string DetailCountCancelButton = AutomationIdGenerator.GenerateID(Prefix, "DetailCountCancelButton");
        public static readonly string DetailCountItemSearchBar = AutomationIdGenerator.GenerateID(Prefix, "DetailCountItemSearchBar");
        /// <summary>
        /// StockAdjustmentPageIds uses the same suffixes, but the prefix keeps the values apart:
        /// "CycleCountPage_LotOrSerialEntry" versus "StockAdjustmentPage_LotOrSerialEntry".
        /// </summary>
        public static readonly string LotOrSerialEntry = AutomationIdGenerator.GenerateID(Prefix, "LotOrSerialEntry");
        public static readonly string ExpiryDatePicker = AutomationIdGenerator.GenerateID(Prefix, "ExpiryDatePicker");
    }
}

/*
 * Holds gaming-hall grid column names and header captions as static strings. Some are fixed
 * literals, while others come from WELVOLIA.Common.Resource.String. The resource-based values are
 * read once, when the class is first initialized. Later changes to what that lookup returns are
 * not picked up unless a field is reassigned.
 */
namespace WELVOLIA.CommonA.GamingHall
{
    public static class HeaderTitleGridColumnCollect
    {
        /// <summary>
        /// Literal values like this one are set in code and never pass through the resource lookup.
        /// </summary>
        public static string GRID_COLUMN_TERMINAL_ID = "TerminalId";
        /// <summary>
        /// Evaluated together with the other resource-based fields during static initialization,
        /// before any field of this class is first read.
        /// </summary>
        public static string GRID_COLUMN_PROVIDER_NAME = WELVOLIA.Common.Resource.String("STR_TERMINAL_REPORT_PROVIDER");
        public static string GRID_COLUMN_TERMINAL_NAME = WELVOLIA.Common.Resource.String("STR_UC_GAMINGHALL_COLLECTION_GRID_COLLECTIONS_TERMINAL");
        public static string GRID_COLUMN_LAST_COLLECTION_DATE = WELVOLIA.Common.Resource.String("STR_UC_GAMINGHALL_GRID_LAST_COLLECTION_DATE");
        public static string GRID_COLUMN_EXPECTED_BILLS = WELVOLIA.Common.Resource.String("STR_UC_GAMINGHALL_GRID_EXPECTED_BILLS");
        public static string GRID_COLUMN_EXPECTED_COINS = WELVOLIA.Common.Resource.String("STR_UC_GAMINGHALL_GRID_EXPECTED_COINS");
        public static string GRID_COLUMN_EXPECTED_TOTAL = WELVOLIA.Common.Resource.String("STR_UC_GAMINGHALL_GRID_EXPECTED_TOTAL");
        /// <summary>
        /// Holds the same text as GRID_COLUMN_FINAL_METERS, so a lookup by column name cannot tell
        /// these two apart.
        /// </summary>
        public static string GRID_COLUMN_METERS = "Meters";
        /// <summary>
        /// These captions are fixed literal text and stay the same whatever the resource lookup
        /// would return.
        /// </summary>
        public static string GRID_COLUMN_COLLECTED = "Recaudado";
        public static string GRID_COLUMN_DEPOSIT = "Depósito";
        public static string GRID_COLUMN_MONEY_COLLECTION_STATUS = "Estado";
        public static string GRID_COLUMN_MONEY_COLLECTION_ID = "CollectionId";
        public static string GRID_COLUMN_FINAL_METERS = "Meters";
        public static string GRID_COLUMN_COLLECTION_TYPE = "CollectionType";
        public static string GRID_COLUMN_RESULT = "Resultado Máquinas";
        /// <summary>
        /// Same value as GRID_COLUMN_MONEY_COLLECTION_ID; both name a column called CollectionId.
        /// </summary>
        public static string GRID_COLUMN_COLLECTION_ID = "CollectionId";
        public static string GRID_COLUMN_TERMINALS_NUMBER = WELVOLIA.Common.Resource.String("STR_UC_GAMINGHALL_GRID_NUMBER_OF_TERMINALS");
        public static string GRID_COLUMN_CASH_ADDED = WELVOLIA.Common.Resource.String("STR_UC_GAMINGHALL_GRID_CASH_ADDED");
        public static string GRID_COLUMN_TOTAL_RESULT = WELVOLIA.Common.Resource.String("STR_UC_GAMINGHALL_GRID_TOTAL_RESULT");
        /// <summary>
        /// Unlike GRID_COLUMN_PROVIDER_NAME, which holds a resource-based caption, this field and
        /// GRID_COLUMN_TERMINAL_NAME_SEL are fixed literal names.
        /// </summary>
        public static string GRID_COLUMN_PROVIDER_NAME_SEL = "ProviderName";
        public static string GRID_COLUMN_TERMINAL_NAME_SEL = "TerminalName";
        public static string GRID_COLUMN_USER_NAME = "Usuario";
        public static string GRID_COLUMN_WITHDRAWMONEY = "WithdrawMoney";
        public static string GRID_COLUMN_REFILL = "Refill";
        public static string GRID_COLUMN_EXPECTED = "Expected";
        public static string GRID_COLUMN_REAL_EXPECTED = "RealExpected";
        public static string GRID_COLUMN_REAL_EXPECTED_SEL = "RealExpectedSel";
        public static string GRID_COLUMN_DISPUTE = "Dispute";
    }
}

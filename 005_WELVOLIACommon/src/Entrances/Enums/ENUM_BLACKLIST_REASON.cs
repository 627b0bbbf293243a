using WELVOLIA.Common.Utilities.Attributes.Enums;

namespace WELVOLIA.Common.Entrances.Enums
{
    /// <summary>
    /// Codes are implicit from UNKNOWN = -1, so ALCOHOLIC is 0, COMPULSIVE_GAMBLER 1 and so on up
    /// to ONU at 6. Inserting a member before ONU shifts every later code, so add new reasons only
    /// before GENERIC_ERROR or with an explicit value. Error codes sit apart at 999 and 1000.
    /// </summary>
    public enum ENUM_BLACKLIST_REASON
    {
        /// <summary>
        /// Unknown
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_REASON_UNKNOWN")]
        UNKNOWN = -1,
        /// <summary>
        /// Alcoholic
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_REASON_ALCOHOLIC")]
        ALCOHOLIC,
        /// <summary>
        /// Compulsive gambler
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_REASON_COMPULSIVE_GAMBLER")]
        COMPULSIVE_GAMBLER,
        /// <summary>
        /// In debt with the casino
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_REASON_IN_DEBT")]
        IN_DEBT,
        /// <summary>
        /// Other
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_REASON_OTHER")]
        OTHER,
        /// <summary>
        /// Blocked
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_REASON_BLOCK")]
        BLOCK,
        /// <summary>
        /// UE INTERNAL USE
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_REASON_UE")]
        UE,
        /// <summary>
        /// ONU INTERNAL USE
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_REASON_ONU")]
        ONU,
        /// <summary>
        /// Generic error
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_REASON_GENERIC_ERROR")]
        GENERIC_ERROR = 999,
        /// <summary>
        /// Error of black list service
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_REASON_SERVICE_ERROR")]
        SERVICE_ERROR = 1000
    }
}

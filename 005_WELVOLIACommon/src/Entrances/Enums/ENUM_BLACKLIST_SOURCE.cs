using WELVOLIA.Common.Utilities.Attributes.Enums;

namespace WELVOLIA.Common.Entrances.Enums
{
    /// <summary>
    /// Represents source of blacklist data
    /// </summary>
    public enum ENUM_BLACKLIST_SOURCE
    {
        /// <summary>
        /// Indicates that operation was performed in local repository.
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_SOURCE_LOCAL")]
        LOCAL = 0,
        /// <summary>
        /// Indicates operation was performed in Excel worksheet.
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_SOURCE_EXTERNAL_FILE")]
        EXTERNAL_FILE = 1,
        /// <summary>
        /// Indicates operation was performed in external web service.
        /// </summary>
        [DescriptionResource("STR_ENUM_BLACKLIST_SOURCE_EXTERNAL_WS")]
        EXTERNAL_WS = 2
    } // ENUM_BLACKLIST_SOURCE
}

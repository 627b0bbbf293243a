/*
 * Actions an extended barred list import row can take, each tied to a resource string through
 * DescriptionResource; Unknown is -1, then Add, Delete and Update.
 */
using WELVOLIA.Common.Utilities.Attributes.Enums;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public enum ActionExtendImport
  {
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_UNKNOWN")]
    Unknown = -1,

    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_ADD")]
    Add = 0,

    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_DELETE")]
    Delete = 1,

    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_UPDATE")]
    Update = 2,
  };

}

/*
 * Actions an extended barred list import can apply to a row, each labelled by a resource string
 * key; Unknown (-1) reuses the blacklist reason's unknown label.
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
    Update = 2
  }
}

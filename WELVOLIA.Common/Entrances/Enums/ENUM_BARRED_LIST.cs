/*
 * Reasons a person can be barred and where a barred list entry came from; each value is labelled
 * by a resource string key for display.
 */
using WELVOLIA.Common.Utilities.Attributes.Enums;

namespace WELVOLIA.Common.Entrances.Enums
{
  /// <summary>
  /// UNKNOWN is -1 and the real reasons run from 0 to 7; the two error values, 999 and 1000, sit
  /// well above them.
  /// </summary>
  public enum ENUM_BLACKLIST_REASON
  {
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_UNKNOWN")]
    UNKNOWN = -1,
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_ALCOHOLIC")]
    ALCOHOLIC = 0,
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_COMPULSIVE_GAMBLER")]
    COMPULSIVE_GAMBLER = 1,
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_IN_DEBT")]
    IN_DEBT = 2,
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_OTHER")]
    OTHER = 3,
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_BLOCK")]
    BLOCK = 4,
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_UE")]
    UE = 5,
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_ONU")]
    ONU = 6,
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_SCJ")]
    SCJ = 7,
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_GENERIC_ERROR")]
    GENERIC_ERROR = 999,
    [DescriptionResource("STR_ENUM_BLACKLIST_REASON_SERVICE_ERROR")]
    SERVICE_ERROR = 1000,
  }

  /// <summary>
  /// Origin of an entry, numbered from 0: LOCAL, EXTERNAL_FILE or EXTERNAL_WS.
  /// </summary>
  public enum ENUM_BLACKLIST_SOURCE
  {
    [DescriptionResource("STR_ENUM_BLACKLIST_SOURCE_LOCAL")]
    LOCAL = 0,
    [DescriptionResource("STR_ENUM_BLACKLIST_SOURCE_EXTERNAL_FILE")]
    EXTERNAL_FILE = 1,
    [DescriptionResource("STR_ENUM_BLACKLIST_SOURCE_EXTERNAL_WS")]
    EXTERNAL_WS = 2,
  }
}

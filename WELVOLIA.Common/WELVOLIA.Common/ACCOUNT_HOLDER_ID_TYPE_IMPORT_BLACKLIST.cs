// ACCOUNT_HOLDER_ID_TYPE_IMPORT_BLACKLIST: the identification types of a black list import, moved
// unchanged from 006 ACCOUNT_HOLDER_ID_TYPE.cs (which stays out: its ACCOUNT_HOLDER_ID_TYPE is built
// from Bralavia.Constants.Legacy).
namespace WELVOLIA.Common
{
  /// <summary>
  /// Uses its own numbering, so an ACCOUNT_HOLDER_ID_TYPE value cannot be cast directly to this
  /// type; map by name.
  /// </summary>
  public enum ACCOUNT_HOLDER_ID_TYPE_IMPORT_BLACKLIST
  {
    DRIVE_LICENSE = 1,
    PASSPORT = 2,
    US_GOVERNMENT_CARD = 3,
    US_COAST_GUARD_CARD = 4,
    TRIBAL_CITIZESHIP_CARD = 5,
    US_MILITARY_ID = 6,
    CONCEALED_WEAPON_LICENSE = 7,
    RESIDENCE_CARD = 8,
    GREEN_CARD = 9,
    REENTRY_PERMIT = 10,
    CERTIFICATE_OF_NATURALIZATION = 11,
    SOCIAL_SECURITY = 12
  } // ACCOUNT_HOLDER_ID_TYPE_IMPORT_BLACKLIST
}

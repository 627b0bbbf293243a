/*
 * Numeric codes for the kinds of document or number that identify an account holder, and a second,
 * separately numbered list of the document kinds named for blacklist import.
 */
namespace Bralavia.Constants.Legacy
{
  /// <summary> Account holder identification type </summary>
  public enum ACCOUNT_HOLDER_ID_TYPE
  {
    UNKNOWN = 0,
    RFC     = 1, // Registro Federal de Contribuyentes 
    CURP    = 2, // Clave Única de Registro de Población
    OTHER   = 20,
    // Identification types for document validation
    PASSPORT = 21,
    DRIVE_LICENSE = 22,
    US_SOCIAL_SECURITY = 23,
    US_GOVERNMENT_CARD = 204,
    US_COAST_GUARD_CARD = 205,
    TRIBAL_CITIZESHIP_CARD = 206,
    US_MILITARY_ID = 207,
    CONCEALED_WEAPON_LICENSE = 208,
    RESIDENCE_CARD = 209,
    GREEN_CARD = 210,
    REENTRY_PERMIT = 211,
    CERTIFICATE_OF_NATURALIZATION = 212,
    US_SOCIAL_SECURITY_BZ = 190,
    /// <summary>
    /// These aliases reuse earlier values, so NONE equals UNKNOWN and SSN equals
    /// US_SOCIAL_SECURITY; each pair compares equal and is stored as the same number.
    /// </summary>
    NONE = UNKNOWN,
    MEXICO_RFC = RFC,
    MEXICO_CURP = CURP,
    DRIVER_LICENSE = DRIVE_LICENSE,
    SSN = US_SOCIAL_SECURITY,
    NationalId = 213,
    CpfOrCnpj = 214,
    RFC_HOMOCLAVE = 215,
    NIE = 216,
    OFFICIAL_ID1 = 217,
    OFFICIAL_ID2 = 218,
    DOCUMENT_ID1 = 219,
    DOCUMENT_ID2 = 220,
    ORDINARY_TAX_IDENTIFIER = 221,
    LIQUIDATION_AGENT_TAX_IDENTIFIER__COMMERCIAL_REGISTER_SHEET = 222,
    FOREIGN_STUDENT_NUMBER = 223,
    PC1 = 224,
    PC2 = 225,
    PC3 = 226,
    PC4 = 227,
    PC5 = 228,
    PC6 = 229,
    PC7 = 230,
    PC8 = 231,
    PC9 = 232,
    PC10 = 233,
    PC11 = 234,
    PC12 = 235,
  }

  /// <summary>
  /// Numbered from 1 on its own: PASSPORT is 2 here but 21 in ACCOUNT_HOLDER_ID_TYPE, so converting
  /// between the two enums has to match by name, not by cast.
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
  }
}

/*
 * Methods use powers of two from 1 to 32, with NONE at 0 and ROMCRC16 at 129, and the type has no
 * Flags attribute.
 */
using System.Security.Cryptography;


namespace WELVOLIA.Common
{
  public enum ENUM_AUTHENTICATION_METHOD
  {
    NONE        = 0,
    CRC16       = 1,
    CRC32       = 2,
    MD5         = 4,
    KOBETRON_I  = 8,
    KOBETRON_II = 16,
    SHA1        = 32,

    ROMCRC16    = 129
  }

  public enum ENUM_AUTHENTICATION_STATUS
  {
    UNKNOWN = 0,
    OK      = 1,
    ERROR   = 2,
    // The names the software validations use.
    AUTHENTICATION_STATUS_NOT_AVAILABLE = UNKNOWN,
    /// <summary>
    /// Aliases equal their short names; for example, AUTHENTICATION_STATUS_OK is 1.
    /// </summary>
    AUTHENTICATION_STATUS_OK = OK,
    AUTHENTICATION_STATUS_ERROR = ERROR,
  }

}

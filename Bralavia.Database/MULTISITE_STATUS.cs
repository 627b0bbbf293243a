namespace Bralavia.Database
{
  // The multisite state of this site (from 005 WGDB.cs), as WGDB.GetMultiSiteStatus reads it. The
  // names the newer code uses stand beside 005's with the same numbers.
  public enum MULTISITE_STATUS
  {
    UNKNOWN          = 0,
    NOT_MEMBER       = 1, // OUT
    MEMBER           = 20,
    MEMBER_CONNECTED = 21, // 20 + 1
    MEMBER_NOT_CONNECTED = 22, // 20 + 2

    CONNECTED        = MEMBER,
    CONNECTION_ALIVE = MEMBER_CONNECTED,
    CONNECTION_KO    = MEMBER_NOT_CONNECTED,
    OPEN             = MEMBER_CONNECTED,
  }
}

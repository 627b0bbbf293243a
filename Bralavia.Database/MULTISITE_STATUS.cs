namespace Bralavia.Database
{
  // The multisite state of this site, as WGDB.GetMultiSiteStatus reads it. CONNECTED, CONNECTION_ALIVE,
  // CONNECTION_KO and OPEN are other names for the same numbers.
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

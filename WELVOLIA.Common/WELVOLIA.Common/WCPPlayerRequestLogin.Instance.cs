// WCPPlayerRequestLogin (instance login): the kiosk login by track data and PIN that
// WCPPlayerRequest calls on an instance.
using System;

namespace WELVOLIA.Common
{
  public partial class WCPPlayerRequestLogin
  {
    /// <summary>
    /// Resolves the card to its account and checks the PIN: the static login with the PIN check on.
    /// </summary>
    public Boolean WKT_PlayerLogin(String ExternalTrackData, String PIN, out Int64 AccountId, out WCP_ResponseCodes ErrorCode)
    {
      return WKT_PlayerLogin(ExternalTrackData, PIN, true, out AccountId, out ErrorCode);
    } // WKT_PlayerLogin
  } // WCPPlayerRequestLogin
}

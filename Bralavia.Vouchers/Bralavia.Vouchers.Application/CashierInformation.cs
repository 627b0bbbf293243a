/*
 * Holds the cashier session data a voucher uses. The constructor sets only UserInfo, and every
 * other property keeps its type default, such as SessionId 0 and TerminalName null, until
 * assigned.
 */
namespace Bralavia.Vouchers.Application
{
  // The cashier session a voucher is printed in: user, terminal, venue, authorizer and currency.
  public class CashierInformation
  {
    /// <summary>
    /// Stores the given reference as is, null included.
    /// </summary>
    public CashierInformation(UserInfo UserInfo)
    {
      this.UserInfo = UserInfo;
    }

    public UserInfo UserInfo { get; set; }
    public long SessionId { get; set; }
    public int TerminalId { get; set; }
    public string TerminalName { get; set; }
    public int AuthorizedByUserId { get; set; }
    public string AuthorizedByUserName { get; set; }
    public int VenueId { get; set; }
    public int SystemUserId { get; set; }
    public string SystemUserName { get; set; }
    public bool IsGamingTable { get; set; }
    public string CurrentIsoCode { get; set; }
    public bool CurrentIsoCodeIsNacional { get; set; }
  } // CashierInformation
}

/*
 * Turns a cashier session's info into Bralavia.Vouchers.Application cashier information. The user
 * id and name build the UserInfo passed to the constructor, and the session, terminal, authorizing
 * user, venue and currency fields are then set on the new object.
 */
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CashierInformationMapper : MapperBase<CashierSessionInfo, Bralavia.Vouchers.Application.CashierInformation>
  {
    protected override Bralavia.Vouchers.Application.CashierInformation OnMap(CashierSessionInfo cashierSessionInfo)
    {
      // UserId is used twice, once for UserInfo and once for SystemUserId. A missing
      // CurrentIsoCodeIsNacional counts as national: null gives true, while an explicit false
      // stays false.
      return new Bralavia.Vouchers.Application.CashierInformation(new Bralavia.Vouchers.Application.UserInfo(cashierSessionInfo.UserId, cashierSessionInfo.UserName))
      {
        SessionId = cashierSessionInfo.CashierSessionId,
        TerminalId = cashierSessionInfo.TerminalId,
        TerminalName = cashierSessionInfo.TerminalName,
        AuthorizedByUserId = cashierSessionInfo.AuthorizedByUserId,
        AuthorizedByUserName = cashierSessionInfo.AuthorizedByUserName,
        VenueId = cashierSessionInfo.VenueId,
        SystemUserId = cashierSessionInfo.UserId,
        CurrentIsoCode = cashierSessionInfo.CurrentIsoCode,
        CurrentIsoCodeIsNacional = cashierSessionInfo.CurrentIsoCodeIsNacional.HasValue ? cashierSessionInfo.CurrentIsoCodeIsNacional.Value : true,
      };
    }
  }
}

// PrizeMode: the accounting mode of a cash desk draw (CashDesk.Draw* / AccountingMode). The numbers of the 005 copy
// (nested in 005 CashDeskDrawBusinessLogic.cs: Promotion 0, PlayerSession 1, CashPrize 2, Terminal 3) are kept under
// the newer names: the default mode is ParticipationOnly, the player session draw is ReInKind and the terminal draw is
// Sorter; TaxInclusive follows in order.
namespace Bralavia.Constants.Legacy
{
  public enum PrizeMode
  {
    ParticipationOnly = 0,
    ReInKind = 1,
    CashPrize = 2,
    Sorter = 3,
    TaxInclusive = 4,
    WITHOUT_HANDPAY = 5, // (in order) the mode in which the cash-in split is not grossed up (Accounts.SumLastHoursCashIn)
  } // PrizeMode
}

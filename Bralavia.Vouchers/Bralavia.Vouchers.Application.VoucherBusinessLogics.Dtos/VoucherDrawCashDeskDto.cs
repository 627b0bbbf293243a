/*
 * Carries a cash desk draw result together with short-keyed lookup delegates that supply titles, a
 * postfix and a prize mode, on top of the inherited voucher fields.
 */
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for draw cash desk: what its factory fills in and its voucher reads.
  public class VoucherDrawCashDeskDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.CashdeskDrawResult CashDeskDrawResult { get; set; }
    /// <summary>
    /// Typed as a draw configuration enum, not a numeric id.
    /// </summary>
    public ENUM_DRAW_CONFIGURATION CashDeskId { get; set; }
    public bool ComplementaryVoucher { get; set; }
    /// <summary>
    /// These delegates stay null unless set, and invoking an unset one throws
    /// NullReferenceException.
    /// </summary>
    public System.Func<short, string> GetCashDeskDrawVoucherComplementaryTitle { get; set; }
    public System.Func<short, string> GetCashDeskDrawVoucherTitle { get; set; }
    public System.Func<short, string> GetCashDeskPostfij { get; set; }
    public System.Func<short, PrizeMode> GetPrizeMode { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherDrawCashDeskDto
}

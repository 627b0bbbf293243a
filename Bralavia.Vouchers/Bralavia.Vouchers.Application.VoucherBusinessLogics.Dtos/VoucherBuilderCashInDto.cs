/*
 * Gathers a cash-in voucher's inputs: the account, its splits and junket data, a cash desk draw
 * result, and three delegates the voucher can call to ask about draws. As with any auto-property,
 * references and delegates stay null until they are set.
 */
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for builder cash in: what its factory fills in and its voucher reads.
  public class VoucherBuilderCashInDto : VoucherInformation
  {
    public long AccountId { get; set; }
    public Bralavia.Vouchers.Application.CashdeskDrawResult CashDeskDrawResult { get; set; }
    /// <summary>
    /// Despite its name, this holds a draw configuration value, the same type that
    /// IsCashPrizeCashDeskDraw accepts.
    /// </summary>
    public ENUM_DRAW_CONFIGURATION CashDeskId { get; set; }
    public InputDetails Details { get; set; }
    public System.Func<System.Int16, System.Boolean> EnabledCashDeskDraws { get; set; }
    /// <summary>
    /// Takes the same 16-bit key as EnabledCashDeskDraws.
    /// </summary>
    public System.Func<System.Int16, PrizeMode> GetPrizeMode { get; set; }
    public System.Func<ENUM_DRAW_CONFIGURATION, System.Boolean> IsCashPrizeCashDeskDraw { get; set; }
    public JunketInformation JunketInfo { get; set; }
    public decimal ParticipationPrice { get; set; }
    public PrizeMode PrizeMode { get; set; }
    public long PromoGameId { get; set; }
    public bool ShowPromotionalCouponLine { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits SplitInformation { get; set; }
    public decimal SubstractParticipationAmount { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherBuilderCashInDto
}

/*
 * Carries the inputs of a recharge as plain public fields with no behaviour, so any field a caller
 * leaves unset keeps its language default (zero, false or null).
 */
using WELVOLIA.Common.CreditLines;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Parameters comming from input from Recharge/SpPendingPaymentsUtils.Pay
  /// </summary>
  public class RechargeInputParameters
  {
    #region Public Fields

    public long AccountId;
    public int AccountLevel;
    public bool CardPaid;
    public Currency CardPrice;
    /// <summary>
    /// Vouchers are generated unless a caller sets this to false.
    /// </summary>
    public bool GenerateVouchers = true;
    public string ExternalTrackData;
    public string[] VoucherAccountInfo;
    /// <summary>
    /// A string, not a bool; it holds the text "No" unless a caller overrides it.
    /// </summary>
    public string WebGameTablet = "No";
    public bool NoMoney;
    public ParticipateInCashDeskDraw ParticipateInCashDeskDraw;
    public bool IsChipsOperation;
    public bool ChipSaleRegister;
    public bool OnlyPromotion;
    public TerminalTypes TerminalType;
    public WithholdData WithholdData;
    public CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION CashDeskDraw;
    public int TerminalId;
    public long PlaySessionId;
    public CreditLine CreditLineData;
    public bool RelatedDeviceDraw;
    public bool IsCashier;

    #endregion Public Fields
  }
}

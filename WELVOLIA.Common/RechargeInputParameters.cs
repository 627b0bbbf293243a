/*
 * Holds the inputs for one recharge as public fields with no logic of their own. Callers fill what
 * the operation needs, and the remaining fields keep their defaults.
 */
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public class RechargeInputParameters
  {
    // Defaults
    public long AccountId;
    public int AccountLevel;
    public bool CardPaid;
    public Currency CardPrice;
    public string ExternalTrackData;
    public string[] VoucherAccountInfo;
    public bool NoMoney;
    public ParticipateInCashDeskDraw ParticipateInCashDeskDraw;
    public bool IsChipsOperation;
    public bool ChipSaleRegister;
    public bool OnlyPromotion;
    /// <summary>
    /// Defaults to true, so vouchers are generated unless a caller turns this off.
    /// </summary>
    public bool GenerateVouchers = true;
    public TerminalTypes TerminalType;
    public WithholdData WithholdData;

    /// <summary>
    /// The draw stays disabled and WebGameTablet reads "No" unless a caller sets them.
    /// </summary>
    public ENUM_DRAW_CONFIGURATION CashDeskDraw = ENUM_DRAW_CONFIGURATION.DISABLED;
    public string WebGameTablet = "No";
    
    public int  TerminalId;
    public long PlaySessionId;

    public CreditLines.CreditLine CreditLineData = null;

    public bool RelatedDeviceDraw;
    public bool IsCashier;
    public bool RedeemAndTransfer;
    public bool IsKiosk;

  }
}

namespace Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions
{
  // Kind of cashier voucher, stored in cashier_vouchers.cv_type; NotSet when the caller gives none.
  public enum CashierVoucherType
  {
    NotSet = 0,
    OpenSession = 1,
    CashDeskOverView = 2,
    Entrance = 3,
    CashDeskCloseUnbalanced = 4,
    VoucherCardHolderSignCard = 5,
    CardReplacement = 6,
    C2goCardReplacement = 7,
    BANK_MOVEMENTS = 8, // the voucher mode (Cashier.Voucher Mode) VoucherCurrencyCashSummary compares it with
    MobileBankCardChangeBalance = 9,
    JackpotAmpliationMarker = 10,
    CorrectionConstanciaJackpotMarker = 11,
    CorrectionConstanciaMixedJackpotMarker = 12,
    CorrectionConstanciaConstanciaMarker = 13,
    CorrectionConstanciaMixedMarker = 14,
    GetMarker = 15,
    PaybackMarker = 16,
    VoucherMultiDenominationPayoutHandpay = 17,
    VoucherHandpayNoWon = 18,
    CashClosing = 19,
    ParticipationDraw = 20,
    TerminalsToCollect = 21,
    TERMINAL_COLLECT_REFILL = 22,
    TERMINAL_FILLER = 23,
    MOVE_MONEY = 24,
    CreditCancel = 25,
    SalesLimitChange = 26,
    CashDeskOpen = 27,
    CashDeskClose = 28,
    CardDeposit = 29,
    CardAdd = 30,
    CashOutReceipt = 31,
    CardReplacementCompanyB = 32,
    MBCardChange = 33,
    // The other names the factories give the voucher that has no type (gift request and cancellation,
    // cancel, collector withdraw/deposit): one value with NotSet.
    NOT_SET = NotSet,
    NONE = NotSet,
    None = NotSet,
    Promotion_RE_Prize = 37,
    PromotionSystem = 38,
    MBSalesLimitChange = 39,
    Totalizing = 40,
    CashWithdrawal = 41,
    CashOpening = 42,
    MBDeposit = 43
  } // CashierVoucherType
}

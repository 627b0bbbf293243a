/*
 * Shared enumerations, plus one progress delegate, used across the program. Every enum member has
 * an explicit value, so stored or transmitted numbers map to members by value and not by
 * declaration order. SAS_FLAGS, SAS_FLAGS2 and SiteServices carry [Flags], so their members
 * combine bitwise. Nothing here runs logic or calls other code.
 */
using System;

namespace WELVOLIA.Common
{
  public enum PlayerTracking_Mode
  {
    Multisite = 0,
    Site = 1,
    ByGroups = 2,
  }

  /// <summary>
  /// Numbering starts at 1, so default(PrizeCategory), which is 0, matches no named member.
  /// </summary>
  public enum PrizeCategory
  {
    Prize_1 = 1,
    Prize_2 = 2,
    Prize_3 = 3,
    Prize_4 = 4,
    Prize_5 = 5,
  }

  public enum PrizeComputationMode
  {
    RecalculateInitialCashInEveryTime = 0,
    KeepCountingInitialCashIn = 1,
    WithoutDevolution = 2,
    KeepCountingForever = 3,
  }

  public enum PrizeType
  {
    Unknown = 0,
    NoRedeemable = 1,
    NoRedeemable2 = 2,
    Redeemable = 3,
    UNR = 4,
    ReInKind = 5,
  }

  /// <summary>
  /// Handlers get the current count and the maximum as two Int32 values; nothing here keeps Max
  /// above zero, so a handler that divides Count by Max must check for zero first.
  /// </summary>
  public delegate void ProgressBarEventHandler(Int32 Count, Int32 Max);

  public enum QuerySalesProviderFilter
  {
    NO_FILTER = 0,
    DATE_PROVIDER_TERMINAL = 1,
    DATE_PROVIDER = 2,
    PROVIDER_TERMINAL = 3,
    PROVIDER = 4,
    DATE = 5,
  }

  public enum RemoteCardType
  {
    Local = 1,
    C2GO = 2,
  }

  public enum ReopenMode
  {
    NoReopen = 0,
    ReopenInThisSession = 1,
    ReopenInOtherSession = 2,
    ReopenAlways = 3,
  }

  /// <summary>
  /// The values are single bits from 1 to 256 and can be OR-ed, but the enum lacks [Flags], so
  /// ToString of a combination such as Provider | Terminal (3) prints "3" rather than member names.
  /// </summary>
  public enum ReportColumn
  {
    Provider = 1,
    Terminal = 2,
    Floor = 4,
    Location = 8,
    Area = 16,
    Bank = 32,
    Position = 64,
    AccountDenomination = 128,
    Vendor = 256,
  }

  /// <summary>
  /// Full (3) equals Provider | Location (1 | 2) numerically, and None is 4 rather than 0, so
  /// default(ReportType) matches no member.
  /// </summary>
  public enum ReportType
  {
    Provider = 1,
    Location = 2,
    Full = 3,
    None = 4,
  }

  /// <summary>
  /// Each member is one distinct bit of the Int32 underlying type, from bit 0 up to bit 31; the two
  /// LENGTH groups each span four adjacent bits, 16 to 128 and 256 to 2048, named BIT0 to BIT3 in
  /// order.
  /// </summary>
  [Flags]
  public enum SAS_FLAGS
  {
    NONE = 0,
    USE_EXTENDED_METERS = 1,
    CREDITS_PLAY_MODE_SAS_MACHINE = 2,
    USE_HANDPAY_INFORMATION = 4,
    SPECIAL_PROGRESSIVE_METER = 8,
    USE_METER_FIXED_4BDC_LENGTH_BIT0 = 16,
    USE_METER_FIXED_4BDC_LENGTH_BIT1 = 32,
    USE_METER_FIXED_4BDC_LENGTH_BIT2 = 64,
    USE_METER_FIXED_4BDC_LENGTH_BIT3 = 128,
    USE_METER_FIXED_5BDC_LENGTH_BIT0 = 256,
    USE_METER_FIXED_5BDC_LENGTH_BIT1 = 512,
    USE_METER_FIXED_5BDC_LENGTH_BIT2 = 1024,
    USE_METER_FIXED_5BDC_LENGTH_BIT3 = 2048,
    USE_FLAGS_FORCE_NO_RTE = 4096,
    ALLOW_SINGLE_BYTE = 8192,
    SAS_FLAGS_IGNORE_NO_BET_PLAYS = 16384,
    SAS_FLAG_DISABLED_AFT_ON_INTRUSION = 32768,
    SAS_FLAGS_AFT_ALTHOUGH_LOCK_ZERO = 65536,
    SAS_FLAGS_ENABLE_DISABLE_NOTE_ACCEPTOR = 131072,
    SAS_FLAGS_AUTOMATIC_HANDPAY_PAYMENT = 262144,
    SAS_FLAGS_RESERVE_TERMINAL = 524288,
    SAS_FLAGS_LOCK_EGM_ON_RESERVE = 1048576,
    SAS_FLAGS_LOCK_EGM_ON_BONUSING = 2097152,
    SAS_FLAGS_TAX_ON_BILL_IN = 4194304,
    SAS_FLAGS_TAX_ON_BILL_IN_DENOM_ROUND_UP = 8388608,
    SAS_FLAGS_SAS_TRACE_ENABLED = 16777216,
    SAS_FLAGS_SAS_BILL_IN_DISABLED = 33554432,
    SAS_FLAGS_COLLECT_TAX_ON_BILL_IN = 67108864,
    SAS_FLAGS_METER_0B_AS_SUM_BILL_METERS = 134217728,
    SAS_FLAGS_OLD_POLLING_RATE = 268435456,
    SAS_FLAGS_AFT_CASHOUT_REQ_DENY_DISABLED = 536870912,
    SAS_FLAGS_VALIDATION_NUMBER_REQ_DENY_DISABLED = 1073741824,
    /// <summary>
    /// This is bit 31, the Int32 sign bit (int.MinValue), so any combined value containing it is
    /// negative; a test such as value &gt; 0 then fails, and a mask test or HasFlag is needed.
    /// </summary>
    SAS_FLAGS_SESSION_END_ONLY_WITH_ZERO_CREDITS = -2147483648,
  }

  /// <summary>
  /// Each member is one distinct bit, from 1 (bit 0) to 2097152 (bit 21), so any subset fits in a
  /// positive Int32.
  /// </summary>
  [Flags]
  public enum SAS_FLAGS2
  {
    NONE = 0,
    SAS_FLAGS2_MULTIDENOM_GET_DENOM = 1,
    SAS_FLAGS2_MULTIDENOM_GET_GAMES_DENOM = 2,
    SAS_FLAGS2_AFT_CASHIN_REDEEMABLE_AMOUNT = 4,
    SAS_FLAGS2_AFT_CASHIN_PROMO_REDEEMABLE_AMOUNT = 8,
    SAS_FLAGS2_AFT_CASHIN_PROMO_NON_REDEEMABLE_AMOUNT = 16,
    SAS_FLAGS2_AFT_CASHOUT_REDEEMABLE_AMOUNT = 32,
    SAS_FLAGS2_AFT_CASHOUT_PROMO_REDEEMABLE_AMOUNT = 64,
    SAS_FLAGS2_AFT_CASHOUT_PROMO_NON_REDEEMABLE_AMOUNT = 128,
    SAS_FLAGS2_HANDPAY_ON_CASHOUT_WHEN_CARD_REMOVED_DISABLED = 256,
    SAS_FLAGS2_AUTOCLOSE_BY_SAS_DISCONNECTED = 512,
    SAS_FLAGS2_AFT_CASHOUT_BY_BUTTON_NO_REQUEST_EGM_CASHOUT = 1024,
    SAS_FLAGS2_TITO_CARDOUT_REQUEST_EGM_CASHOUT = 2048,
    SAS_FLAGS2_HANDPAY_AUTO_RESET_CANCELLED_CREDITS = 4096,
    SAS_FLAGS2_HANDPAY_AUTO_RESET_JACKPOT = 8192,
    SAS_FLAGS2_CASHLESS_SHOW_CREDITS_IN_DISPLAY = 16384,
    SAS_FLAGS2_SESION_FINAL_BALANCE_LAST_AFT_OUT = 32768,
    SAS_FLAGS2_VALIDATION_REQUEST_INSTEAD_AFT_REDEEMABLE = 65536,
    SAS_FLAGS2_VALIDATION_REQUEST_INSTEAD_AFT_PROMO_NON_REDEEMABLE = 131072,
    SAS_FLAGS2_MEXICO_ROUTE = 262144,
    SAS_FLAGS2_RECEIPT_ON_BILL_IN = 524288,
    SAS_FLAGS2_TAX_ON_CASHOUT = 1048576,
    SAS_FLAGS2_RECEIPT_ON_CASHOUT = 2097152,
  }

  public enum SEAT_STATUS_PLAYER_TRACKING
  {
    NONE = 0,
    DISABLED = 1,
    FREE = 2,
    OCUPATED = 3,
    WALK = 4,
    AUTOPAUSED = 5,
  }

  /// <summary>
  /// NoStatus is -1, so default(SEND_STATUS_SAT) is NoEnviado (0), not NoStatus.
  /// </summary>
  public enum SEND_STATUS_SAT
  {
    NoStatus = -1,
    NoEnviado = 0,
    Recibido = 1,
    Aceptado = 2,
    AceptadoEnTiempo = 3,
    AceptadoExtemporaneo = 4,
    Rechazado = 5,
  }

  public enum SITE_JACKPOT_NOTIFICATION_STATUS
  {
    NotNotified = 0,
    Notified = 1,
  }

  /// <summary>
  /// UNKNOWN is -1, so a zero-initialised field reads as NOT_ACTIVE, not UNKNOWN.
  /// </summary>
  public enum SITE_STATE
  {
    UNKNOWN = -1,
    NOT_ACTIVE = 0,
    ENABLED = 1,
    DISABLED = 2,
    CLOSED = 3,
  }

  public enum SMARTFLOOR_ALARM_SOURCE
  {
    APP = 1,
    SYSTEM = 2,
  }

  public enum SMARTFLOOR_ALARM_TYPE
  {
    CLIENT = 41,
    TERMINAL = 42,
  }

  public enum SMARTFLOOR_TASK_SEVERITY
  {
    LOW = 1,
    MEDIUM = 2,
    HIGH = 3,
  }

  public enum SMARTFLOOR_TASK_STATE
  {
    NOT_PENDING = 0,
    PENDING = 1,
    PROGRESS = 2,
    SOLVED = 3,
    SCALED = 4,
    VALIDATED = 5,
  }

  public enum SUBLINE_RECEIVED_BY
  {
    NOT_RECEIVED = 0,
    LINE = 1,
    SUBLINE = 2,
  }

  public enum ServiceChargeMode
  {
    None = 0,
    EnabledPrizeComputedOnDeposit = 1,
    EnabledPrizeComputedOnRecharge = 2,
  }

  [Flags]
  public enum SiteServices
  {
    NONE = 0,
    IN_HOUSE_API = 1,
  }

  public enum Split_Taxes_Amount
  {
    TOTAL = 0,
    CARD = 1,
    COMPANY_B = 2,
  }

  /// <summary>
  /// Members are powers of two (1, 2, 4) and can be OR-ed, but without [Flags] a combined value
  /// prints as a number.
  /// </summary>
  public enum StatusUpdateCurrencyType
  {
    Nothing = 0,
    NewCurrency = 1,
    NewSiteNationalCurrency = 2,
    NewSiteForeignCurrency = 4,
  }

  public enum TAX_APPLY_TYPE
  {
    DEFAULT = 0,
    TAX_RESIDENT = 1,
    TAX_NON_RESIDENT = 2,
  }

  public enum TIPO_ENVIO
  {
    NORMAL = 78,
    SUSTITUTIVO = 83,
  }

  public enum TIPO_XML
  {
    CATALOGO = 1,
    REPORTE = 2,
    CONSTANCIA = 3,
  }

  /// <summary>
  /// USA (2) is the only member, so both 0 and 1 are unnamed values of this type.
  /// </summary>
  public enum TITOTaxWaiverMode
  {
    USA = 2,
  }

  public enum TYPE_SELLEVAN_FUNCTIONALITIES
  {
    ACCOUNT_INFO = 1,
    RAFFLES = 2,
    PROMOTIONS = 3,
    JACKPOT = 4,
    LOYALTY_CLUB = 5,
    EXCHANGES = 6,
    NOTIFY_JACKPOT = 7,
    GAMEGATEWAY = 8,
    FB = 9,
    BONUSING_GAMES = 10,
    EDRAWINGS = 11,
  }

  /// <summary>
  /// Internal: only code in the same assembly can use this enum; YES is 0 and is therefore the
  /// default value.
  /// </summary>
  internal enum TYPE_SELLEVAN_REQUEST_PIN
  {
    YES = 0,
    NO = 1,
    LOGIN_ONLY = 2,
  }

  public enum TaxReturnMode
  {
    None = 0,
    Partial = 1,
    Total = 2,
  }

  public enum TerminalBoxType
  {
    None = 0,
    Box = 1,
    Hopper = 2,
  }

  public enum TerminalCashDirection
  {
    Both = 0,
    In = 1,
    Out = 2,
  }

  public enum TerminalDrawGame
  {
    NONE = 0,
    WELCOMEDRAW = 1,
  }

  /// <summary>
  /// Backed by byte, so a value takes one byte and casts from numbers outside 0 to 255 do not fit.
  /// </summary>
  public enum TerminalMeterAction : byte
  {
    ENUM_PCD_UPDATE_METERS_ACTION_SET = 0,
    ENUM_PCD_UPDATE_METERS_ACTION_FIX = 1,
    ENUM_PCD_UPDATE_METERS_ACTION_RESET = 2,
  }

  public enum TerminalStatus
  {
    ACTIVE = 0,
    OUT_OF_SERVICE = 1,
    RETIRED = 2,
  }

  public enum TransactionType
  {
    CASH_ADVANCE = 0,
    RECHARGE = 1,
    RECHARGE_CARD_CREATION = 2,
    CARD_REPLACEMENT = 3,
    TOURNAMENT_PAYMENT = 4,
  }

  public enum UndoStatus
  {
    None = 0,
    Undone = 1,
    UndoOperation = 2,
  }

  /// <summary>
  /// Both (3) equals BlockOnEnter | BlockOnLeave (1 | 2) numerically, although the enum has no
  /// [Flags].
  /// </summary>
  public enum UpgradeDowngradeAction
  {
    None = 0,
    BlockOnEnter = 1,
    BlockOnLeave = 2,
    Both = 3,
  }

  /// <summary>
  /// Values jump from GeneralError (4) to Ok (10); a cast of 5 to 9 gives an unnamed value that
  /// matches no case.
  /// </summary>
  public enum UserCardStatus
  {
    NoExist = 0,
    AccountBlocked = 1,
    NoPin = 2,
    InvalidPin = 3,
    GeneralError = 4,
    Ok = 10,
  }

  public enum VENUE_TYPE
  {
    Site = 1,
    GamingHall = 2,
    SuperSite = 3,
    Warehouse = 4,
    CementeryWareHouse = 5,
  }

  public enum VoucherCashDeskView
  {
    ShowDefault = 0,
    ShowCompanyA = 1,
    ShowCompanyB = 2,
  }

  /// <summary>
  /// Values are not contiguous and none is 0, so default(VoucherModeType) matches no member.
  /// </summary>
  public enum VoucherModeType
  {
    Jalvofen = 3,
    Valvovia = 7,
    TV = 8,
    MelnolorNewSeries = 16,
  }

  public enum VoucherSource
  {
    FROM_OPERATION = 1,
    FROM_VOUCHER = 2,
  }
}

using System;

namespace Bralavia.Constants.Legacy
{
  public enum LIABILITY_MOVEMENTS
  {
    ACCOUNT = 0,
    ACCOUNT_IN_SESSION = 1,
    TICKET = 2,
    PENDING_TERMINAL_DRAW = 3,
    /// <summary>
    /// Bucket codes occupy a separate range from 1000 to 1020, apart from the small movement codes.
    /// </summary>
    BUCKET_START = 1000,
    BUCKET_END = 1020,
  } // LIABILITY_MOVEMENTS

  public enum DataSetRawFormat
  {
    BIN_DEFLATE_BASE64 = 1,
    XML_ZLIB_BASE64 = 2,
  } // DataSetRawFormat

  public enum TYPE_SELLEVAN_REQUEST_PIN
  {
    YES = 0,
    NO = 1,
    LOGIN_ONLY = 2,
  } // TYPE_SELLEVAN_REQUEST_PIN

  /// <summary>
  /// Enum used to know the source of a cashier operation
  /// </summary>
  public enum OperationSource
  {
    CASHIER = 1,
    MOBILE_BANK = 2,
    LAST_VOUCHER = 3,
    LAST_TICKET = 4
  } // OperationSource

  public enum CreditRedeemSourceOperationType
  {
    DEFAULT = 0,
    CHIPS_PURCHASE_WITH_CASHOUT = 1,
    PAY_HANDPAY = 2,
    // A withdrawal of an OCL credit line.
    CreditLines = 3,
    // The names the redeem uses: a plain redeem, a chips sale (chips bought with the cash out); a cash desk draw prize, numbered next.
    REDEEM = DEFAULT,
    CHIPS_SALE = CHIPS_PURCHASE_WITH_CASHOUT,
    CASH_DESK_DRAW = 4,
    // No special source (tournament prize redeem): the default.
    None = DEFAULT
  } // CreditRedeemSourceOperationType

  public enum DOCUMENT_TYPE
  {
    WITHOLDING = 1,
    SIGNATURE = 2,
    PHOTO_GIFT = 3,
    PAYMENT_ORDER = 4,
    PAYMENT_ORDER_LOGO = 5,
    STATEMENT_LOGO = 6,
    STATEMENT_PDF = 7,
    JACKPOT_KIOSK = 8,
    // The win/loss statement PDF of an account and its template (WinLossStatement.cs); nothing in the code fixes their numbers
    WIN_LOSS_STATEMENT = 9,
    WIN_LOSS_STATEMENT_TEMPLATE = 10,
    // Names Witholding.cs and PaymentOrder.cs use: the withholding document and its signature, the payment
    // order PDF and its logo
    RETENCIONES = WITHOLDING,
    CERTIFICADO_RETENCIONES = SIGNATURE,
    PDF_CASH_REDEEM = PAYMENT_ORDER,
    PDF_CASH_REDEEM_ORDER = PAYMENT_ORDER_LOGO,
  }

  public enum GIFT_REQUEST_STATUS
  {
    PENDING = 0,
    DELIVERED = 1,
    EXPIRED = 2,
    CANCELED = 3,
    EARNED = 4,
    DELIVERY = DELIVERED,
    REMOVED = 5
  } // GIFT_REQUEST_STATUS

  public enum GROUP_CONTENT_TYPE
  {
    TERMINALS = 0,
    CLIENTS = 1
  } // GROUP_CONTENT_TYPE

  [Flags]
  public enum HANDPAY_STATUS
  {
    // Status 
    PENDING = 0,           //  0000 0000 0b
    PAID = 0x8000,         //  1000 PAID
    /// <summary>
    /// PAID_WITH_TICKET keeps the PAID bit, so a test for PAID by mask also matches ticket payments
    /// (0x8000 | 0x0800 = 0x8800).
    /// </summary>
    PAID_WITH_TICKET = PAID | 0x0800, //  1000 1000 PAID_WITH_TICKET

    EXPIRED = 0x4000,      //  0100 0000 0000  EXPIRED
    VOIDED = 0x2000,       //  0010 0000 0000  VOIDED
    AUTOMATICALLY_PAID = 0x1000, // 0001 0000 0000 AUTOMATICALLY_PAID

    // Authorization
    AUTHORIZED = 0x0010,   // 0001 0000

    // TaxTransaction
    TAXED = 0x0002,        // 0000 0010
    NO_TAX = 0x0001,       // 0000 0001

    /// <summary>
    /// Authorization bits are the second nibble, e.g. AUTHORIZED 0x0010 &amp; 0xF0 = 0x10.
    /// </summary>
    MASK_AUTHORIZATION = 0xF0,  // 1111 0000b
    /// <summary>
    /// Status bits sit in the top nibble; masking with 0xF000 drops the authorization and tax bits,
    /// but also drops the 0x0800 ticket bit.
    /// </summary>
    MASK_STATUS = 0xF000,       // 1111 0000 0000 0000b
    /// <summary>
    /// Tax bits are the low nibble; TAXED and NO_TAX are separate bits, so both can be set at once.
    /// </summary>
    MASK_TAX = 0x0F,            // 0000 1111b

    // States that Handpays also names
    CANCELED = 0x0100,
    CURRENTEOD = 0x0200,
    ERROR = 0x0400,
    TIMEOUT = 0x0020,
    DENIED_AML = 0x0040,
    MANUAL = 0x0080,
    TAX_CREDIT = 0x0004,
    TAX_RETENTION = 0x0008,
    TAXES_NOT_APPLICATED = 0x00010000,
    WAITING_FOR_TAX_WAIVER = 0x00020000,
    CANCEL_PENDING = 0x00040000,
    OVERFLOW_PAYED = 0x00080000,
    DEVOLUTION_PAID = PAID | 0x00100000,
    DRAWING_PAID = PAID | 0x00200000,
    PAID_NO_TAX_APPLIED = PAID | TAXES_NOT_APPLICATED,
    // A handpay reset by an undo of the local payment system
    NONE = 0x40000000,
    PAYED = PAID,
    MASK = MASK_STATUS,
    MASK_TAXES = MASK_TAX | TAXES_NOT_APPLICATED | WAITING_FOR_TAX_WAIVER
  }

  public enum PlayerTracking_Mode
  {
    Multisite = 0,
    Site = 1,
    ByGroups = 2
  }

  public enum ENUM_ANTI_MONEY_LAUNDERING_LEVEL
  {
    None = 0,
    IdentificationWarning = 1,
    ReportWarning = 2,
    Identification = 3,
    Report = 4,
    /// <summary>
    /// Levels are ordered by value, so comparisons such as level &gt;= Identification depend on
    /// this numbering.
    /// </summary>
    MaxAllowed = 5,
    // The names the redeem uses (the log texts name Identification, Report and MaxAllowed; the two warnings let the payout go on).
    NONE = None,
    INFORMATION = IdentificationWarning,
    REQUEST = ReportWarning,
    IDENTIFY = Identification,
    REPORT = Report,
    MAX_REACHED = MaxAllowed
  }

  #region JackpotEnum
  #region ENUM_SHOW_EXTENDED_METER

  /// <summary>
  /// Each value is a single bit, so several meter events can be combined and tested with a bitwise
  /// AND.
  /// </summary>
  [FlagsAttribute]
  public enum ENUM_SHOW_EXTENDED_METER_TYPE
  {
    SEMT_NONE = 0x000000,
    SEMT_RESET_TYPE_10 = 0x000001,
    SEMT_ROLLOVER_TYPE_11 = 0x000002,
    SEMT_DENOM_CHANGE = 0x000004,
    SEMT_SERVICE_RAM_CLEAR = 0x000008,
    SEMT_MACHINE_RAM_CLEAR = 0x000010,
    SEMT_GROUP_ROLLOVER = 0x000020,
    SEMT_GROUP_DENOM_CHANGE = 0x000040,
    SEMT_GROUP_SERVICE_RAM_CLEAR = 0x000080,
    SEMT_GROUP_MACHINE_RAM_CLEAR = 0x000100
  }
  #endregion

  // Birthday medal Filters
  public enum ENUM_BIRTHDAY_FILTER
  {
    NOT_SET = 0x000000,
    DAY_ONLY = 0x000001,
    WHOLE_MONTH = 0x000002,
    /// <summary>
    /// These are plain codes, not bits: INCLUDE_AGE (3) equals DAY_ONLY | WHOLE_MONTH, so they must
    /// not be combined as flags.
    /// </summary>
    INCLUDE_AGE = 0x000003,
    EXCLUDE_AGE = 0x000004,
    // The names the hot seats use: no filter, an age interval included or excluded.
    ALL = NOT_SET,
    INCLUDE_INTERVAL = INCLUDE_AGE,
    EXCLUDE_INTERVAL = EXCLUDE_AGE
  }

  // New Account inside medal Filters
  public enum ENUM_CREATED_ACCOUNT_DATE_FILTER
  {
    NOT_SET = 0x00000,
    WORKING_DAY_ONLY = 0x00001,
    WORKING_DAYS_INCLUDED = 0x00002,
    ANNIVERSARY_WHOLE_MONTH = 0x00003,
    ANNIVERSARY_WORKING_DAY_ONLY = 0x00004
  }
  #endregion

  public enum OPERATIONS_SCHEDULE_TYPE
  {
    DAY_OF_WEEK = 0,
    DATE_RANGE = 1
  }

  public enum PLAYER_FUNCTIONALITIES_TYPE
  {
    SHOW_DRAW = 0,
    SHOW_PROMOTIONS = 1,
    SHOW_FUTURE_PROMOTIONS = 2

  } // PLAYER_FUNCTIONALITIES_TYPE

  public enum PLAYER_RECHARGE_STATUS
  {
    PENDING = 1,
    IN_PROGRESS = 2,
    ERROR = 3,
    OK = 4,
    TIMEOUT = 5
  } // Credit recharge keys


  /// <summary>
  /// Reasons are powers of two and may be combined, although the type has no Flags attribute.
  /// </summary>
  public enum GUI_USER_BLOCK_REASON
  {
    NONE = 0,
    DISABLED = 1,
    WRONG_PASSWORD = 2,
    INACTIVITY = 4,
    UNSUBSCRIBED = 8,
    // The name Users.cs uses for INACTIVITY (blocked for days without activity)
    USER_INACTIVE_DAYS = INACTIVITY
  }

  #region WWP Enums

  public enum WWP_SessionStatus
  {
    Opened = 0,
    Closed = 1,
    Abandoned = 2,
    Timeout = 3,
    Disconnected = 4
  }

  #endregion


} // WELVOLIA.Common

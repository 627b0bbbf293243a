using System;

namespace WELVOLIA.Common
{
    public enum CurrencyType
    {
        Foreign = 0,
        National,
    }

    public enum ChipSaleType
    {
        CashDeskSale = 0,
        RegisterTableSale,
    }

    public enum ENUM_AUTHENTICATION_STATUS
    {
        UNKNOWN = 0,
        OK = 1,
        ERROR = 2,
    }

    public enum ENUM_AUTHENTICATION_METHOD
    {
        NONE = 0,
        CRC16 = 1,          // 0000 0001 - CRC16 over the NE.EXE (only valid for NE.EXE)
        CRC32 = 2,          // 0000 0010 - CRC32 over the NE.EXE (only valid for NE.EXE)
        MD5 = 4,            // 0000 0100 - MD5 over the NE.EXE (only valid for NE.EXE)
        KOBETRON_I = 8,     // 0000 1000 - CPU basic information include brand (manufactory), family, mode, stepping (only valid for NE.EXE)
        KOBETRON_II = 16,   // 0001 0000 - CPU extended information include number of cores, AVX/SSE/MMS (only valid for NE.EXE)
        /// <summary>
        /// Values are bit flags; a method may be a sum of several of them.
        /// </summary>
        SHA1 = 32,          // 0010 0000 - SHA1 over the NE.DLL & NE.EXE
        /// <summary>
        /// Equals 128 plus CRC16, so this value also has the CRC16 bit set.
        /// </summary>
        ROMCRC16 = 129,     // 1000 0001 - CRC16 over the Rom (for any machine) and NE.EXE (only valid for NE.EXE)
    }

    public enum ENUM_ANTI_MONEY_LAUNDERING_LEVEL
    {
        /// <summary>
        /// Levels are ordered by severity, so code may compare them numerically.
        /// </summary>
        None = 0,
        IdentificationWarning = 1,
        ReportWarning = 2,
        Identification = 3,
        Report = 4,
        MaxAllowed = 5,
    }

    public enum ENUM_AML_REQUEST_PERMISSION_TO_EXCEED_LIMIT
    {
        Never = 0,
        OnlyWhenCross = 1,
        Always = 2,
    }

    public enum CreditRedeemSourceOperationType
    {
        DEFAULT,
        CHIPS_PURCHASE_WITH_CASHOUT,
        PAY_HANDPAY,
    }

    public enum DATA_WS_NET_MSG_LOG
    {
        NO_LOG = 0,
        ALL = 1,
        BY_LOGIN = 2,
        BY_LINE = 3
    }

    public enum ELP01_Requests
    {
        /// <summary>
        /// Members after QUERY_POINTS take the next values in order, so inserting a member shifts
        /// the later numbers.
        /// </summary>
        ELP01_REQUEST_UNKNOWN = 0,
        ELP01_REQUEST_QUERY_POINTS = 1,
        ELP01_REQUEST_VOUCHER_REDEEM,
        ELP01_REQUEST_CONFIRM_VOUCHER_REDEEM
    }

    public enum ELP01_ResponseCodes
    {
        /// <summary>
        /// Members after OK are numbered implicitly; adding a member in the middle renumbers the
        /// ones after it.
        /// </summary>
        ELP01_RESPONSE_CODE_UNKNOWN = 0,
        ELP01_RESPONSE_CODE_OK = 1,      // The method was called successfully.
        ELP01_RESPONSE_CODE_ERROR,       // An error occurred during execution. Not specific CES data level error.
        ELP01_RESPONSE_CODE_WS_URL_FAILED, // The web service of the elp server cannot be accessed.
        ELP01_RESPONSE_CODE_TIMEOUT,       // An error occurred due to time out on the service operation. 
        ELP01_RESPONSE_CODE_INCORRECT_VOUCHER, // Error: cannot operate with a given voucher
        ELP01_RESPONSE_CODE_TOKEN_ERROR // Token not generated
    }

    /// <summary>
    /// Types of cash modes
    /// </summary>
    public enum CASH_MODE
    {
        PARTIAL_REDEEM = 0,
        TOTAL_REDEEM = 1,
        C2GO_PARTIAL_REDEEM = 2,
    }

    /// <summary>
    /// Types of documents
    /// </summary>
    public enum DOCUMENT_TYPE
    {
        /// <summary>
        /// Values start at 1, so an unset value of this type matches no document type.
        /// </summary>
        WITHOLDING = 1,
        SIGNATURE = 2,
        PHOTO_GIFT = 3,
        PAYMENT_ORDER = 4,
        PAYMENT_ORDER_LOGO = 5,
        STATEMENT_LOGO=6,
        STATEMENT_PDF=7,
        JACKPOT_KIOSK=8
    }

    public enum CASHIER_SESSION_CLOSE_STATUS
    {
        OK = 0,
        ALREADY_CLOSED = 1,
        ERROR = 2
    }

    public enum CASHIER_SESSION_STATUS
    {
        OPEN = 0,
        CLOSED = 1,
        OPEN_PENDING = 2,
        PENDING_CLOSING = 3
    }

    public enum DataSetRawFormat
    {
        /// <summary>
        /// Values start at 1, so a zero value matches neither format.
        /// </summary>
        BIN_DEFLATE_BASE64 = 1,
        XML_ZLIB_BASE64 = 2
    }
    /// <summary>
    /// Runs work inside the given transaction; the Boolean result reports success.
    /// </summary>
    public delegate Boolean DbFunction(System.Data.SqlClient.SqlTransaction Trx);

    public enum CHIPS_SALE_MODE
    {
        /// <summary>
        /// NONE is -1, so the default value of this enum is GP_CONFIGURATION, not NONE.
        /// </summary>
        NONE = -1,
        GP_CONFIGURATION = 0,
        FROM_ACCOUNT,
        INTEGRATED_RECHARGE,
    }

    public enum CashierVoucherField
    {
      Header = 0,
      Footer = 1,
      Title = 2 
    }

    public enum CashierMovementsFilter
    {
        /// <summary>
        /// Values start at 1, so a default of zero is not a valid filter.
        /// </summary>
        SESSION_ID = 1,
        SESSION_ID_BY_QUERY = 2,
        DATE_RANGE = 3,
        SESSIONS_FROM_MOVEMENTS = 4,
        GAMING_DAY_RANGE = 5
    }

    public enum CashDeskCloseVoucherType
    {
        /// <summary>
        /// ALL is zero, so an unset voucher type selects both A and B.
        /// </summary>
        ALL = 0,
        A,
        B
    }

    public enum CashierSessionTransferStatus
    {
        None = 0,
        Sent = 1,
        Received = 2,
        Cancelled = 3,
    }

    public enum DrawType
    {
      BY_PLAYED_CREDIT = 0,
      BY_REDEEMABLE_SPENT = 1,
      BY_TOTAL_SPENT = 2,
      BY_POINTS = 3,
      BY_CASH_IN = 4,
      BY_CASH_IN_POSTERIORI = 5,
      BY_TITO_NONE = 6,
      BY_TITO_TOTAL_COIN = 7,
      BY_TITO_REDEEMABLE = 8,
      BY_TITO_NON_REDEEMABLE = 9,
      BY_TITO_POINTS = 10
    }

    public enum DrawAccountType
    {
      ALL = 0,
      ONLY_ANONYMOUS = 1,
      ONLY_PERSONALIZED = 2
    }

    public enum COUNTRY_ZIP_CODE_SETTINGS
    {
        COUNTRY_LIST = 1
    }

    public enum DrawStatus
    {
      OPEN = 0,
      CLOSED = 1,
      DISABLED = 2
    }

    public enum DrawEntryType
    {
      PAPER_MANUAL_PRINT = 0,
      PAPER_AUTO_PRINT = 1,
      ELECTRONIC_NO_PRINT = 2,
      ELECTRONIC_PRINTED = 3
    }

    /// <summary>
    /// Values are powers of two so several errors can be combined in one value; NONE means no bit
    /// is set.
    /// </summary>
    public enum CONSTANCIA_ERRORES
    {
      NONE = 0,
      RFC = 1,
      CURP = 2,
      POSTALCODE = 4
    }
}

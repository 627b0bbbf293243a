using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace WELVOLIA.Common
{
    /// <summary>
    /// The values are powers of two so several contact methods can be combined, for example EMAIL |
    /// SMS is 5.
    /// </summary>
    public enum PREFERRED_METHOD_CONTACT
    {
        NONE = 0,
        EMAIL = 1,
        MAILING = 2,
        SMS = 4,
        CALL = 8,
        PHONE = CALL,
        MAIL = EMAIL,
        BULKMAIL = MAILING
    }

    public enum HolderHappyBirthDayNotification
    {
        NONE = 0,
        HAPPY_BIRTHDAY_TODAY = 1,
        HAPPY_BIRTHDAY_INCOMMING = 2
    }

    public enum PrizeCategory
    {
        Prize_1 = 1,
        Prize_2 = 2,
        Prize_3 = 3,
        Prize_4 = 4,
        Prize_5 = 5,
        NON_WINNER_PRIZE_ID = Prize_5
    }

    public enum ModeCashSummary
    {
        ShowDefault = 0,
        ShowBoth = 1,
        ShowCompanyA = 2,
        ShowCompanyB = 3
    }

    public enum WCP_TerminalType
    {
        IntermediateServer = 0,
        GamingTerminal = 1
    };

    public enum EncodeType
    {
        ENCODE = 0,
        PRINT_AND_ENCODE = 1
    }

    public enum WWP_CONNECTION_TYPE
    {
        UNKNOWN = 0,
        MULTISITE = 1,
        SUPERCENTER = 2
    }

    public enum WWP_CONNECTION_STATUS
    {
        UNKNOWN = 0,
        CONNECTED = 1,
        DISCONNECTED = 2
    }

    public enum PSA_TYPE
    {
        WINPSA = 1,
        ALESIS = 2
    }

    public enum VENUE_TYPE
    {
        Site = 1,
        GamingHall = 2,
        SuperSite = 3,
        Warehouse = 4,
        CementeryWareHouse = 5,
        // Names TerminalReport.extensions.cs uses for the same venues.
        SITE = Site,
        GAMING_HALL = GamingHall,
        SUPER_SITE = SuperSite,
        WAREHOUSE = Warehouse,
        CEMENTERY_WHS = CementeryWareHouse,
    }

    public enum TAX_APPLY_TYPE
    {
        DEFAULT = 0,
        TAX_RESIDENT = 1,
        TAX_NON_RESIDENT = 2
    }

    public enum FULL_NAME_TYPE
    {
        ACCOUNT = 0,
        WITHHOLDING = 1,
        // The formats SharedFunctions.FormatFullName builds, and further kinds callers name
        ONE_FIELD = 2,
        THREE_BLOCK_COMMA = 3,
        BRALAVIA = 4,
        NAME_1ST_SURNAME_2ND_SURNAME = 5,
        WITHHOLD = WITHHOLDING,
        ACCOUNT_HOLDER = ACCOUNT
    }

    public enum NodeStatus
    {
        Enabled = 0,
        Disabled = 1,
        Warning = 2
    }

    public enum UndoStatus
    {
        None = 0,
        Undone = 1,
        UndoOperation = 2,
        // Undo of a cage / cashier movement (CM_UNDO_STATUS): asked, refused, done
        Pending = 3,
        Rejected = 4,
        SuccessfullyReverted = Undone
    }

    public enum CashierSessionTransferStatus
    {
        None = 0,
        Sent = 1,
        Received = 2,
        Cancelled = 3,
        // The transfer waits for its target to receive it (the code's pending queries use 1).
        PENDING = Sent
    }

    public enum BankCardCancelMethod
    {
        NONE = 0,
        CASH = 1,
        ACCOUNT= 2,
        // Named by the undo of a bank card operation (OperationUndo): numbered in order.
        STANDARD = 3,
        BANK_RESIDUE_AMOUNT = 4,
        WITHDRAWAL_RECORD = 5
    }

    public enum PinPadType
    {
        NONE = -1,
        DUMMY = 0,
        BANORTE = 1,
        EXTERNO = 2,
        ADYEN = 3,
        BANORTE2209 = 4,
        // The names PinPadExtern.ChangeBanorteDLL switches the Banorte driver by (BanortePinPadSeguro1812/2209.dll)
        BANORTE_1812 = BANORTE,
        BANORTE_2209 = BANORTE2209,
        // The Banorte devices Cashier.ConnectedPinPad finds on USB (Verifone P400, Vx820 for PCLOUD), and what it
        // answers when neither is attached: numbered in order.
        BANORTE_P400 = 5,
        BANORTE_PCLOUD = 6,
        UNKNOWN = 7
    }

    /// <summary>
    /// Default defers to the configured setting, while Yes and No override it.
    /// </summary>
    public enum ParticipateInCashDeskDraw
    {
        Default = 0,      /* Use ST */
        Yes     = 1,      /* Force partipate in cashdesk draw */
        No      = 2,      /* Force NO Participate in cashdesk draw */
        NotParticipate = No,
        // The name the OCL requests use for "not forced": the configured setting decides.
        NOT_SET = Default
    }

    public enum GTPlaySessionPlayerSkill
    {
        Unknown = 0,
        Soft = 1,
        Average = 2,
        Hard = 3,
        Medium = Average,
        NotSelected = Unknown
    }

    public enum GTPlaySessionStatus
    {
        Opened = 0,
        Closed = 1,
        Away = 2,
        Playing = Opened
    }

    public enum GTPlayerTrackingSpeed
    {
        Unknown = 0,
        Slow = 1,
        Medium = 2,
        Fast = 3,
        Normal = Medium,
        Disabled = Unknown,
        NotSelected = Unknown
    }

    /// <summary>
    /// Unknown is -1 so that zero stays AnonymousWithCard.
    /// </summary>
    public enum GTPlayerType
    {
        Unknown = -1,
        AnonymousWithCard = 0,
        Customized = 1,
        AnonymousWithoutCard = 2,
        Registered = Customized,
        Provisional = AnonymousWithoutCard,
    }
    
    public enum TerminalBoxType
    {
        None = 0,
        Box = 1,
        Hopper = 2,
        Dispute = 3,
        COLLECT = Box,
        DropBox = Box,
        CashIn = Box,
        REFILL = Hopper,
        CashOut = Hopper,
        DISPUTE = Dispute,
    }

    public enum BankMode
    {
        Unknown = 0,
        PerUser = 1,
        PerTerminal = 2,
        // Names the callers use: NONE/UNKNOWN (not read), PER_USER, PER_CASHIER and PerTable (the GP
        // value "PerTerminal"), PerProvider, BANK and VISITORS_RECEPTION.
        NONE = Unknown,
        UNKNOWN = Unknown,
        PER_USER = PerUser,
        PER_CASHIER = PerTerminal,
        PerTable = PerTerminal,
        PerProvider = 3,
        BANK = 4,
        VISITORS_RECEPTION = 5
    }

    public enum CashlessMode
    {
        NONE = 0,
        WIN = 1,
        ALESIS = 2
    }
    public enum GamingTableDropBoxCollectionCount
    {
        Cage = 0,
        Cashier = 1,
    }

    public enum ACCOUNTS_PROMO_COST
    {
        RESET_ON_REDEEM = 0,
        SET_ON_FIRST_NR_PROMOTION = 1,
        UPDATE_ON_RECHARGE = 2,
        UPDATE_ON_REDEEM = 3,
        RESET_ON_RECHARGE = 4,
        // The names the callers use for the same steps: REFUND for UPDATE_ON_REDEEM and RECHARGE for
        // RESET_ON_REDEEM, with the same amounts
        REFUND = UPDATE_ON_REDEEM,
        RECHARGE = RESET_ON_REDEEM,
        PROMOCIONALES_NO_REDIMIBLES_AL_RECARGAR_SALDO_REAL = SET_ON_FIRST_NR_PROMOTION,
        PROMOCIONALES_REDIMIBLES = UPDATE_ON_RECHARGE,
    }

    /// <summary>
    /// Several reasons can be combined; each is a separate bit starting at bit 8, so the low eight
    /// bits carry no reason.
    /// </summary>
    [Flags]
    public enum AccountBlockReason
    {
        NONE = 0,
        FROM_CASHIER = 256,
        MAX_BALANCE = 512,
        ABANDONED_CARD = 1024,
        FROM_GUI = 2048,
        MAX_PIN_FAILURES = 4096,
        IMPORT = 8192,
        EXTERNAL_SYSTEM = 16384,
        HOLDER_LEVEL_DOWNGRADE = 32768,
        HOLDER_LEVEL_UPGRADE = 65536,
        EXTERNAL_SYSTEM_CANCELED = 131072,
        EXTERNAL_AML = 262144,
        INTRUSION = 524288,
        INACTIVE_PLAY_SESSION = 1048576,
        C2GO_INTERNAL = 2097152,
        C2GO_EXTERNAL_USER = 4194304,
        BLACKLIST = 8388608,
        C2GO_EXTERNAL_SYSTEM = 16777216,
        EMAIL_VALIDATION = 33554432,
        /// <summary>
        /// RESERVED is bit 30; bit 31 is left unused, which keeps the combined value positive in a
        /// signed int.
        /// </summary>
        READ_ONLY = 134217728,
        RESERVED = 1073741824,
        // AC_BLOCK_REASON is an INT column (read by unboxing), and bits 0-7 hold the old reasons, so only
        // bits 26, 28 and 29 are free: the new reasons the block/unblock code names take them; the other
        // names the callers use are the reasons above under the callers' names.
        WITHHOLD_BLOCK = 67108864,
        SPECIAL_BONUS = 268435456,
        CREDIT_LIMIT = 536870912,
        CREDIT_LIMIT_WAIT_FOR_XML = CREDIT_LIMIT,
        INACTIVE = INACTIVE_PLAY_SESSION,
        ACCOUNT_UPGRADE = HOLDER_LEVEL_UPGRADE,
        ACCOUNT_DOWNGRADE = HOLDER_LEVEL_DOWNGRADE,
        GENERAL_BLACKLIST = BLACKLIST,
        CASHDESK_BLACKLIST = BLACKLIST,
        CASINO_BLACKLIST = BLACKLIST,
        WRONG_TITO_PIN = MAX_PIN_FAILURES,
        DUPLICATED_READ_ONLY = READ_ONLY,
        GAMINGHALL_CHANGES = READ_ONLY,
        CASINO_INTEGRATION_ERROR = EXTERNAL_SYSTEM,
        REQUESTED_CUSTOMER = FROM_CASHIER,
        REQUESTED_REVIEW = FROM_GUI
    }

    public enum AccountBlockUnblockSource
    { 
        GUI = 0,
        CASHIER = 1,
        C2GO_INTERNAL = 2,
        C2GO_EXTERNAL_USER = 3,
        C2GO_EXTERNAL_SYSTEM = 4,
        RECEPTION_BLACKLIST = 5,
        SYSTEM_LEVEL_UPGRADE = 6,
        SYSTEM_LEVEL_DOWNGRADE = 7,
        INTRUSION = 8,
        EMAIL_VALIDATION = 9,
        // The sources the account and blacklist code also names, numbered in order.
        BLOCK_FROM_CASHDESK_BLACKLIST = 10,
        BLOCK_FROM_CASINO_BLACKLIST = 11,
        BLOCK_FROM_CASINO_INTEGRATION = 12,
        BLOCK_FROM_GENERAL_BLACKLIST = 13,
        BLOCK_FROM_PROMOBOX = 14,
        BLOCK_FROM_WITHHOLD = 15,
        FROM_ACCOUNT_BLOCKUNBLOCK = 16,
        FROM_ACCOUNT_DOWNGRADE = 17,
        FROM_ACCOUNT_UPGRADE = 18,
        INTERNAL = 19,
        LevelDowngrade = 20,
        LevelUpgrade = 21,
        ON_ACCOUNT_SAVED_DUE_EMAIL_VALIDATION = 22,
        UNBLOCK_FROM_GENERAL_BLACKLIST = 23,

    }

    public enum CurrencyType
    {
        Foreign = 0,
        National = 1
    }

    /// <summary>
    /// These values combine as bits; for example 6 means both the national and the foreign currency
    /// changed.
    /// </summary>
    public enum StatusUpdateCurrencyType
    {
        Nothing = 0,                    //No se ha efectuado ningún cambio
        NewCurrency = 1,                //Se ha añadido o retirado una divisa pero no es la FXD-ced
        NewSiteNationalCurrency = 2,    //La divisa nacional del casino ha cambiado
        NewSiteForeignCurrency = 4      //Se ha añadido o retirado la divisa extranjera del casino (FXD-ced)                             
    }

    public enum HolderLevelType
    {
        None = 0,
        A = 1,
        B = 2,
        C = 3,
        D = 4
    }

    public enum StudyPeriodMonths
    {
        One_Month = 1,
        Two_Months = 2,
        Three_Months = 3,
        Six_Months = 6,
        Twelve_Months = 12
    }

    /// <summary>
    /// Both is 3, the bitwise union of BlockOnEnter and BlockOnLeave.
    /// </summary>
    public enum UpgradeDowngradeAction
    {
        None = 0,
        BlockOnEnter = 1,
        BlockOnLeave = 2,
        Both = 3,
        // The names CommonStepJobs reads the level's action by: the old level's action counts when it is left
        // (UPGRADE), the new level's when it is entered (DOWNGRADE); UNKNOWN is both.
        NONE = None,
        DOWNGRADE = BlockOnEnter,
        UPGRADE = BlockOnLeave,
        UNKNOWN = Both
    }

    /// <summary>
    /// Bit flags stored in a signed 32-bit int.
    /// </summary>
    [Flags]
    public enum SAS_FLAGS
    {
        NONE = 0,
        USE_EXTENDED_METERS = (1 << 0),		                        // Bit 0    'USE_EXTENDED_METERS'
        CREDITS_PLAY_MODE_SAS_MACHINE = (1 << 1),                   // Bit 1    'CREDITS_PLAY_MODE_SAS_MACHINE'
        USE_HANDPAY_INFORMATION = (1 << 2),                         // Bit 2    'USE_HANDPAY_INFORMATION'
        SPECIAL_PROGRESSIVE_METER = (1 << 3),                       // Bit 3    'SPECIAL_PROGRESSIVE_METER'     
        /// <summary>
        /// Bits 4 to 7 and 8 to 11 each form a group of four bits that is read together rather than
        /// as single switches.
        /// </summary>
        USE_METER_FIXED_4BDC_LENGTH_BIT0 = (1 << 4),                // Bit 4    'USE_METER_FIXED_4BDC_LENGTH_BIT0'      
        USE_METER_FIXED_4BDC_LENGTH_BIT1 = (1 << 5),                // Bit 5    'USE_METER_FIXED_4BDC_LENGTH_BIT1'              
        USE_METER_FIXED_4BDC_LENGTH_BIT2 = (1 << 6),                // Bit 6    'USE_METER_FIXED_4BDC_LENGTH_BIT2'              
        USE_METER_FIXED_4BDC_LENGTH_BIT3 = (1 << 7),                // Bit 7    'USE_METER_FIXED_4BDC_LENGTH_BIT3'              
        USE_METER_FIXED_5BDC_LENGTH_BIT0 = (1 << 8),                // Bit 8    'USE_METER_FIXED_5BDC_LENGTH_BIT0'           
        USE_METER_FIXED_5BDC_LENGTH_BIT1 = (1 << 9),                // Bit 9    'USE_METER_FIXED_5BDC_LENGTH_BIT1'           
        USE_METER_FIXED_5BDC_LENGTH_BIT2 = (1 << 10),               // Bit 10   'USE_METER_FIXED_5BDC_LENGTH_BIT2'           
        USE_METER_FIXED_5BDC_LENGTH_BIT3 = (1 << 11),               // Bit 11   'USE_METER_FIXED_5BDC_LENGTH_BIT3'           
        USE_FLAGS_FORCE_NO_RTE = (1 << 12),                         // Bit 12   'USE_FLAGS_FORCE_NO_RTE'
        ALLOW_SINGLE_BYTE = (1 << 13),                              // Bit 13   'ALLOW_SINGLE_BYTE'                 ( Compatibility GAPlay )      
        SAS_FLAGS_IGNORE_NO_BET_PLAYS = (1 << 14),                  // Bit 14   'SAS_FLAGS_IGNORE_NO_BET_PLAYS'     ( Compatibility GAPlay )  
        SAS_FLAG_DISABLED_AFT_ON_INTRUSION = (1 << 15),             // Bit 15   'SAS_FLAG_DISABLED_AFT_ON_INTRUSION'
        SAS_FLAGS_AFT_ALTHOUGH_LOCK_ZERO = (1 << 16),               // Bit 16   'SAS_FLAGS_AFT_ALTHOUGH_LOCK_ZERO'
        SAS_FLAGS_ENABLE_DISABLE_NOTE_ACCEPTOR = (1 << 17),         // Bit 17   'SAS_FLAGS_ENABLE_DISABLE_NOTE_ACCEPTOR'
        SAS_FLAGS_AUTOMATIC_HANDPAY_PAYMENT = (1 << 18),            // Bit 18   'SAS_FLAGS_AUTOMATIC_HANDPAY_PAYMENT'
        SAS_FLAGS_RESERVE_TERMINAL = (1 << 19),                     // Bit 19   'SAS_FLAGS_RESERVE_TERMINAL'
        SAS_FLAGS_LOCK_EGM_ON_RESERVE = (1 << 20),                  // Bit 20   'SAS_FLAGS_LOCK_EGM_ON_RESERVE'
        SAS_FLAGS_LOCK_EGM_ON_BONUSING = (1 << 21),                 // Bit 21   'SAS_FLAGS_LOCK_EGM_ON_BONUSING'
        SAS_FLAGS_TAX_ON_BILL_IN = (1 << 22),                       // Bit 22   'SAS_FLAGS_TAX_ON_BILL_IN'
        SAS_FLAGS_TAX_ON_BILL_IN_DENOM_ROUND_UP = (1 << 23),        // Bit 23   'SAS_FLAGS_TAX_ON_BILL_IN_DENOM_ROUND_UP'
        SAS_FLAGS_SAS_TRACE_ENABLED = (1 << 24),                    // Bit 24   'SAS_FLAGS_SAS_TRACE_ENABLED'
        SAS_FLAGS_SAS_BILL_IN_DISABLED = (1 << 25),                 // Bit 25   'SAS_FLAGS_SAS_BILL_IN_DISABLED'
        SAS_FLAGS_COLLECT_TAX_ON_BILL_IN = (1 << 26),               // Bit 26   'SAS_FLAGS_COLLECT_TAX_ON_BILL_IN'
        SAS_FLAGS_METER_0B_AS_SUM_BILL_METERS = (1 << 27),          // Bit 27   'SAS_FLAGS_METER_0B_AS_SUM_BILL_METERS'
        SAS_FLAGS_OLD_POLLING_RATE = (1 << 28),                     // Bit 28   'SAS_FLAGS_OLD_POLLING_RATE'
        SAS_FLAGS_AFT_CASHOUT_REQ_DENY_DISABLED = (1 << 29),        // Bit 29   'SAS_FLAGS_AFT_CASHOUT_REQ_DENY_DISABLED'
        SAS_FLAGS_VALIDATION_NUMBER_REQ_DENY_DISABLED = (1 << 30),  // Bit 30   'SAS_FLAGS_VALIDATION_NUMBER_REQ_DENY_DISABLED'
        /// <summary>
        /// 1 &lt;&lt; 31 is the sign bit, so a value holding this flag is negative, -2147483648.
        /// </summary>
        SAS_FLAGS_SESSION_END_ONLY_WITH_ZERO_CREDITS = (1 << 31),   // Bit 31   'SAS_FLAGS_SESSION_END_ONLY_WITH_ZERO_CREDITS'
        RESERVED_TERMINAL = SAS_FLAGS_RESERVE_TERMINAL,
        HANDPAY_NO_EIGHT_MASK_PAYMENT = SAS_FLAGS_AUTOMATIC_HANDPAY_PAYMENT,
    }

    [Flags]
    public enum SAS_FLAGS2
    {
        NONE = 0,
        SAS_FLAGS2_MULTIDENOM_GET_DENOM = (1 << 0),                                 // Bit 0    'SAS_FLAGS2_MULTIDENOM_GET_DENOM = 1'.  1
        SAS_FLAGS2_MULTIDENOM_GET_GAMES_DENOM = (1 << 1),                           // Bit 1    'SAS_FLAGS2_MULTIDENOM_GET_GAMES_DENOM'.  2
        SAS_FLAGS2_AFT_CASHIN_REDEEMABLE_AMOUNT = (1 << 2),                         // Bit 2    'SAS_FLAGS2_AFT_CASHIN_REDEEMABLE_AMOUNT'.  4
        SAS_FLAGS2_AFT_CASHIN_PROMO_REDEEMABLE_AMOUNT = (1 << 3),                   // Bit 3    'SAS_FLAGS2_AFT_CASHIN_PROMO_REDEEMABLE_AMOUNT'.  8
        SAS_FLAGS2_AFT_CASHIN_PROMO_NON_REDEEMABLE_AMOUNT = (1 << 4),               // Bit 4    'SAS_FLAGS2_AFT_CASHIN_PROMO_NON_REDEEMABLE_AMOUNT'.  16
        SAS_FLAGS2_AFT_CASHOUT_REDEEMABLE_AMOUNT = (1 << 5),                        // Bit 5    'SAS_FLAGS2_AFT_CASHOUT_REDEEMABLE_AMOUNT'.  32
        SAS_FLAGS2_AFT_CASHOUT_PROMO_REDEEMABLE_AMOUNT = (1 << 6),                  // Bit 6    'SAS_FLAGS2_AFT_CASHOUT_PROMO_REDEEMABLE_AMOUNT'.  64
        SAS_FLAGS2_AFT_CASHOUT_PROMO_NON_REDEEMABLE_AMOUNT = (1 << 7),              // Bit 7    'SAS_FLAGS2_AFT_CASHOUT_PROMO_NON_REDEEMABLE_AMOUNT'.  128
        SAS_FLAGS2_HANDPAY_ON_CASHOUT_WHEN_CARD_REMOVED_DISABLED = (1 << 8),        // Bit 8    'SAS_FLAGS2_HANDPAY_ON_CASHOUT_WHEN_CARD_REMOVED_DISABLED'    256
        SAS_FLAGS2_AUTOCLOSE_BY_SAS_DISCONNECTED = (1 << 9),                        // Bit 9    'ssas_flags2_autoclose_by_sas_disconnected'  512
        SAS_FLAGS2_AFT_CASHOUT_BY_BUTTON_NO_REQUEST_EGM_CASHOUT = (1 << 10),        // Bit 10   'SAS_FLAGS2_AFT_CASHOUT_BY_BUTTON_NO_REQUEST_EGM_CASHOUT'  1024
        SAS_FLAGS2_TITO_CARDOUT_REQUEST_EGM_CASHOUT = (1 << 11),                    // Bit 11   'SAS_FLAGS2_TITO_CARDOUT_REQUEST_EGM_CASHOUT'  2048
        SAS_FLAGS2_HANDPAY_AUTO_RESET_CANCELLED_CREDITS = (1 << 12),                // Bit 12   'SAS_FLAGS2_HANDPAY_AUTO_RESET_CANCELLED_CREDITS'  4096
        SAS_FLAGS2_HANDPAY_AUTO_RESET_JACKPOT = (1 << 13),                          // Bit 13   'SAS_FLAGS2_HANDPAY_AUTO_RESET_JACKPOT'  8192
        SAS_FLAGS2_CASHLESS_SHOW_CREDITS_IN_DISPLAY = (1 << 14),                    // Bit 14   'SAS_FLAGS2_CASHLESS_SHOW_CREDITS_IN_DISPLAY'  16384
        SAS_FLAGS2_SESION_FINAL_BALANCE_LAST_AFT_OUT = (1 << 15),                   // Bit 15   'SAS_FLAG_SESION_FINAL_BALANCE_LAST_AFT_OUT'  32768
        SAS_FLAGS2_VALIDATION_REQUEST_INSTEAD_AFT_REDEEMABLE = (1 << 16),           // Bit 16   'SAS_FLAGS2_VALIDATION_REQUEST_INSTEAD_AFT_REDEEMABLE'  65536  
        SAS_FLAGS2_VALIDATION_REQUEST_INSTEAD_AFT_PROMO_NON_REDEEMABLE = (1 << 17), // Bit 17   'SAS_FLAGS2_VALIDATION_REQUEST_INSTEAD_AFT_PROMO_NON_REDEEMABLE'   131072  
        SAS_FLAGS2_MEXICO_ROUTE = (1 << 18),                                        // Bit 18   'SAS_FLAGS2_MEXICO_ROUTE'  262144  
        SAS_FLAGS2_RECEIPT_ON_BILL_IN = (1 << 19),                                  // Bit 19   'SAS_FLAGS2_RECEIPT_ON_BILL_IN'  /* Print Receipt on bill in */  524288  
        SAS_FLAGS2_TAX_ON_CASHOUT = (1 << 20),                                      // Bit 20   'SAS_FLAGS2_TAX_ON_CASHOUT'  /* Show tax information on cash out receipt */  1048576  
        SAS_FLAGS2_RECEIPT_ON_CASHOUT = (1 << 21),                                  // Bit 21   'SAS_FLAGS2_RECEIPT_ON_CASHOUT'  /* Show received amount on cash out receipt */  2097152  
        SAS_FLAGS2_STARTUP_SAS_WITHOUT_CONNECTION = (1 << 22),                      // Bit 22   'SAS_FLAGS2_STARTUP_SAS_WITHOUT_CONNECTION'  4194304  
        SAS_FLAGS2_GROUP_PLAYS = (1 << 23),                                         // Bit 23   'SAS_FLAGS2_GROUP_PLAYS'  8388608  
        SAS_FLAGS2_NO_REPORT_PLAYS = (1 << 24),                                     // Bit 24   'SAS_FLAGS2_NO_REPORT_PLAYS'  16777216  
        SAS_FLAGS2_SAS_METERS_TO_MEMORY = (1 << 25),                                // Bit 25   'SAS_FLAGS2_SAS_METERS_TO_MEMORY'  33554432  
        SAS_FLAGS2_COMPUTE_1B = (1 << 26),                                          // Bit 26   'SAS_FLAGS2_COMPUTE_1B'  67108864  
        SAS_FLAGS2_FUN_PLAYS_ENABLED = (1 << 27),                                   // Bit 27   'SAS_FLAGS2_FUN_PLAYS_ENABLED'  134217728  
        SAS_FLAGS2_SECURITY_RESTART_COMPUTER_DISABLED = (1 << 28),                  // Bit 28   'SAS_FLAGS2_SECURITY_RESTART_COMPUTER_DISABLED'  268435456  
        SAS_FLAGS2_DISABLE_WINUP = (1 << 29),                                       // Bit 29   'SAS_FLAGS2_DISABLE_WINUP'  536870912  
        SAS_FLAGS2_AFT_EFT_NOT_SUPPORTED = (1 << 30),                               // Bit 30   'SAS_FLAGS2_AFT_EFT_NOT_SUPPORTED'  1073741824  
        /// <summary>
        /// The sign bit again; check it with HasFlag or a mask, never with a greater than zero
        /// test.
        /// </summary>
        SAS_FLAGS2_IGNORE_ACCEPTOR_ENABLE_DISABLE = (1 << 31),                      // Bit 31   'SAS_FLAGS2_IGNORE_ACCEPTOR_ENABLE_DISABLE'  -2147483648  
    }

    [Flags]
    public enum SAS_FLAGS3
    {
        NONE = 0,
    }

    [Flags]
    public enum SAS_FLAGS4
    {
        NONE = 0,
    }

    [Flags]
    public enum SiteServices
    {
        NONE = 0,
        IN_HOUSE_API = 1,
    }

    public enum PATTERN_TYPE
    {
        UNKNOWN = 0,
        CONSECUTIVE = 1,                   // Consecutivos
        NO_CONSECUTIVE_WITH_ORDER = 2,     // NO Consecutivos con orden
        NO_ORDER = 3,                      // Sin orden
        NO_ORDER_WITH_REPETITION = 4       // Sin orden con repeticion
    }

    public enum AwardPointsStatus
    {
        Default = 0,
        CalculatedAndReward = 1,
        Pending = 2,
        Manual = 6,
        ManualCalculated = 7
    };

    public enum SETTLEMENT_STATUS
    {
        PENDING = 0,
        DONE = 1,
    }

    public enum TerminalCashDirection
    {
        Both = 0,
        In = 1,
        Out = 2,
        CashIn = In,
        INPUT = In,
        Bill_In = In,
        CashOut = Out,
    }

    public enum TerminalDrawGame
    {
        NONE = 0,
        WELCOMEDRAW = 1
    }

    public enum PendingGamePlaySessionStatus
    {
        Initial = 0,
        ELP01_Split_PS_Reddem_NoRedeem = 1
    }

    public enum BucketsUpdateReason
    {
        POINTS_USED_IN_MACHINES = 1,
        POINTS_USED_IN_RESTAURANT = 2,
        POINTS_USED_BY_TAXI = 3,
        POINTS_USED_IN_COMPETITIONS = 4,
        POINTS_USED_IN_EVENTS = 5,
        AWARDED_POINTS = 6,
        POINTS_FOR_SWEEPSTAKES_OR_PROMOTION = 7,
        ELIMINATED_POINTS = 8,
        EXPIRED_POINTS = 9,
        REFUNDED = 10,
        RETAIL_SHOP = 11,
        POINTS_USED_IN_BONUSING_GAMES = 12,
        OTHERS = 99
    }

    /// <summary>
    /// Bucket identifiers as single bits, so one value can select several buckets, for example 3 is
    /// PuntosCanje and PuntosNivel.
    /// </summary>
    [Flags]
    public enum FlagBucketId
    {
        NONE = 0,
        PuntosCanje = 1,
        PuntosNivel = 2,
        NR = 4,
        RE = 8,
        Comp1Canje = 16,
        Comp2NR = 32,
        Comp3RE = 64,
        // Names the MultiPromos parts use: the same NR/RE bits, then the further selectors numbered in order.
        None = NONE,
        FlagBucketNR = NR,
        FlagBucketRE = RE,
        NRCredit = 128,
        ReadPlayableBalance = 256,
        FilterEvents = 512
    }

    public enum TITOTaxWaiverMode
    {     
        /// <summary>
        /// The only member is 2, so the default value 0 of this enum has no name.
        /// </summary>
        USA = 2
    }
}

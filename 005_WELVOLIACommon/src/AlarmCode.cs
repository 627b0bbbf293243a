/*
 * Gives each alarm kind a fixed integer code, written in hexadecimal. Related kinds share leading
 * digits: the Service codes run from 0x30001 to 0x30036 and the Reader codes from 0x300001 to
 * 0x300023. Every member has an explicit value, so moving members around changes no value, but
 * editing a value changes the integer that member converts to. Name prefixes and value ranges do
 * not line up one to one. The same prefix can span two ranges, and one range can hold two
 * prefixes.
 */
namespace WELVOLIA.Common
{
  public enum AlarmCode
  {
    /// <summary>
    /// This member is zero, so an AlarmCode that was never set, or a cast of 0, reads as Unknown.
    /// </summary>
    Unknown = 0,
    TerminalSystem_GameMeterReset = 0x20001,
    TerminalSystem_GameMeterBigIncrement = 0x20002,
    /// <summary>
    /// This member sits at 0xA0000, and the matching machine member sits at 0xB0000. Both lie
    /// outside the 0x2xxxx range of the other TerminalSystem codes, so a test for 0x20000 to
    /// 0x2FFFF does not match them.
    /// </summary>
    TerminalSystem_GameMeterBigIncrement_ByMeter = 0xA0000,
    TerminalSystem_HPCMeterBigIncrement = 0x20003,
    TerminalSystem_MachineMeterReset = 0x20004,
    TerminalSystem_MachineMeterBigIncrement = 0x20005,
    TerminalSystem_MachineMeterBigIncrement_ByMeter = 0xB0000,
    TerminalSystem_GameMeterDenomination = 0x20006,
    TerminalSystem_PlaySessionWasManuallyClosed = 0x20007,
    TerminalSystem_SasMeterReset = 0x20008,
    TerminalSystem_SasMeterBigIncrement = 0x20009,
    TerminalSystem_MaxValueModified = 0x20010,
    /// <summary>
    /// The values are hex, so 0x2000A (131082) falls numerically between 0x20009 (131081) and
    /// 0x20010 (131088), even though it is declared after both.
    /// </summary>
    TerminalSystem_SasHostFirstTime = 0x2000A,
    /// <summary>
    /// These five codes, 0x34001 to 0x34005, carry the TerminalSystem prefix. Yet they lie above
    /// the 0x3xxxx Service codes rather than in 0x2xxxx.
    /// </summary>
    TerminalSystem_UnreportedMetes = 0x34001,
    TerminalSystem_MeterRollover = 0x34002,
    TerminalSystem_HandpayWarningAmount = 0x34003,
    TerminalSystem_BillInserted = 0x34004,
    TerminalSystem_NullifyHandpay = 0x34005,
    /// <summary>
    /// The WebService codes run from 0x60001 to 0x60017. Because the digits are hex, 0x60010
    /// follows 0x60009, and 0x6000A to 0x6000F are left unassigned.
    /// </summary>
    WebService_Transaction_Begin = 0x60001,
    WebService_Transaction_Error = 0x60002,
    WebService_Transaction_End = 0x60003,
    WebService_Session_Begin = 0x60004,
    WebService_Session_TimeOut = 0x60005,
    WebService_Session_End = 0x60006,
    WebService_Session_BadSeqID = 0x60007,
    WebService_Session_BadMessageType = 0x60008,
    WebService_Session_BadChecksum = 0x60009,
    WebService_Session_IncoherenceWithDBData = 0x60010,
    WebService_Session_InternalError = 0x60011,
    WebService_Session_BadLogin = 0x60012,
    WebService_Session_TooManyRetrys = 0x60013,
    WebService_Session_Kill_TimeOut = 0x60014,
    WebService_Session_Remove = 0x60015,
    WebService_Session_Default = 0x60016,
    WebService_Session_BadTransactionID = 0x60017,
    /// <summary>
    /// This code is the only member in the 0x7xxxx range.
    /// </summary>
    ReceivedData_BadMessageData = 0x70001,
    /// <summary>
    /// The connection codes go back to 0x2xxxx. Each connect and disconnect pair takes consecutive
    /// values, for example 0x20011 and 0x20012, or 0x20021 and 0x20022.
    /// </summary>
    TerminalSystem_WcpConnected = 0x20011,
    TerminalSystem_WcpDisconnected = 0x20012,
    TerminalSystem_Wc2Connected = 0x20021,
    TerminalSystem_Wc2Disconnected = 0x20022,
    TerminalSystem_WwpSiteConnected = 0x20031,
    TerminalSystem_WwpSiteDisconnected = 0x20032,
    TerminalSystem_WwpConnectedToCenter = 0x20041,
    TerminalSystem_WwpDisconnectedFromCenter = 0x20042,
    /// <summary>
    /// The Service codes group by their second-to-last hex digit. State codes are 0x3000x, licence
    /// codes 0x3001x, version codes 0x3002x and ticket amount codes 0x3003x.
    /// </summary>
    Service_Started = 0x30001,
    Service_Stopped = 0x30002,
    Service_Stopping = 0x30003,
    Service_Running = 0x30004,
    Service_StandBy = 0x30005,
    Service_OperationsAfterHours = 0x30006,
    Service_TITO_OfflineTicketDiscardError = 0x30007,
    Service_Device_Disconnection = 0x30008,
    Service_LicenseExpired = 0x30011,
    Service_LicenseWillExpireSoon = 0x30012,
    Service_NewVersionDownloaded = 0x30021,
    Service_NewVersionAvailable = 0x30022,
    Service_Ticket_NewAmountIsNullOrZero = 0x30031,
    Service_Ticket_NewAmountGreaterOfOldAmount = 0x30032,
    Service_Ticket_NewAmountSmallerOfOldAmount = 0x30033,
    Service_Ticket_NewCurrencyIsDiferentOfOlder = 0x30034,
    Service_Ticket_NewAmountGreaterOfOldAmountWithDiferentCurrency = 0x30035,
    Service_Ticket_NewAmountSmallerOfOldAmountWithDiferentCurrency = 0x30036,
    /// <summary>
    /// The Machine codes continue the 0x6xxxx range after the WebService codes, from 0x60028 to
    /// 0x60034. The leading digits alone therefore do not separate a machine alarm from a web
    /// service alarm.
    /// </summary>
    Machine_Memory_corruptionOne = 0x60028,
    Machine_Memory_corruptionBoth = 0x60029,
    Machine_VLT_Blocked = 0x6002A,
    Machine_VLT_Unblocked = 0x6002B,
    Machine_Terminal_Transfer_Status = 0x6002C,
    Machine_TITO_Wrong_Printed_Ticket_ID = 0x6002D,
    Machine_TITO_Cant_Read_Ticket_Info = 0x6002E,
    Machine_AFT_Not_Authorized = 0x6002F,
    Machine_Serial_Number_Not_Expected = 0x60030,
    Machine_Asset_Number_Not_Expected = 0x60031,
    Machine_Manual_Block = 0x60032,
    Machine_Manual_Unblock = 0x60033,
    Machine_Sas_Accounting_Denomination_Changed = 0x60034,
    /// <summary>
    /// The User codes start at 0x40001, but they are not declared in numeric order: 0x40009 appears
    /// before 0x40008. The values 0x40004, 0x40011 and 0x40013 have no member.
    /// </summary>
    User_MaxLoginAttemps = 0x40001,
    User_WrongDelivered = 0x40002,
    User_CashierSessionClosedFromGUI = 0x40003,
    User_TITO_TicketOffline = 0x40005,
    User_DenominationDepositUnbalanced = 0x40006,
    User_DenominationCollectionUnbalanced = 0x40007,
    User_DenominationCollectionWithZero = 0x40009,
    User_CageSessionReopened = 0x40008,
    User_CashierSessionReopened = 0x40010,
    User_PlaSessionDiscardedToGiveDrawNumbers = 0x40012,
    User_ReconciledTicketNotExpected = 0x40014,
    User_ReconciledTicketNotValid = 0x40015,
    /// <summary>
    /// The gaming table User codes form their own block, from 0x40100 to 0x40109, above the other
    /// User codes.
    /// </summary>
    User_GamingTables_BetsOverHandByCustomer = 0x40100,
    User_GamnigTables_SessionLossFor = 0x40101,
    User_GamnigTables_InvestmentsWithCreditDebitCard_EqualOrOver = 0x40102,
    User_GamingTables_CustomerGetsPaidWithoutAPurchase = 0x40103,
    User_GamingTables_BetsVariationCustomerPerSession = 0x40104,
    User_GamingTables_PaymentDoneByPlayer_UnderMinutes = 0x40105,
    User_GamingTables_PlayerSittingTime = 0x40106,
    User_GamingTables_AmountPurchaseInOneOperation = 0x40107,
    User_GamingTables_AmountPaidInOneOperation = 0x40108,
    User_GamnigTables_GamingTable3DayLost = 0x40109,
    /// <summary>
    /// The power status codes are 0x50001 to 0x50003, below the CountR codes, which start at
    /// 0x500001.
    /// </summary>
    SystemPowerStatus_PowerStatusChange = 0x50001,
    SystemPowerStatus_ResumeCritical = 0x50002,
    SystemPowerStatus_BatteryLow = 0x50003,
    /// <summary>
    /// The report error codes occupy 0x80001 to 0x80003.
    /// </summary>
    WWPClientPSA_ErrorGettingDataDailyReport = 0x80001,
    WWPClientPSA_ErrorGettingDataPlaySessions = 0x80002,
    WWPClientPSA_ErrorGettingDataStatistics = 0x80003,
    /// <summary>
    /// The MultiSite codes run from 0x90001 to 0x9000A. The last one is the tenth value in hex.
    /// </summary>
    MultiSite_AccountWithNonUniqueHolderId = 0x90001,
    MultiSite_AccountWithExistsTrackData = 0x90002,
    MultiSite_AccountWithChangesOfOtherSite = 0x90003,
    MultiSite_AccountWithNegativePoints = 0x90004,
    MultiSite_UnknownSiteTriedToConnect = 0x90005,
    MultiSite_AccountWithWrongAccountType = 0x90006,
    MultiSite_MultiCurrencyMultiSiteNewCurrency = 0x90007,
    MultiSite_MultiCurrencySiteChangeNationalCurrency = 0x90008,
    MultiSite_MultiCurrencySiteChangeForeignCurrency = 0x90009,
    MultiSite_ProfileIsOverwrittenByMasterProfile = 0x9000A,
    /// <summary>
    /// The ELP codes span 0x100001 to 0x100009, and 0x100007 has no member.
    /// </summary>
    ELP_IncorrectExternalTrackdata = 0x100001,
    ELP_ErrorConfirmationRedeem = 0x100002,
    ELP_ErrorUpdateAccount = 0x100003,
    ELP_ErrorTrackdataRelation = 0x100004,
    ELP_ErrorStatus = 0x100005,
    ELP_ErrorInsertTransactionInterface = 0x100006,
    ELP_ErrorTrackdataNotAssignedToAccount = 0x100008,
    ELP_ErrorInsertCashInterface = 0x100009,
    /// <summary>
    /// The WCP codes run from 0x110001 to 0x110012. The values 0x110006 to 0x110008 and 0x11000A to
    /// 0x11000F are unassigned.
    /// </summary>
    WCP_TerminalParamsDoNotMatch = 0x110001,
    WCP_TITO_StackerChangeFail = 0x110002,
    WCP_TITO_WrongStackerState = 0x110003,
    WCP_TITO_EmptyTerminal = 0x110004,
    WCP_TITO_WrongStackerTerminal = 0x110005,
    WCP_TITO_WrongValidationNumber = 0x110009,
    WCP_SuspectedHandPay = 0x110010,
    WCP_SwValidationError = 0x110011,
    WCP_SwValidationOK = 0x110012,
    CustomAlarm_Played = 0x200001,
    CustomAlarm_Won = 0x200002,
    CustomAlarm_Canceled_Credit = 0x200003,
    CustomAlarm_Jackpot = 0x200004,
    CustomAlarm_Payout = 0x200005,
    CustomAlarm_Counterfeit = 0x200006,
    CustomAlarm_Without_Plays = 0x200007,
    CustomAlarm_Player_Birthday = 0x200008,
    CustomAlarm_Soon_Player_Birthday = 0x200009,
    CustomAlarm_HighRoller = 0x200010,
    CustomAlarm_HighRoller_Anonymous = 0x200011,
    CustomAlarm_Signature_Changed = 0x200012,
    /// <summary>
    /// This member is declared last among the CustomAlarm codes, but 0x20000A falls numerically
    /// between 0x200009 and 0x200010.
    /// </summary>
    CustomAlarm_InBlackList = 0x20000A,
    /// <summary>
    /// The Reader codes are consecutive in hex-written decimal steps, from 0x300001 to 0x300023.
    /// Values such as 0x30000A are skipped.
    /// </summary>
    Reader_Stranger_Detected = 0x300001,
    Reader_Denomination_Changed = 0x300002,
    Reader_Strap_Limit = 0x300003,
    Reader_Facing_Error = 0x300004,
    Reader_Orientation_Error = 0x300005,
    Reader_Double_Detected = 0x300006,
    Reader_Suspect_Document = 0x300007,
    Reader_Jam_Detected = 0x300008,
    Reader_Stacker_Full = 0x300009,
    Reader_No_Call = 0x300010,
    Reader_Chain_Detected = 0x300011,
    Reader_Configuration = 0x300012,
    Reader_Combined_Denomination_Change_Strap_Limit = 0x300013,
    Reader_Comunication_Error = 0x300014,
    Reader_Changing_Operating_Mode = 0x300015,
    Reader_Changing_Strap_Limit = 0x300016,
    Reder_Invalid_Ticket = 0x300017,
    Reader_Ticket_Already_Collected = 0x300018,
    Reader_Ticket_With_Duplicated_Number = 0x300019,
    Reader_Ticket_Sent_Two_Times = 0x300020,
    Reader_Undefined_Message = 0x300021,
    Reader_Undefined_Elements = 0x300022,
    Reader_No_Count = 0x300023,
    /// <summary>
    /// The CountR codes run from 0x500001 to 0x500035. CountR_Custom_Event stands apart at
    /// 0x500500.
    /// </summary>
    CountR_Door_MainDoor_Closed = 0x500001,
    CountR_Door_MainDoor_Opened = 0x500002,
    CountR_Door_HeadDoor_Closed = 0x500003,
    CountR_Door_HeadDoor_Opened = 0x500004,
    CountR_OperatorCard_Rejected = 0x500005,
    CountR_OperatorCard_Inserted = 0x500006,
    CountR_OperatorCard_Captured = 0x500007,
    CountR_OperatorCard_Issued = 0x500008,
    CountR_CustomerCard_Rejected = 0x500009,
    CountR_CustomerCard_Inserted = 0x500010,
    CountR_CustomerCard_Captured = 0x500011,
    CountR_CustomerCard_Issued = 0x500012,
    CountR_Banknote_Rejected = 0x500013,
    CountR_Banknote_Inserted = 0x500014,
    CountR_Banknote_Stacked = 0x500015,
    CountR_Ticket_Rejected = 0x500016,
    CountR_Ticket_Inserted = 0x500017,
    CountR_Ticket_Stacked = 0x500018,
    CountR_CallOperator = 0x500019,
    CountR_BankCard_Inserted = 0x500020,
    CountR_BankCard_Captured = 0x500021,
    CountR_BankCard_Issued = 0x500022,
    CountR_Bank_Transaction_Started = 0x500023,
    CountR_Bank_Transaction_End_Success = 0x500024,
    CountR_Bank_Transaction_End_Failure = 0x500025,
    CountR_NFC_Device_Arrived = 0x500026,
    CountR_NFC_Device_Departed = 0x500027,
    CountR_NFC_Device_Rejected = 0x500028,
    CountR_Incorrect_Paid_Ticket = 0x500029,
    CountR_Incorrect_Unpaid_Ticket = 0x500030,
    CountR_Incorrect_Created_Ticket = 0x500031,
    CountR_Incorrect_Ticket_Status = 0x500032,
    CountR_GetTicket_Error = 0x500033,
    CountR_Payment_Error = 0x500034,
    CountR_Transaction_Error = 0x500035,
    CountR_Custom_Event = 0x500500,
    /// <summary>
    /// The tournament codes start at 0x120000 rather than at a value ending in 1, unlike every
    /// other group here.
    /// </summary>
    Gaming_Tables_Tournaments_Manually_Started = 0x120000,
    Gaming_Tables_Tournaments_Manually_Finished = 0x120001,
  }
}

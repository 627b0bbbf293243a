/*
 * Numbers the WCP message types. Messages come in request and reply pairs where the reply is the
 * request value plus one, except WCP_MsgError 42 and WCP_MsgUnknown 43, which stand alone. The
 * base set runs from 0 to 103 with requests on even values; later groups start at their own bases,
 * 10001, 20000, 21001 and 22000 upward, with unused gaps between groups. Values are set
 * explicitly, so adding a member never shifts the others.
 */
namespace WELVOLIA.Common
{
  public enum WCPPlayerRequestMsgTypes
  {
    /// <summary>
    /// Base protocol pairs: a reply's value is its request's plus one, for example WCP_MsgKeepAlive
    /// 34 and WCP_MsgKeepAliveReply 35.
    /// </summary>
    WCP_MsgRequestService = 0,
    WCP_MsgRequestServiceReply = 1,
    WCP_MsgEnrollServer = 2,
    WCP_MsgEnrollServerReply = 3,
    WCP_MsgEnrollTerminal = 4,
    WCP_MsgEnrollTerminalReply = 5,
    WCP_MsgGetParameters = 6,
    WCP_MsgGetParametersReply = 7,
    WCP_MsgUnenrollTerminal = 8,
    WCP_MsgUnenrollTerminalReply = 9,
    WCP_MsgUnenrollServer = 10,
    WCP_MsgUnenrollServerReply = 11,
    WCP_MsgGetCardType = 12,
    WCP_MsgGetCardTypeReply = 13,
    WCP_MsgLockCard = 14,
    WCP_MsgLockCardReply = 15,
    WCP_MsgStartCardSession = 16,
    WCP_MsgStartCardSessionReply = 17,
    WCP_MsgPlayConditions = 18,
    WCP_MsgPlayConditionsReply = 19,
    WCP_MsgReportPlay = 20,
    WCP_MsgReportPlayReply = 21,
    WCP_MsgAddCredit = 22,
    WCP_MsgAddCreditReply = 23,
    WCP_MsgEndSession = 24,
    WCP_MsgEndSessionReply = 25,
    WCP_MsgReportEvent = 26,
    WCP_MsgReportEventReply = 27,
    WCP_MsgExecuteCommand = 28,
    WCP_MsgExecuteCommandReply = 29,
    WCP_MsgReportMeters = 30,
    WCP_MsgReportMetersReply = 31,
    WCP_MsgIntegrityCheck = 32,
    WCP_MsgIntegrityCheckReply = 33,
    WCP_MsgKeepAlive = 34,
    WCP_MsgKeepAliveReply = 35,
    WCP_MsgReportEventList = 36,
    WCP_MsgReportEventListReply = 37,
    WCP_MsgMobileBankCardCheck = 38,
    WCP_MsgMobileBankCardCheckReply = 39,
    WCP_MsgMobileBankCardTransfer = 40,
    WCP_MsgMobileBankCardTransferReply = 41,
    /// <summary>
    /// 42 and 43 are single messages rather than a request and reply; the pairing resumes at 44
    /// with WCP_MsgReportGameMeters.
    /// </summary>
    WCP_MsgError = 42,
    WCP_MsgUnknown = 43,
    WCP_MsgReportGameMeters = 44,
    WCP_MsgReportGameMetersReply = 45,
    WCP_MsgGetLogger = 46,
    WCP_MsgGetLoggerReply = 47,
    WCP_MsgReportHPCMeter = 48,
    WCP_MsgReportHPCMeterReply = 49,
    WCP_MsgUpdateCardSession = 50,
    WCP_MsgUpdateCardSessionReply = 51,
    WCP_MsgCardInformation = 52,
    WCP_MsgCardInformationReply = 53,
    WCP_MsgReportMachineMeters = 54,
    WCP_MsgReportMachineMetersReply = 55,
    WCP_MsgMoneyEvent = 56,
    WCP_MsgMoneyEventReply = 57,
    WCP_MsgCancelStartSession = 58,
    WCP_MsgCancelStartSessionReply = 59,
    WCP_MsgCashSessionPendingClosing = 60,
    WCP_MsgCashSessionPendingClosingReply = 61,
    WCP_MsgMBInformation = 62,
    WCP_MsgMBInformationReply = 63,
    WCP_MsgSasMeters = 64,
    WCP_MsgSasMetersReply = 65,
    WCP_MsgPlaySessionMeters = 66,
    WCP_MsgPlaySessionMetersReply = 67,
    WCP_MsgEGMHandpays = 68,
    WCP_MsgEGMHandpaysReply = 69,
    WCP_MsgBonusTransferStatus = 70,
    WCP_MsgBonusTransferStatusReply = 71,
    WCP_MsgVersionSignature = 72,
    WCP_MsgVersionSignatureReply = 73,
    WCP_MsgCheckTicket = 74,
    WCP_MsgCheckTicketReply = 75,
    WCP_MsgPayTicket = 76,
    WCP_MsgPayTicketReply = 77,
    WCP_MsgPlayerCheckPin = 78,
    WCP_MsgPlayerCheckPinReply = 79,
    WCP_MsgGetProtocolParameters = 80,
    WCP_MsgGetProtocolParametersReply = 81,
    WCP_MsgMachineMultiDenomInfo = 82,
    WCP_MsgMachineMultiDenomInfoReply = 83,
    WCP_MsgTerminalDrawGetPendingDraw = 84,
    WCP_MsgTerminalDrawGetPendingDrawReply = 85,
    WCP_MsgTerminalDrawProcessDraw = 86,
    WCP_MsgTerminalDrawProcessDrawReply = 87,
    WCP_MsgReserveTerminal = 88,
    WCP_MsgReserveTerminalReply = 89,
    WCP_MsgTerminalDrawGameTimeElapsed = 90,
    WCP_MsgTerminalDrawGameTimeElapsedReply = 91,
    WCP_MsgMobiBankRecharge = 92,
    WCP_MsgMobiBankRechargeReply = 93,
    WCP_MsgMobiBankCancelRequest = 94,
    WCP_MsgMobiBankCancelRequestReply = 95,
    WCP_MsgMobiBankNotifyRechargeEGM = 96,
    WCP_MsgMobiBankNotifyRechargeEGMReply = 97,
    WCP_MsgBonusingGamesGetAmounts = 98,
    WCP_MsgBonusingGamesGetAmountsReply = 99,
    WCP_MsgBonusingGamesBetAmount = 100,
    WCP_MsgBonusingGamesBetAmountReply = 101,
    WCP_MsgBonusingGamesProcessAmount = 102,
    /// <summary>
    /// 103 is the highest base value; the next defined value is 10001.
    /// </summary>
    WCP_MsgBonusingGamesProcessAmountReply = 103,
    // WIN UP

    WCP_WKT_MsgGetParameters = 10001,
    /// <summary>
    /// Parity flips here: requests now take odd values, so WCP_WKT_MsgGetParameters 10001 pairs
    /// with this reply 10002.
    /// </summary>
    WCP_WKT_MsgGetParametersReply = 10002,
    WCP_WKT_MsgGetResource = 10003,
    WCP_WKT_MsgGetResourceReply = 10004,
    WCP_WKT_MsgGetNextAdvStep = 10005,
    WCP_WKT_MsgGetNextAdvStepReply = 10006,
    // GIFT REQUEST
    WCP_WKT_MsgGetPlayerGifts = 10007,
    /// <summary>
    /// Gift and player data messages keep the odd request, even reply pattern up to 10020.
    /// </summary>
    WCP_WKT_MsgGetPlayerGiftsReply = 10008,
    WCP_WKT_MsgPlayerRequestGift = 10009,
    WCP_WKT_MsgPlayerRequestGiftReply = 10010,
    WCP_WKT_MsgSetPlayerFields = 10011,
    WCP_WKT_MsgSetPlayerFieldsReply = 10012,
    WCP_WKT_MsgGetPlayerInfo = 10013,
    WCP_WKT_MsgGetPlayerInfoReply = 10014,
    WCP_WKT_MsgGetPlayerPromos = 10015,
    WCP_WKT_MsgGetPlayerPromosReply = 10016,
    WCP_WKT_MsgGetPlayerActivity = 10017,
    WCP_WKT_MsgGetPlayerActivityReply = 10018,
    WCP_WKT_MsgPrintRechargesList = 10019,
    WCP_WKT_MsgPrintRechargesListReply = 10020,
    // Draws
    WCP_WKT_MsgGetPlayerDraws = 10021,
    /// <summary>
    /// Draw messages, 10021 to 10028, follow the same odd request, even reply parity.
    /// </summary>
    WCP_WKT_MsgGetPlayerDrawsReply = 10022,
    WCP_WKT_MsgRequestPlayerDrawNumbers = 10023,
    WCP_WKT_MsgRequestPlayerDrawNumbersReply = 10024,
    WCP_WKT_MsgPlayerRequestPromo = 10025,
    WCP_WKT_MsgPlayerRequestPromoReply = 10026,
    WCP_WKT_MsgGetPlayereDraws = 10027,
    WCP_WKT_MsgGetPlayereDrawsReply = 10028,

    // TITO
    WCP_TITO_MsgIsValidTicket = 20000,
    /// <summary>
    /// The TITO group returns to even requests: WCP_TITO_MsgIsValidTicket 20000 pairs with this
    /// reply 20001, up to 20009.
    /// </summary>
    WCP_TITO_MsgIsValidTicketReply = 20001,
    WCP_TITO_MsgCancelTicket = 20002,
    WCP_TITO_MsgCancelTicketReply = 20003,
    WCP_TITO_MsgCreateTicket = 20004,
    WCP_TITO_MsgCreateTicketReply = 20005,
    WCP_TITO_MsgEgmParameters = 20006,
    WCP_TITO_MsgEgmParametersReply = 20007,
    WCP_TITO_MsgValidationNumber = 20008,
    WCP_TITO_MsgValidationNumberReply = 20009,


    //SELLEVAN
    WCP_SELLEVAN_MsgGetParameters = 21001,
    /// <summary>
    /// The SELLEVAN group starts at 21001, so requests are odd and replies even again.
    /// </summary>
    WCP_SELLEVAN_MsgGetParametersReply = 21002,
    WCP_SELLEVAN_MsgGetPromoBalance = 21003,
    WCP_SELLEVAN_MsgGetPromoBalanceReply = 21004,

    //Generic request
    WCP_MsgGenericRequest = 21005,
    /// <summary>
    /// The generic request pair, 21005 and 21006, directly follows the SELLEVAN group.
    /// </summary>
    WCP_MsgGenericRequestReply = 21006,

    //SUBS
    WCP_MsgSubsMachinePartialCredit = 22000,
    /// <summary>
    /// From 22000 requests are even again, so this reply is 22001.
    /// </summary>
    WCP_MsgSubsMachinePartialCreditReply = 22001,

    //Obtain all credit into gaming machine
    WCP_MsgGameGatewayGetCredit = 22002,
    /// <summary>
    /// The next pair, 22002 and 22003, continues the even request pattern.
    /// </summary>
    WCP_MsgGameGatewayGetCreditReply = 22003,

    //LCDNC
    WCP_MsgGameGatewayProcessMsg = 22004,
    /// <summary>
    /// The pair 22004 and 22005 closes the run that began at 22000.
    /// </summary>
    WCP_MsgGameGatewayProcessMsgReply = 22005,

    //EGM meters history
    WCP_MsgEgmMeters = 22100,
    /// <summary>
    /// EGM meters history jumps to 22100, leaving 22006 to 22099 unused; this reply is 22101.
    /// </summary>
    WCP_MsgEgmMetersReply = 22101,
  }
}

namespace WELVOLIA.Common
{
  // Operation Mode
  public enum ENUM_OPERATION_MODE_PROMOTIONS_NONREDEM
  {
    CREATE_TICKET = 0,
    ONLY_ASSIGN_PROMOTION = 1
  }

  //////////////////////////////////
  //
  // SAS ENCAPSULATION FUNCTIONS VALUES (IsValidTicket)
  //
  //  VALID CODES (0 - 127)
  public enum ENUM_TITO_IS_VALID_TICKET_MSG
  {
    /// <summary>
    /// Codes 0 to 127 mean the ticket is valid; callers can test validity by checking the value is
    /// below 128.
    /// </summary>
    VALID_CASHABLE = 0,              // 0x00
    VALID_RESTRICTED_PROMOTIONAL_TICKET = 1,              // 0x01
    VALID_NONRESTRICTED_PROMOTIONAL_TICKET = 2,              // 0x02
    VALID_HANDPAY = 3,              // 0x03
    VALID_JACKPOT = 4,              // 0x04

    //  INVALID CODES (128 - 255)
    UNABLE_TO_VALIDATE = 128,               // 0x80
    NOT_A_VALID_VALIDATION_NUMBER = 129,               // 0x81
    VALIDATION_NUMBER_NOT_IN_SYSTEM = 130,               // 0x82
    TICKET_MARKED_PENDING_IN_SYSTEM = 131,               // 0x83
    TICKET_ALREADY_REDEEMED = 132,               // 0x84
    TICKET_EXPIRED = 133,               // 0x85
    VALIDATION_INFO_NOT_AVAILABLE = 134,               // 0x86
    TICKET_AMOUNT_DOES_NOT_MATCH_SYSTEM_AMOUNT = 135,               // 0x87
    TICKET_AMOUNT_EXCEEDS_AUTO_REDEMPTION_LIMIT = 136,               // 0x88
    TERMINAL_DOES_NOT_ALLOW_REDEMPTION = 137,               // 0x89
    /// <summary>
    /// The value jumps from 137 to 144, so codes in between are not defined here.
    /// </summary>
    TICKET_OFFLINE = 144,               // 0x90
    /// <summary>
    /// 255 asks for the current ticket status rather than reporting a result.
    /// </summary>
    REQUEST_FOR_CURRENT_TICKET_STATUS = 255               // 0xFF
  }

  //////////////////////////////////
  //
  // SAS ENCAPSULATION FUNCTIONS VALUES (RedeemTicket)
  //
  public enum ENUM_TITO_REDEEM_TICKET_TRANS_STATUS
  {

    /// <summary>
    /// Codes below 128 are successful or in-progress states; codes from 128 upward are rejections.
    /// </summary>
    SAS_REDEEM_TICKET_TRANS_STATUS_CASHABLE_REDEEMED = 0,               // 0x00 This status depends on the value returned by the SAS host via the Validation Info message.
    SAS_REDEEM_TICKET_TRANS_STATUS_RESTRICTED_PROMOTIONAL_REDEEMED = 1,               // 0x01 "
    SAS_REDEEM_TICKET_TRANS_STATUS_NONRESTRICTED_PROMOTIONAL_REDEEMED = 2,               // 0x02 "
    /// <summary>
    /// Waiting and pending are not final; the request must be repeated until a final status
    /// arrives.
    /// </summary>
    SAS_REDEEM_TICKET_TRANS_STATUS_WAITING_POOL = 32,               // ? "
    SAS_REDEEM_TICKET_TRANS_STATUS_PENDING = 64,               // ? The validation operation is still in progress, so you must send a subsequent REDEEM TICKET request with the same details until a REMDEEM STATUS is returned.
    //
    SAS_REDEEM_TICKET_TRANS_STATUS_REJECTED_BY_HOST = 128,              // 0x80
    SAS_REDEEM_TICKET_TRANS_STATUS_VALIDATION_NUMBER_NOT_MATCH = 129,              // 0x81 The information the EGM sent with the REDEEM TICKET message does not match the information the host has.
    SAS_REDEEM_TICKET_TRANS_STATUS_NOT_VALID_TRANSFER_FUNCTION = 130,              // 0x82 
    SAS_REDEEM_TICKET_TRANS_STATUS_NOT_VALID_TRANSFER_AMOUNT = 131,              // 0x83
    SAS_REDEEM_TICKET_TRANS_STATUS_AMOUNT_EXCEEDED_EGM_LIMIT = 132,              // 0x84
    SAS_REDEEM_TICKET_TRANS_STATUS_AMOUNT_NOT_MULTIPLE_DENOM = 133,              // 0x85
    SAS_REDEEM_TICKET_TRANS_STATUS_AMOUNT_NOT_MATCH_TICKET_AMOUNT = 134,              // 0x86
    SAS_REDEEM_TICKET_TRANS_STATUS_MACHINE_UNABLE_TO_ACCEPT_THIS_TRANSFER = 135,              // 0x87
    SAS_REDEEM_TICKET_TRANS_STATUS_REJECTED_DUE_TIMEOUT = 136,              // 0x88
    SAS_REDEEM_TICKET_TRANS_STATUS_REJECTED_DUE_COMM_LINK_DOWN = 137,              // 0x89
    SAS_REDEEM_TICKET_TRANS_STATUS_REDEMPTION_DISABLED = 138,              // 0x8A
    SAS_REDEEM_TICKET_TRANS_STATUS_REJECTED_DUE_VALIDATOR_FAILURE = 139,              // 0x8B
    //
    SAS_REDEEM_TICKET_TRANS_STATUS_NOT_COMPATIBLE_WITH_CURRENT_REDEMPTION_CYCLE = 192,              // 0xC0
    SAS_REDEEM_TICKET_TRANS_STATUS_NO_VALIDATION_INFO_AVAILABLE = 255               // 0xFF
  }
}

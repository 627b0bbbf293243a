/*
 * Plain data holder for a voucher validation number, carrying its formatted text, amount,
 * validation and ticket types, and the creating terminal, session, account, ticket and sequence
 * ids.
 */
using System;

namespace WELVOLIA.Common
{
  public class VoucherValidationNumber
  {
    #region Public Properties

    public Int64 ValidationNumber;
    public String ValidationNumberFormatted;
    public Currency Amount;
    public TITO_VALIDATION_TYPE ValidationType;
    public TITO_TICKET_TYPE TicketType;
    public String CreatedTerminalName;
    public Int64 CreatedPlaySessionId;
    public Int64 CreatedAccountId;
    public Int64 TicketId;
    public Int32 CreatedTerminalType;
    public Int64 SequenceId;
    public VoucherValidationNumber()
    {

    }
    #endregion

  }
}

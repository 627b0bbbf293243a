using System;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

// Cashier, part: the TITO ticket a cashier operation prints (a gift's promotional ticket), built from the
// operation's ticket params and inserted in the caller's transaction; its movements are the caller's.
namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public static Boolean Common_CreateTicket(ParamsTicketOperation Params, Boolean TicketMustBePrinted, out WELVOLIA.CommonA.Ticket Ticket, SqlTransaction Trx)
    {
      WELVOLIA.CommonA.Ticket _ticket;

      Ticket = null;

      try
      {
        _ticket = new WELVOLIA.CommonA.Ticket();
        _ticket.TicketType = Params.ticket_type;
        _ticket.Amount = Params.out_cash_amount;
        _ticket.Amt_0 = Params.in_cash_amt_0;
        _ticket.Cur_0 = Params.in_cash_cur_0;
        _ticket.PromotionID = Params.out_promotion_id;
        _ticket.AccountPromoId = Params.out_account_promo_id;
        _ticket.CreatedAccountID = (Params.in_account == null) ? 0 : Params.in_account.AccountId;
        _ticket.CreatedTerminalId = (Int32)Params.terminal_id;
        _ticket.CreatedTerminalType = (Int32)TITO_TERMINAL_TYPE.CASHIER;
        _ticket.TransactionId = Params.out_operation_id;
        _ticket.Status = TITO_TICKET_STATUS.VALID;
        _ticket.CreatedDateTime = WGDB.Now;
        _ticket.ExpirationDateTime = _ticket.CreatedDateTime.AddDays(WELVOLIA.CommonA.TITO.Utils.DefaultTicketExpiration(Params.ticket_type));

        if (!_ticket.DB_InsertTicket(_ticket, TicketMustBePrinted, Trx))
        {
          Log.Error(String.Format("Common_CreateTicket: ticket not created. Type: {0}, Amount: {1}, OperationId: {2}", Params.ticket_type, (Decimal)Params.out_cash_amount, Params.out_operation_id));

          return false;
        }

        Ticket = _ticket;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Common_CreateTicket
  } // Cashier
}

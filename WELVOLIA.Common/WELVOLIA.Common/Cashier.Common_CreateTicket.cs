using System;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

// Cashier, part: the TITO ticket a cashier or kiosk operation issues (a gift's promotional ticket, a CountR
// kiosk's ticket), built from the operation's ticket params in the caller's transaction; its movements are the caller's.
namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public static Boolean Common_CreateTicket(ParamsTicketOperation Params, Boolean TicketMustBePrinted, out WELVOLIA.CommonA.Ticket Ticket, SqlTransaction Trx)
    {
      return Common_CreateTicket(Params, TicketMustBePrinted, (Decimal)Params.out_cash_amount, out Ticket, Trx);
    } // Common_CreateTicket

    //------------------------------------------------------------------------------
    // PURPOSE: Inserts the ticket of Amount: its type, currency, promotion and account from Params, created by
    //          the operation's terminal (Params.tito_terminal_types: the cashier unless a kiosk says so), with the
    //          validation number Params brings (a kiosk's ticket) or the one TITO_CreateTicket gives.
    //          A ticket the local payment system already made (TicketGeneratedOnLPS) is not inserted again:
    //          it is stored as taken under this operation.
    //
    public static Boolean Common_CreateTicket(ParamsTicketOperation Params, Boolean TicketMustBePrinted, Decimal Amount, out WELVOLIA.CommonA.Ticket Ticket,
                                              SqlTransaction Trx, WELVOLIA.CommonA.Ticket TicketGeneratedOnLPS = null)
    {
      WELVOLIA.CommonA.Ticket _ticket;

      Ticket = null;

      try
      {
        if (TicketGeneratedOnLPS != null)
        {
          TicketGeneratedOnLPS.TransactionId = Params.out_operation_id;
          TicketGeneratedOnLPS.Status = TITO_TICKET_STATUS.VALID;

          if (!WELVOLIA.CommonA.Ticket.DB_UpdateTicket(TicketGeneratedOnLPS, Trx))
          {
            Log.Error(String.Format("Common_CreateTicket: ticket of the LPS not updated. ValidationNumber: {0}, OperationId: {1}", TicketGeneratedOnLPS.ValidationNumber, Params.out_operation_id));

            return false;
          }

          Ticket = TicketGeneratedOnLPS;

          return true;
        }

        _ticket = new WELVOLIA.CommonA.Ticket();
        _ticket.TicketType = Params.ticket_type;
        _ticket.Amount = Amount;
        _ticket.Amt_0 = Params.in_cash_amt_0;
        _ticket.Cur_0 = Params.in_cash_cur_0;
        _ticket.PromotionID = Params.out_promotion_id;
        _ticket.AccountPromoId = Params.out_account_promo_id;
        _ticket.CreatedAccountID = (Params.in_account == null) ? 0 : Params.in_account.AccountId;
        _ticket.CreatedTerminalId = (Int32)Params.terminal_id;
        _ticket.CreatedTerminalType = (Int32)Params.tito_terminal_types;
        _ticket.TransactionId = Params.out_operation_id;
        _ticket.Status = TITO_TICKET_STATUS.VALID;
        _ticket.CreatedDateTime = WGDB.Now;
        _ticket.ExpirationDateTime = _ticket.CreatedDateTime.AddDays(WELVOLIA.CommonA.TITO.Utils.DefaultTicketExpiration(Params.ticket_type));

        if (Params.validation_numbers != null && Params.validation_numbers.Count > 0)
        {
          _ticket.ValidationNumber = Params.validation_numbers[0].ValidationNumber;
        }

        if (!_ticket.DB_InsertTicket(_ticket, TicketMustBePrinted, Trx))
        {
          Log.Error(String.Format("Common_CreateTicket: ticket not created. Type: {0}, Amount: {1}, OperationId: {2}", Params.ticket_type, Amount, Params.out_operation_id));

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

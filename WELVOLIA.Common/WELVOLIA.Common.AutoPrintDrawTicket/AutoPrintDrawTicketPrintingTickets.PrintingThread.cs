using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using Bralavia.Database;
using Bralavia.Logger;
using AutoPrintDrawTicketStatus = Bralavia.Constants.Legacy.AutoPrintDrawTickets.AutoPrintDrawTicketStatus;

namespace WELVOLIA.Common.AutoPrintDrawTicket
{
  // Printer thread of the draw ticket auto print: takes the queued tickets, prints each ticket's voucher
  // HTML on its printer and marks the ticket printed.
  public partial class AutoPrintDrawTicketPrintingTickets
  {
    // Starts the thread of one printer; it ends when the printer is no longer enabled and installed,
    // and AutoPrintDrawTickets then drops it from its running printers.
    public static Thread StartPrintingThread(String PrinterName)
    {
      Thread _thread;

      _thread = new Thread(() => PrintingThread(PrinterName));
      _thread.SetApartmentState(ApartmentState.STA);
      _thread.IsBackground = true;
      _thread.Name = String.Format("AutoPrintDrawPrinter {0}", PrinterName);
      _thread.Start();

      return _thread;
    } // StartPrintingThread

    private static void PrintingThread(String PrinterName)
    {
      Object _item;
      AutoPrintDrawVoucherTickets _ticket;
      String _html;

      while (AutoPrintDrawTickets.IsPrinterEnabledAndInstalled(PrinterName))
      {
        try
        {
          if (!AutoPrintDrawTickets.m_queue_draw_tickets.Dequeue(out _item, 1000 * AutoPrintDrawTickets.GetSleepTime()))
          {
            continue;
          }

          _ticket = _item as AutoPrintDrawVoucherTickets;
          if (_ticket == null)
          {
            continue;
          }

          using (DB_TRX _db_trx = new DB_TRX())
          {
            if (!GetTicketHtml(_ticket.DrawTicketId, _db_trx.SqlTransaction, out _html))
            {
              continue;
            }

            AutoPrint.AutoPrintPrintingVouchers.PrintHtml(Thread.CurrentThread, PrinterName, _html);

            if (SetTicketPrinted(_ticket.DrawTicketId, _db_trx.SqlTransaction))
            {
              _db_trx.Commit();
            }
          }

          Thread.Sleep(1000 * AutoPrintDrawTickets.GetSleepTime());
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }
    } // PrintingThread

    // Voucher HTML of a draw ticket, from the cashier voucher it was saved with.
    private static Boolean GetTicketHtml(Int64 DrawTicketId, SqlTransaction SqlTrx, out String Html)
    {
      StringBuilder _sb;
      Object _value;

      Html = String.Empty;

      _sb = new StringBuilder();
      _sb.AppendLine("    SELECT   CV_HTML                                  ");
      _sb.AppendLine("      FROM   DRAW_TICKETS                             ");
      _sb.AppendLine("INNER JOIN   CASHIER_VOUCHERS                         ");
      _sb.AppendLine("        ON   DT_VOUCHER_ID        = CV_VOUCHER_ID     ");
      _sb.AppendLine("     WHERE   DT_ID                = @pDrawTicketId    ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pDrawTicketId", SqlDbType.BigInt).Value = DrawTicketId;
        _value = _cmd.ExecuteScalar();
      }

      if (_value == null || _value == DBNull.Value)
      {
        return false;
      }
      Html = (String)_value;

      return Html.Length > 0;
    } // GetTicketHtml

    // Only a ticket still pending print is marked, so a ticket printed by another printer thread is left as it is.
    private static Boolean SetTicketPrinted(Int64 DrawTicketId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE   DRAW_TICKETS                              ");
      _sb.AppendLine("   SET   DT_AUTO_PRINT_STATUS = @pPrinted          ");
      _sb.AppendLine(" WHERE   DT_ID                = @pDrawTicketId     ");
      _sb.AppendLine("   AND   DT_AUTO_PRINT_STATUS = @pPending          ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pPrinted", SqlDbType.TinyInt).Value = (Byte)AutoPrintDrawTicketStatus.Printed;
        _cmd.Parameters.Add("@pDrawTicketId", SqlDbType.BigInt).Value = DrawTicketId;
        _cmd.Parameters.Add("@pPending", SqlDbType.TinyInt).Value = (Byte)AutoPrintDrawTicketStatus.Pending;

        return _cmd.ExecuteNonQuery() == 1;
      }
    } // SetTicketPrinted
  } // AutoPrintDrawTicketPrintingTickets
}

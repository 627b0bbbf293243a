using System;
using WELVOLIA.Common;
using static WELVOLIA.Common.Terminal;
using WELVOLIA.CommonA.TITO;

namespace WELVOLIA.CommonA
{
  /// <summary>
  /// Cashier-side entry points for printing TITO tickets; every overload resolves the terminal
  /// header and footer from the cashier session and the current cage currency, then calls
  /// WELVOLIA.Common.TitoPrinter.PrintTicket.
  /// </summary>
  public static class TitoPrinter
  {

    /// <summary>
    /// Wrapper to call PrintTicket method to print TITO Ticket from Cashier
    /// </summary>
    /// <param name="BarCode"></param>
    /// <param name="Sequence"></param>
    /// <param name="Type"></param>
    /// <param name="Amount"></param>
    /// <param name="PrintDate"></param>
    /// <param name="Expiration"></param>
    /// <returns></returns>
    public static Boolean PrintTicket(Int64 BarCode, Int32 Sequence, TITO_TICKET_TYPE Type, Decimal Amount, DateTime PrintDate,
                                     DateTime Expiration, CashierSessionInfo CashierSessionInfo)
    {
      // Uses ThreadAndWaitResult mode and no print delay, since this overload passes no delay
      // through.
      return TitoPrinter.PrintTicket(BarCode, Sequence, Type, Amount, PrintDate, Expiration, WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE.ThreadAndWaitResult, CashierSessionInfo);
    }

    /// <summary>
    /// Wrapper to call PrintTicket method to print TITO Ticket from Cashier
    /// </summary>
    /// <param name="Ticket"></param>
    /// <param name="CashierSessionInfo"></param>
    /// <returns></returns>
    public static Boolean PrintTicket(Ticket Ticket, CashierSessionInfo CashierSessionInfo)
    {
      // The ticket's validation number is printed as the bar code and its machine ticket number as
      // the sequence.
      return TitoPrinter.PrintTicket(Ticket.ValidationNumber, Ticket.MachineTicketNumber, Ticket.TicketType, Ticket.Amount, Ticket.CreatedDateTime,
                                     Ticket.ExpirationDateTime, WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE.ThreadAndWaitResult, CashierSessionInfo);
    }

    /// <summary>
    /// A non-empty OutTaxToApply replaces the footer read from the terminal; null or empty keeps
    /// the terminal footer.
    /// </summary>
    public static Boolean PrintTicket(Int64 BarCode, Int32 Sequence, TITO_TICKET_TYPE Type, Decimal Amount, DateTime PrintDate,
                                      DateTime Expiration, CashierSessionInfo CashierSessionInfo,
                                      String OutTaxToApply, Int32 PrintTicketDelay)
    {
      // Unlike the other wrappers, this one forwards the caller's PrintTicketDelay instead of 0.
      return TitoPrinter.PrintTicket(BarCode, Sequence, Type, Amount, PrintDate, Expiration, WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE.ThreadAndWaitResult,
                                     CashierSessionInfo, OutTaxToApply, PrintTicketDelay);
    }

    /// <summary>
    /// Wrapper to call PrintTicket method to print TITO Ticket from Cashier
    /// </summary>
    /// <param name="Ticket"></param>
    /// <param name="CashierSessionInfo"></param>
    /// <param name="OutTaxToApply"></param>
    /// <returns></returns>
    public static Boolean PrintTicket(Ticket Ticket, WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE Mode, CashierSessionInfo CashierSessionInfo, String OutTaxToApply)
    {
      // The caller picks the print mode; the delay is always 0.
      return TitoPrinter.PrintTicket(Ticket.ValidationNumber, Ticket.MachineTicketNumber, Ticket.TicketType, Ticket.Amount, Ticket.CreatedDateTime,
                                    Ticket.ExpirationDateTime, Mode, CashierSessionInfo, OutTaxToApply, 0);
    }

    /// <summary>
    /// Wrapper to call PrintTicket method to print TITO Ticket from Cashier
    /// </summary>
    /// <param name="Ticket"></param>
    /// <param name="CashierSessionInfo"></param>
    /// <param name="OutTaxToApply"></param>
    /// <returns></returns>
    public static Boolean PrintTicket(Ticket Ticket, CashierSessionInfo CashierSessionInfo, String OutTaxToApply)
    {
      return TitoPrinter.PrintTicket(Ticket.ValidationNumber, Ticket.MachineTicketNumber, Ticket.TicketType, Ticket.Amount, Ticket.CreatedDateTime,
                                    Ticket.ExpirationDateTime, WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE.ThreadAndWaitResult, CashierSessionInfo, OutTaxToApply, 0);
    }

    /// <summary>
    /// Wrapper to call PrintTicket method to print TITO Ticket from Cashier
    /// </summary>
    /// <param name="Ticket"></param>
    /// <param name="CashierSessionInfo"></param>
    /// <param name="OutTaxToApply"></param>
    /// <returns></returns>
    public static Boolean PrintTicket(WELVOLIA.Common.Ticket Ticket, CashierSessionInfo CashierSessionInfo, String OutTaxToApply)
    {
      // This overload takes WELVOLIA.Common.Ticket rather than the TITO Ticket type but maps the
      // same fields.
      return TitoPrinter.PrintTicket(Ticket.ValidationNumber, Ticket.MachineTicketNumber, Ticket.TicketType, Ticket.Amount, Ticket.CreatedDateTime,
                                      Ticket.ExpirationDateTime, WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE.ThreadAndWaitResult, CashierSessionInfo, OutTaxToApply, 0);
    }

    /// <summary>
    /// Address index 1 gives the header and 2 the footer; the delay passed down is always 0.
    /// </summary>
    public static Boolean PrintTicket(Int64 BarCode, Int32 Sequence, TITO_TICKET_TYPE Type, Decimal Amount, DateTime PrintDate,
                                      DateTime Expiration, WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE PrintMode, CashierSessionInfo CashierSessionInfo)
    {
      // Only the id and name are set, since these are the only terminal fields taken from the
      // session.
      TerminalInfo _terminal = new TerminalInfo { TerminalId = CashierSessionInfo.TerminalId, Name = CashierSessionInfo.TerminalName };
      String _header_1 = Utils.GetValueAddres(_terminal, CashierSessionInfo.CashierSessionId, 1);
      String _footer = Utils.GetValueAddres(_terminal, CashierSessionInfo.CashierSessionId, 2);

      // The cage currency is read on every print, so a currency change is picked up by the next
      // ticket.
      Bralavia.CommonExtended.CurrencyExchange _cage_currency = CurrencyExchange.GetCurrentCageCurrency();

      return WELVOLIA.Common.TitoPrinter.PrintTicket(BarCode, Sequence, Type, Amount, PrintDate, Expiration, PrintMode, _header_1, _footer, 0, (WELVOLIA.Common.CurrencyExchange)_cage_currency);
    }

    public static Boolean PrintTicket(Int64 BarCode, Int32 Sequence, TITO_TICKET_TYPE Type, Decimal Amount, DateTime PrintDate,
                                     DateTime Expiration, WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE PrintMode, CashierSessionInfo CashierSessionInfo,
                                     String OutTaxToApply, Int32 PrintTicketDelay)
    {
      String _header_1;
      String _footer;

      TerminalInfo _terminal = new TerminalInfo();
      _terminal.TerminalId = CashierSessionInfo.TerminalId;
      _terminal.Name = CashierSessionInfo.TerminalName;

      _header_1 = Utils.GetValueAddres(_terminal, CashierSessionInfo.CashierSessionId, 1);

      // Either null or empty counts as "no tax text", so the terminal footer is printed instead.
      if (OutTaxToApply == null || OutTaxToApply == string.Empty)
      {
        _footer = Utils.GetValueAddres(_terminal, CashierSessionInfo.CashierSessionId, 2);
      }
      else
      {
        _footer = OutTaxToApply;
      }

      Bralavia.CommonExtended.CurrencyExchange _cage_currency = CurrencyExchange.GetCurrentCageCurrency();

      return WELVOLIA.Common.TitoPrinter.PrintTicket(BarCode, Sequence, Type, Amount, PrintDate, Expiration, PrintMode, _header_1, _footer, PrintTicketDelay, (WELVOLIA.Common.CurrencyExchange)_cage_currency);
    }

    /// <summary>
    /// Same as the header and footer overload, plus an explicit delay forwarded to the printer
    /// call.
    /// </summary>
    public static Boolean PrintTicket(Int64 BarCode, Int32 Sequence, TITO_TICKET_TYPE Type, Decimal Amount, DateTime PrintDate,
                                     DateTime Expiration, WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE PrintMode, CashierSessionInfo CashierSessionInfo, Int32 PrintTicketDelay)
    {
      TerminalInfo _terminal = new TerminalInfo { TerminalId = CashierSessionInfo.TerminalId, Name = CashierSessionInfo.TerminalName };
      String _header_1 = Utils.GetValueAddres(_terminal, CashierSessionInfo.CashierSessionId, 1);
      String _footer = Utils.GetValueAddres(_terminal, CashierSessionInfo.CashierSessionId, 2);

      Bralavia.CommonExtended.CurrencyExchange _cage_currency = CurrencyExchange.GetCurrentCageCurrency();

      return WELVOLIA.Common.TitoPrinter.PrintTicket(BarCode, Sequence, Type, Amount, PrintDate, Expiration, PrintMode, _header_1, _footer, PrintTicketDelay, (WELVOLIA.Common.CurrencyExchange)_cage_currency);
    }

    /// <summary>
    /// Get message for the printer error.
    /// </summary>
    /// <param name="Status"></param>
    /// <returns></returns>
    public static String GetMsgError(WELVOLIA.Common.PrinterStatus Status)
    {
      // Only offline and lost connection get their own messages; every other status shares the
      // generic printer error text.
      switch (Status)
      {
        case WELVOLIA.Common.PrinterStatus.PrinterOffline:
          // The offline status maps to the no-paper message text.
          return Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_PRINTER_NO_PAPER");
        case WELVOLIA.Common.PrinterStatus.LostConnection:
          return Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_PRINTER_LOST_CONNECTION");
        default:
          return Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_PRINTER_ERROR");
      }
    }

  }
}

/*
 * An ITitoPrinter that touches no device: Init and PrintTicket report success, and GetStatus
 * reports ready and Ok.
 */
using System;

namespace WELVOLIA.Common
{
  public class TitoPrinter_Null : ITitoPrinter
  {
    private int m_print_time;

    /// <summary>
    /// PrintTime is only stored and returned; nothing else here reads it.
    /// </summary>
    public int PrintTime
    {
      get { return m_print_time; }
      set { m_print_time = value; }
    }


    public Boolean Init()
    {
      return true;
    }

    public Boolean PrintTicket(TicketInfo Ticket)
    {
      return true;
    }

    public void GetStatus(out Boolean IsReady, out PrinterStatus Status, out String PrinterErrorText)
    {
      PrinterErrorText = "";
      IsReady = true;
      Status = PrinterStatus.Ok;
    }

  }
}

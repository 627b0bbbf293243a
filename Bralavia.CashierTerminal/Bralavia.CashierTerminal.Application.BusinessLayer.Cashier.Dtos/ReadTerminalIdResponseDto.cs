using System;

namespace Bralavia.CashierTerminal.Application.BusinessLayer.Cashier.Dtos
{
  // The cashier terminal of a name (CT_CASHIER_ID, 0 when none) and the terminal it stands for (CT_TERMINAL_ID).
  public class ReadTerminalIdResponseDto
  {
    public Int32 TerminalIdResponse { get; set; }
    public Int32 TerminalIdOut { get; set; }
  } // ReadTerminalIdResponseDto
}

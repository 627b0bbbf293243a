using System;
using System.Data.SqlClient;
using Bralavia.CashierTerminal.Application.Controllers;
using Bralavia.CashierTerminal.Application.Controllers.Interfaces;
using Bralavia.Enums;
using Bralavia.Logger;

// Cashier, part: the id of the cashier terminal of a name (added when not yet known), as the soft count import
// asks it for the machine it runs on; hands on to the cashier terminal business logic. 0 when it can't be read.
namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public static Int32 ReadTerminalId(SqlTransaction Trx, String TerminalName, GU_USER_TYPE UserType)
    {
      ICashierController _cashier_controller;

      _cashier_controller = new CashierController(Log.GetLogger());

      return _cashier_controller.CashierBusinessLogic.ReadTerminalId(TerminalName, UserType, null, Trx).TerminalIdResponse;
    } // ReadTerminalId
  } // Cashier
}

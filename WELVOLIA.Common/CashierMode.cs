/*
 * Turns the Cashier CashierMode setting into a BankMode. The exact text 'PerUser' gives PerUser
 * and 'PerTerminal' gives PerTable; any other value, including a different letter case, is logged
 * and gives NONE.
 */
using System;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class CashierMode
  {
    public static BankMode ReadBankMode()
    {
      BankMode _bank_mode;
      String _str_bank_mode;

      _str_bank_mode = GeneralParam.GetString("Cashier", "CashierMode");
      switch (_str_bank_mode)
      {
        case "PerUser":
          _bank_mode = BankMode.PerUser;
          break;

        case "PerTerminal":
          _bank_mode = BankMode.PerTable;
          break;

        default:
          Log.Message("Error reading DATABASE or wrong value in GP 'Cashier - CashierMode'. ");

          _bank_mode = BankMode.NONE;
          break;
      }

      return _bank_mode;
    }
  }
}

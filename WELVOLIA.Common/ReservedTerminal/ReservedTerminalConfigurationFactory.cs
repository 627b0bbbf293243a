/*
 * Builds a ReservedTerminalConfiguration from RESERVED_TERMINAL_CONFIGURATION rows, turning each
 * row into an AccountTimeLevel in table order.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  using System.Collections.Generic;
  using System.Data;
  
  public class ReservedTerminalConfigurationFactory
  {
    internal static ReservedTerminalConfiguration Create(DataTable table)
    {
      ReservedTerminalConfiguration _result;
      AccountTimeLevel _accountTimeLevel;

      _result = new ReservedTerminalConfiguration();
      _result.TimeLevels = new List<AccountTimeLevel>();
      _result.TerminalList = string.Empty;

      foreach (DataRow _row in table.Rows)
      {
        _accountTimeLevel = new AccountTimeLevel();
        _accountTimeLevel.LevelId = (int)_row["RTC_HOLDER_LEVEL"];
        _accountTimeLevel.Minutes = (int)_row["RTC_MINUTES"];

        // A null RTC_ENABLED reads as disabled and a null RTC_COIN_IN as 0, so a partly filled row
        // still loads.
        if (_row["RTC_ENABLED"] is System.DBNull)
        {
          _accountTimeLevel.Enabled = false;
        }
        else
        {
          _accountTimeLevel.Enabled = (bool)_row["RTC_ENABLED"];
        }

        if (_row["RTC_COIN_IN"] is System.DBNull)
        {
          _accountTimeLevel.CoinIn = 0;
        }
        else
        {
          _accountTimeLevel.CoinIn =(decimal)_row["RTC_COIN_IN"];
        }

        // A null RTC_TERMINAL_LIST leaves this level's TerminalList null rather than empty.
        if (_row["RTC_TERMINAL_LIST"] != System.DBNull.Value)
        {
          _accountTimeLevel.TerminalList = (string)_row["RTC_TERMINAL_LIST"];
        }

        _result.TimeLevels.Add(_accountTimeLevel);
      }

      // The top-level TerminalList copies only the first row's value; with no rows it stays empty,
      // and a null value becomes an empty string through DBNull.ToString().
      if (table.Rows.Count > 0)
      {
        _result.TerminalList = table.Rows[0]["RTC_TERMINAL_LIST"].ToString();
      }

      return _result;
    }
  }
}

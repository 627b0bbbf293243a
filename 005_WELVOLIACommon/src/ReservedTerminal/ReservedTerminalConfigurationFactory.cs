/*
 * Maps the rows of a configuration table into one ReservedTerminalConfiguration, with one
 * AccountTimeLevel per row in row order.
 */
using System;
using System.Collections.Generic;
using System.Data;

using WELVOLIA.Common.ReservedTerminal.Model;
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalConfigurationFactory : object
  {
    internal static ReservedTerminalConfiguration Create(DataTable table)
    {
      ReservedTerminalConfiguration result = new ReservedTerminalConfiguration();

      result.TimeLevels = new List<AccountTimeLevel>();
      result.TerminalList = string.Empty;

      AccountTimeLevel levelSettings;

      foreach (DataRow row in table.Rows)
      {
        levelSettings = new AccountTimeLevel();
        // The level and minutes columns are cast directly, so a DBNull in either throws to the
        // caller. The enabled and coin-in columns fall back to false and 0 instead.
        levelSettings.LevelType = (HolderLevelType)row["RTC_HOLDER_LEVEL"];
        levelSettings.Minutes = (int)row["RTC_MINUTES"];

        if (row["RTC_ENABLED"] is DBNull)
        {
          levelSettings.Enabled = false;
        }
        else
        {
          levelSettings.Enabled = (bool)row["RTC_ENABLED"];
        }

        if (row["RTC_COIN_IN"] is DBNull)
        {
          levelSettings.CoinIn = 0;
        }
        else
        {
          levelSettings.CoinIn = (decimal)row["RTC_COIN_IN"];
        }

        // On NULL the level keeps a null TerminalList. Terminals is never filled here.
        if (row["RTC_TERMINAL_LIST"] != DBNull.Value)
        {
          levelSettings.TerminalList = (string)row["RTC_TERMINAL_LIST"];
        }

        result.TimeLevels.Add(levelSettings);
      }

      // The shared list comes from the first row only; DBNull there becomes an empty string.
      if (table.Rows.Count > 0)
      {
        result.TerminalList = table.Rows[0]["RTC_TERMINAL_LIST"].ToString();
      }

      return result;
    }
  }
}

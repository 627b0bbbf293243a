/*
 * Maps rows into internal Winner records, one per row.
 */
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common.ElectronicDrawing.Factories
{
  using Models;

  public class WinnerFactory
  {
    internal static IList<Winner> Create(DataTable dt)
    {
      var winners = new List<Winner>();

      foreach (DataRow row in dt.Rows)
      {
        winners.Add(Create(row));
      }

      return winners;
    }

    private static Winner Create(DataRow row)
    {
      var winner = new Winner();
      winner.EntryID = (long)row["EntryID"];
      winner.AccountID = (long)row["AccountID"];

      // PlaySessionID and ac_Source may be DBNull, and those fields then stay null. EntryID,
      // AccountID and the two flags must always be present.
      if (row["PlaySessionID"] != System.DBNull.Value)
      {
        winner.PlaySessionID = (long)row["PlaySessionID"];
      }

      if (row["ac_Source"] != System.DBNull.Value)
      {
        // ac_Source is read as a long, unlike PlaySession.Source, which is an int.
        winner.Source = (long)row["ac_Source"];
      }

      winner.IsBeforeSave = (bool)row["IsBeforeSave"];
      winner.IsToDelete = (bool)row["IsToDelete"];

      return winner;
    }
  }
}

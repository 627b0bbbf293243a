/*
 * Turns query rows into DrawExecutionEntry objects, one per row. Each row must also carry the
 * patron, entry and play-session columns, because the same row is handed to PatronFactory,
 * EntryFactory and PlaySessionFactory.
 */
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common.ElectronicDrawing.Factories
{
  using Models;

  public class DrawExecutionEntryFactory
  {
    internal static IList<DrawExecutionEntry> Create(DataTable dataTable)
    {
      var entries = new List<DrawExecutionEntry>();

      foreach (DataRow row in dataTable.Rows)
      {
        entries.Add(Create(row));
      }

      return entries;
    }

    private static DrawExecutionEntry Create(DataRow row)
    {
      return new DrawExecutionEntry
      {
        ID = (long)row["ExecutionEntryID"],
        DrawExecutionID = (long)row["ExecutionID"],
        IsWinner = (bool)row["IsWinner"],
        DateTime = (System.DateTime)row["ExecutionDateTime"],
        Patron = PatronFactory.Create(row),
        Entry = EntryFactory.Create(row),
        Session = PlaySessionFactory.Create(row)
      };
    }
  }
}

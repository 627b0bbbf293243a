/*
 * Maps rows to Patron objects, either for a whole table or for a single row shared with
 * DrawExecutionEntryFactory. WinnerDate is read from ExecutionDateTime, the same column used for
 * the entry's DateTime.
 */
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common.ElectronicDrawing.Factories
{
  using Models;

  public class PatronFactory
  {
    internal static IList<Patron> Create(DataTable dataTable)
    {
      var patrons = new List<Patron>();

      foreach (DataRow row in dataTable.Rows)
      {
        patrons.Add(Create(row));
      }

      return patrons;
    }

    internal static Patron Create(DataRow row)
    {
      return new Patron
      {
        ID = (long)row["AccountID"],
        FullName = (string)row["FullName"],
        WinnerDate = (System.DateTime)row["ExecutionDateTime"]
      };
    }
  }
}

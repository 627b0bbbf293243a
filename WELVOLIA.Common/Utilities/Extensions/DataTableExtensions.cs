/*
 * Marks DataTable rows as deleted, either the rows matching a Select filter expression or any
 * given sequence of rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class DataTableExtensions
  {
    public static DataTable Delete(this DataTable table, string filter)
    {
      // Select returns a separate array, so deleting rows while looping over it does not disturb
      // the table's own row collection.
      table.Select(filter).Delete();
      return table;
    }

    // PURPOSE: Delete each row
    // 
    //  PARAMS:
    //      - INPUT: DataRow list
    public static void Delete(this IEnumerable<DataRow> rows)
    {
      foreach (var row in rows)
      {
        row.Delete();
      }
    }
  }
}

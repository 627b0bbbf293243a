/*
 * Marks the rows matching a DataTable.Select filter as deleted and returns the same table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class DataTableExtensions
  {
    public static DataTable Delete(this DataTable table, String filter)
    {
      // Select returns a separate array, so deleting its rows does not disturb the loop over them.
      table.Select(filter).Delete();
      return table;
    }

    public static void Delete(this IEnumerable<DataRow> rows)
    {
      foreach (DataRow row in rows)
      {
        row.Delete();
      }
    }
  }
}

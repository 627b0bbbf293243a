// Groups the rows of a DataTable into a new table, as SQL's GROUP BY (SqlStatistics.GroupData):
// the field list names columns and aggregates ("Provider, sum(PlayedAmount) PlayedAmount,
// min(Since) Since"), the rows are those of the row filter, grouped and ordered by the group-by
// columns. Aggregates: sum, min, max, count, first, last; a plain column takes the value of the
// group's last row.
using System;
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common
{
  public class DataSetHelper
  {
    private class FieldInfo
    {
      public String Aggregate;
      public String FieldName;
      public String FieldAlias;
    } // FieldInfo

    /// <summary>
    /// Returns a new table named TableName with one column per field of FieldList and one row per
    /// group of the rows RowFilter selects; an empty selection gives an empty table with its
    /// columns.
    /// </summary>
    public DataTable SelectGroupByInto(String TableName, DataTable SourceTable, String FieldList, String RowFilter, String GroupBy)
    {
      List<FieldInfo> _fields;
      List<String> _group_by;
      DataTable _table;
      DataRow[] _rows;
      DataRow _last_row;
      Object[] _values;
      Int32 _group_count;

      _fields = ParseFieldList(FieldList);
      _group_by = new List<String>();
      // A null GroupBy counts as empty, and blank names are dropped, so "Provider, ,Day" groups by
      // Provider and Day.
      foreach (String _name in (GroupBy ?? String.Empty).Split(','))
      {
        if (_name.Trim().Length > 0)
        {
          _group_by.Add(_name.Trim());
        }
      }

      _table = new DataTable(TableName);
      foreach (FieldInfo _field in _fields)
      {
        // count gives an Int32 column; any other field takes its source column's type, so a sum of
        // a Decimal column stays Decimal.
        Type _type = _field.Aggregate == "count" ? typeof(Int32) : SourceTable.Columns[_field.FieldName].DataType;
        _table.Columns.Add(_field.FieldAlias, _type);
      }

      // Sorting by the group-by columns puts each group's rows next to each other, which SameGroup
      // relies on as it only compares a row with the one before it; with no group-by columns every
      // row falls into one group.
      _rows = SourceTable.Select(RowFilter ?? String.Empty, String.Join(",", _group_by.ToArray()));

      _last_row = null;
      _values = null;
      _group_count = 0;
      foreach (DataRow _row in _rows)
      {
        if (_last_row == null || !SameGroup(_last_row, _row, _group_by))
        {
          if (_values != null)
          {
            _table.Rows.Add(_values);
          }
          _values = new Object[_fields.Count];
          // Resetting the count to zero tells Accumulate that the next row is the first of a new
          // group.
          _group_count = 0;
        }

        for (Int32 _idx = 0; _idx < _fields.Count; _idx++)
        {
          _values[_idx] = Accumulate(_fields[_idx], _values[_idx], _row[_fields[_idx].FieldName], _group_count);
        }
        _group_count++;
        _last_row = _row;
      }
      // The last group is added here, since no change of key follows it.
      if (_values != null)
      {
        _table.Rows.Add(_values);
      }

      return _table;
    } // SelectGroupByInto

    private static Object Accumulate(FieldInfo Field, Object Current, Object Value, Int32 RowsSoFar)
    {
      switch (Field.Aggregate)
      {
        case "count":
          // At a group's first row Current is still null, so 0 is used instead of casting it;
          // DBNull values are not counted, e.g. 5, DBNull, 7 counts 2.
          return (RowsSoFar == 0 ? 0 : (Int32)Current) + (Value is DBNull ? 0 : 1);

        case "first":
          return RowsSoFar == 0 ? Value : Current;

        case "sum":
          // DBNull values are skipped, and a group whose values are all DBNull sums to DBNull.
          if (Value is DBNull)
          {
            return RowsSoFar == 0 ? DBNull.Value : Current;
          }
          if (RowsSoFar == 0 || Current is DBNull)
          {
            return Value;
          }
          return Add(Current, Value);

        case "min":
        case "max":
          if (Value is DBNull)
          {
            return RowsSoFar == 0 ? DBNull.Value : Current;
          }
          if (RowsSoFar == 0 || Current is DBNull)
          {
            return Value;
          }
          // Values are compared through the IComparable of their own type.
          Int32 _cmp = ((IComparable)Value).CompareTo(Current);
          return (Field.Aggregate == "min" ? _cmp < 0 : _cmp > 0) ? Value : Current;

        default:
          // "last" and a plain column: the value of the last row of the group.
          return Value;
      }
    } // Accumulate

    /// <summary>
    /// The result keeps the type of the running total; Int16 is cast back because adding two Int16
    /// values gives an Int32, e.g. Int16 3 + 4 gives Int16 7.
    /// </summary>
    private static Object Add(Object A, Object B)
    {
      if (A is Decimal) return (Decimal)A + Convert.ToDecimal(B);
      if (A is Double) return (Double)A + Convert.ToDouble(B);
      if (A is Single) return (Single)A + Convert.ToSingle(B);
      if (A is Int64) return (Int64)A + Convert.ToInt64(B);
      if (A is Int32) return (Int32)A + Convert.ToInt32(B);
      if (A is Int16) return (Int16)((Int16)A + Convert.ToInt16(B));
      return Convert.ToDecimal(A) + Convert.ToDecimal(B);
    } // Add

    private static Boolean SameGroup(DataRow A, DataRow B, List<String> GroupBy)
    {
      foreach (String _column in GroupBy)
      {
        // Object.Equals compares boxed values by value, and DBNull.Value equals itself, so rows
        // with null keys share one group.
        if (!Object.Equals(A[_column], B[_column]))
        {
          return false;
        }
      }
      return true;
    } // SameGroup

    // "sum(PlayedAmount) PlayedAmount, Provider" -> (sum, PlayedAmount, PlayedAmount), ("", Provider, Provider).
    private static List<FieldInfo> ParseFieldList(String FieldList)
    {
      List<FieldInfo> _fields = new List<FieldInfo>();

      foreach (String _raw in FieldList.Split(','))
      {
        String _item = _raw.Trim();
        if (_item.Length == 0)
        {
          continue;
        }
        FieldInfo _field = new FieldInfo();
        // The first token is the expression and the last is the alias, so "sum(PlayedAmount)
        // PlayedAmount" gives alias PlayedAmount.
        String[] _parts = _item.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        String _expr = _parts[0];
        Int32 _open = _expr.IndexOf('(');
        // A name is needed before '(' and a closing ')' at the end: "max(Since)" gives max and
        // Since, while "(Since)" stays a plain column named "(Since)".
        if (_open > 0 && _expr.EndsWith(")"))
        {
          // Lowercased so that "SUM(x)" matches the aggregate names Accumulate checks for.
          _field.Aggregate = _expr.Substring(0, _open).Trim().ToLowerInvariant();
          _field.FieldName = _expr.Substring(_open + 1, _expr.Length - _open - 2).Trim();
        }
        else
        {
          _field.Aggregate = String.Empty;
          _field.FieldName = _expr;
        }
        _field.FieldAlias = _parts.Length > 1 ? _parts[_parts.Length - 1] : _field.FieldName;
        _fields.Add(_field);
      }

      return _fields;
    } // ParseFieldList
  } // DataSetHelper
}

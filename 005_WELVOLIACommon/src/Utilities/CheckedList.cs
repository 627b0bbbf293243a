/*
 * Packs a list of code/status pairs into a single string and unpacks it again. Each pair is
 * written as "code|status", with the status enum's numeric value and pairs separated by commas.
 * For example, codes 5 (Checked) and 7 (UnChecked) become "5|1,7|2".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WELVOLIA.Common.Utilities
{
  public class CheckedRow
  {
    public enum CheckStatus : int
    {
      Checked = 1,
      UnChecked = 2,
      CheckedDisabled = 3
    }

    public int Code { get; set; }
    public CheckStatus Status { get; set; }
  }

  public class CheckedRowFactory
  {
    public static CheckedRow Create(int code, CheckedRow.CheckStatus status)
    {
      CheckedRow x = new CheckedRow();
      x.Status = status;
      x.Code = code;

      return x;
    }
  }

  public class CheckedList
  {
    public static String GetString(List<CheckedRow> list)
    {
      StringBuilder stringFormat = new StringBuilder();
      foreach (CheckedRow item in list)
      {
        // Only the first pair is written without a leading comma.
        if (String.IsNullOrEmpty(stringFormat.ToString()))
          stringFormat.Append(String.Format("{0}|{1}", item.Code, (int)item.Status));
        else
          stringFormat.Append(String.Format(",{0}|{1}", item.Code, (int)item.Status));
      }
      return stringFormat.ToString();
    }
    /// <summary>
    /// A null input throws; an empty string yields an empty list.
    /// </summary>
    public static List<CheckedRow> GetList(String formatList)
    {
      List<CheckedRow> list = new List<CheckedRow>();
      String[] items, item;
      items = formatList.Split(',');
      foreach (String it in items)
      {
        item = it.Split('|');
        // Pieces without exactly one '|' are skipped; non-numeric parts make int.Parse throw, and
        // status numbers are cast without checking that the enum defines them.
        if (item.Length == 2)
          list.Add(CheckedRowFactory.Create(int.Parse(item[0]), (CheckedRow.CheckStatus)int.Parse(item[1])));
      }
      return list;
    }

    /// <summary>
    /// Returns the position of the first row with the given code, or -1 when no row has it.
    /// </summary>
    public static Int32 GetIndex(Int32 code, List<CheckedRow> formatList)
    {
      Int32 index = -1;
      for (Int32 i = 0; i < formatList.Count; i++)
      {
        if (code == formatList[i].Code)
        {
          index = i;
          break;
        }
      }

      return index;
    }
  }
}

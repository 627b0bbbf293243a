/*
 * Converts lists of code/status pairs to and from a comma-separated text form, and finds a row by
 * its code. For example, rows (5, Checked) and (7, UnChecked) become "5|1,7|2", and GetList turns
 * that string back into the same two rows.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WELVOLIA.Common.Utilities
{
    public class CheckedRow
    {
        public enum CheckStatus { Checked = 1, UnChecked = 2, CheckedDisabled = 3 };

        public int Code { get; set; }
        public CheckStatus Status { get; set; }

        public CheckedRow()
        {

        }
    }

    public class CheckedRowFactory
    {
        public static CheckedRow Create(int code, CheckedRow.CheckStatus status)
        {
            return new CheckedRow() { Status = status, Code = code};
        }
    }

    public class CheckedList
    {
        public static String GetString(List<CheckedRow> list)
        {
            // String with this format -> Value1|Value2,ValueN|ValueN
            StringBuilder _strSB;

            _strSB = new StringBuilder();

            foreach (CheckedRow _check_row in list)
            {
                // The builder is empty only before the first row, so each later row gets a leading
                // comma; an empty list yields an empty string.
                if (String.IsNullOrEmpty(_strSB.ToString()))
                {
                    _strSB.Append(String.Format("{0}|{1}", _check_row.Code, (int)_check_row.Status));
                }
                else
                {
                    _strSB.Append(String.Format(",{0}|{1}", _check_row.Code, (int)_check_row.Status));
                }
            }

            return _strSB.ToString();
        }

        public static List<CheckedRow> GetList(String formatList)
        {
            // String with this format -> Value1|Value2,ValueN|ValueN
            List<CheckedRow> _list;
            String[] _arrayRow;

            _list = new List<CheckedRow>();

            foreach (String row in formatList.Split(','))
            {
                _arrayRow = row.Split('|');
                // Segments without exactly one '|' are skipped, so an empty input gives an empty
                // list. A non-numeric part makes int.Parse throw, and a status number is cast to
                // the enum without a range check.
                if (_arrayRow.Length == 2)
                {
                    _list.Add(CheckedRowFactory.Create(int.Parse(_arrayRow[0]), (CheckedRow.CheckStatus) int.Parse(_arrayRow[1])));
                }
             
            }

            return _list;
        }

        /// <summary>
        /// Scans the list in order and returns the position of the first row with the code, or -1
        /// if none matches; after parsing "5|1,7|2", code 7 gives 1.
        /// </summary>
        public static int GetIndex(int code, List<CheckedRow> formatList)
        {
            int _index;

            _index = -1;

            for (int _idx = 0; _idx < formatList.Count; _idx ++)
            {
                if (code == formatList[_idx].Code)
                {
                    _index = _idx;
                    break;
                }
            }

            return _index;
        }
    }
}

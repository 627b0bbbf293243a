// Turns the Glory counter's deposit counts into the notes counted since the last read.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Services
{
  public class DenominationsCountMapper
  {
    /// <summary>
    /// DepositCounts holds the running totals of the transaction as "denomination,count" pairs separated
    /// by ';'. Each denomination whose total grew since the totals kept in SavedDenominations gives one
    /// item "index,denomination,new notes"; SavedDenominations is updated to the totals read.
    /// </summary>
    public List<String> Map(String DepositCounts, ref Dictionary<String, Int32> SavedDenominations)
    {
      List<String> _result;
      String[] _pair;
      String _denomination;
      Int32 _total;
      Int32 _saved;
      Int32 _index;

      _result = new List<String>();
      if (String.IsNullOrEmpty(DepositCounts))
      {
        return _result;
      }

      _index = 0;
      foreach (String _item in DepositCounts.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
      {
        _pair = _item.Split(new char[] { ',' });
        if (_pair.Length != 2)
        {
          throw new FormatException(String.Format("Error format in deposit counts '{0}'", _item));
        }
        _denomination = Decimal.Parse(_pair[0].Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        _total = Int32.Parse(_pair[1].Trim(), CultureInfo.InvariantCulture);

        SavedDenominations.TryGetValue(_denomination, out _saved);
        if (_total > _saved)
        {
          _result.Add(String.Format("{0},{1},{2}", _index, _denomination, _total - _saved));
        }
        SavedDenominations[_denomination] = _total;
        _index++;
      }

      return _result;
    } // Map
  } // DenominationsCountMapper
}

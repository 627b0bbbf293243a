// Accounts: SumTodayCashIn, the cash-in of an account since
// today's opening.
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Calculate the Sum of Cash In today
    /// </summary>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static Currency SumTodayCashIn(Int64 AccountId)
    {
      try
      {
        // This opens its own transaction. Any failure is logged and reported as a sum of 0, which
        // cannot be told apart from a day with no cash-ins.
        using (DB_TRX _trx = new DB_TRX())
        {
          return SumTodayCashIn(AccountId, _trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return 0;
      }
    }

    /// <summary>
    /// Calculate the Sum of Cash In today
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Currency SumTodayCashIn(Int64 AccountId, SqlTransaction SqlTrx)
    {
      DataTable _dt_cash_in;
      object _sum;
      Currency _capitalized;

      _capitalized = 0;

      try
      {
        GetCashInFromDate(AccountId, WELVOLIA.CommonA.Misc.TodayOpening(), out _dt_cash_in, SqlTrx);

        // Compute gives DBNull when the table has no rows, and that case keeps the sum at 0.
        _sum = _dt_cash_in.Compute("SUM(AMOUNT)", "");

        if (_sum != null && _sum != DBNull.Value)
        {
          _capitalized = (Decimal)_sum;
        }
      }
      catch (Exception _ex)
      {
        _capitalized = 0;
        Log.Exception(_ex);
      }

      return _capitalized;
    } // SumTodayCashIn
  } // Accounts
}

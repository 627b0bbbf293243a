// CurrencyExchange (part): the change rate a currency had on a date, from the rates kept by working day
// (EXCHANGE_RATES: ER_ISO_CODE, ER_CHANGE, ER_WORKING_DAY).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.CommonA
{
  public partial class CurrencyExchange
  {
    //------------------------------------------------------------------------------
    // PURPOSE : The rate in force for a currency on the working day of Date (its latest rate up to that day).
    //           EXCHANGE_RATES holds the rates of currencies only, so other exchange types (cards, checks,
    //           chips) have none.
    //
    // RETURNS : True with Rate; false when there is no rate (the caller keeps the current one).
    //
    public static Boolean GetHistoricChangeRate(String IsoCode, CurrencyExchangeType Type, DateTime Date, out Decimal Rate, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      Rate = 0;

      if (Type != CurrencyExchangeType.CURRENCY || String.IsNullOrEmpty(IsoCode))
      {
        return false;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   TOP 1 ER_CHANGE               ");
        _sb.AppendLine("     FROM   EXCHANGE_RATES                ");
        _sb.AppendLine("    WHERE   ER_ISO_CODE     = @pIsoCode   ");
        _sb.AppendLine("      AND   ER_WORKING_DAY <= @pWorkingDay ");
        _sb.AppendLine(" ORDER BY   ER_WORKING_DAY DESC           ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = IsoCode;
          _cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = Misc.Opening(Date).Date;

          _obj = _cmd.ExecuteScalar();
        }

        if (_obj == null || _obj == DBNull.Value)
        {
          return false;
        }

        Rate = Convert.ToDecimal(_obj);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetHistoricChangeRate
  } // CurrencyExchange
}

using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.TITO
{
  // HandPay: a handpay amount on a floor with two currencies (FloorDualCurrency). The amount comes in the
  // terminal's currency (TERMINALS.TE_ISO_CODE) and is changed to the national one with dbo.ApplyExchange2.
  public static partial class HandPay
  {
    // FloorAmount: Amount in the national currency; TerminalAmount and TerminalCurrency: Amount and the
    // terminal's currency. Without a dual currency floor, or with a terminal in the national currency, the
    // amount stays as it is.
    public static Boolean GetFloorDualCurrency(Decimal Amount, Int32 TerminalId, out Decimal FloorAmount,
                                               out Decimal TerminalAmount, out String TerminalCurrency, SqlTransaction Trx)
    {
      String _national_currency;
      StringBuilder _sb;
      Object _obj;

      _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "");

      FloorAmount = Amount;
      TerminalAmount = Amount;
      TerminalCurrency = _national_currency;

      if (!GeneralParam.GetBoolean("FloorDualCurrency", "Enabled", false))
      {
        return true;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   ISNULL(TE_ISO_CODE, @pNatCur)            ");
        _sb.AppendLine("       , dbo.ApplyExchange2(@pAmount, ISNULL(TE_ISO_CODE, @pNatCur), @pNatCur) ");
        _sb.AppendLine("  FROM   TERMINALS                                ");
        _sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId            ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pNatCur", SqlDbType.NVarChar).Value = _national_currency;
          _cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Amount;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // An unknown terminal keeps the national currency
            if (!_reader.Read())
            {
              return true;
            }

            TerminalCurrency = _reader.GetString(0);
            _obj = _reader.GetValue(1);
            FloorAmount = (_obj == DBNull.Value) ? Amount : Convert.ToDecimal(_obj);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetFloorDualCurrency
  } // HandPay
}

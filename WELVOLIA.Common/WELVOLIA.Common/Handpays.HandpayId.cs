// Handpays (part): one handpay read by its id (HP_ID), as the vouchers read its terminal.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Handpays
  {
    /// <summary>
    /// Runs inside the caller's transaction. The out value is never null: when no row matches (or the read fails)
    /// it is a fresh Handpays with default fields and the result is false.
    /// </summary>
    public static Boolean GetHandpayFromHandpayId(Int64 HandpayId, SqlTransaction Trx, out Handpays Handpay)
    {
      StringBuilder _sb;

      // Handpay is created before the try so the out value is set on every path, including the
      // not-found and exception returns; callers then get a Handpays with its default fields
      // rather than null.
      Handpay = new Handpays();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   HP_TERMINAL_ID");
        _sb.AppendLine("       , HP_GAME_BASE_NAME");
        _sb.AppendLine("       , HP_DATETIME");
        // HP_AMT0 is read with its currency HP_CUR0, and the national ISO code is the last
        // argument of dbo.ApplyExchange2. When HP_AMT0 is null, HP_AMOUNT is used instead. When
        // HP_CUR0 is null, the amount is taken as national currency.
        _sb.AppendLine("       , dbo.ApplyExchange2(ISNULL(HP_AMT0, HP_AMOUNT), ISNULL(HP_CUR0, @pNatCur), @pNatCur) AS HP_AMOUNT");
        _sb.AppendLine("       , HP_TE_NAME");
        _sb.AppendLine("       , HP_TE_PROVIDER_ID");
        _sb.AppendLine("       , HP_TYPE");
        _sb.AppendLine("       , HP_STATUS");
        _sb.AppendLine("       , HP_TICKET_ID");
        _sb.AppendLine("       , HP_OPERATION_ID");
        _sb.AppendLine("       , HP_ID");
        _sb.AppendLine("  FROM   HANDPAYS");
        _sb.AppendLine(" WHERE   HP_ID = @pHpId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = HandpayId;
          // The national currency comes from RegionalOptions / CurrencyISOCode, with an empty
          // string when that param is unset.
          _sql_cmd.Parameters.Add("@pNatCur", SqlDbType.NVarChar).Value = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "");

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // Only the first row is read. With no row, the miss is logged and false is returned.
            if (!_sql_reader.Read())
            {
              Log.Error(String.Format("GetHandpayFromHandpayId(HandpayId:{0}), data not found.", HandpayId));

              return false;
            }

            // Nullable columns map to fixed values: -1 for terminal, status and ticket, 0 for
            // operation, and an empty string for text.
            Handpay.Hp_Terminal_Id = _sql_reader.IsDBNull(0) ? -1 : _sql_reader.GetInt32(0);
            Handpay.Hp_Game_Base_Name = _sql_reader.IsDBNull(1) ? String.Empty : _sql_reader.GetString(1);
            // HP_DATETIME, HP_TYPE and HP_ID have no null check. A null there throws, and the
            // catch returns false with Handpay only partly filled.
            Handpay.Hp_Datetime = _sql_reader.GetDateTime(2);
            Handpay.Hp_Amount = (Currency)(_sql_reader.IsDBNull(3) ? 0 : _sql_reader.GetDecimal(3));
            Handpay.Hp_Te_Name = _sql_reader.IsDBNull(4) ? String.Empty : _sql_reader.GetString(4);
            Handpay.Hp_Te_Provider_Id = _sql_reader.IsDBNull(5) ? String.Empty : _sql_reader.GetString(5);
            Handpay.Hp_Type = _sql_reader.GetInt32(6);
            Handpay.Hp_Status = _sql_reader.IsDBNull(7) ? -1 : _sql_reader.GetInt32(7);
            Handpay.Hp_Ticket_Id = _sql_reader.IsDBNull(8) ? -1 : _sql_reader.GetInt64(8);
            Handpay.Hp_Operation_Id = _sql_reader.IsDBNull(9) ? 0 : _sql_reader.GetInt64(9);
            Handpay.Hp_Id = _sql_reader.GetInt64(10);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // Any exception is logged, not rethrown, and the method falls through to false.
        Log.Exception(_ex);
      }

      return false;
    } // GetHandpayFromHandpayId
  } // Handpays
}

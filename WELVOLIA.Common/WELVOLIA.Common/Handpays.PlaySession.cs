using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

// Handpays, part: the handpay's link to the operation the local payment system (LPS) made, and the played
// amount of the play session in which the handpay happened (printed on its voucher).
namespace WELVOLIA.Common
{
  public partial class Handpays
  {
    //------------------------------------------------------------------------------
    // PURPOSE: The handpay points to the operation created in the LPS (HP_OPERATION_ID).
    //
    public static Boolean UpdateOperationIdLPS(Int64 HandpayId, Int64 OperationId, SqlTransaction Trx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("UPDATE HANDPAYS SET HP_OPERATION_ID = @pOperationId WHERE HP_ID = @pHandpayId", Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _sql_cmd.Parameters.Add("@pHandpayId", SqlDbType.BigInt).Value = HandpayId;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("UpdateOperationIdLPS: handpay not updated. HandpayId: {0}, OperationId: {1}", HandpayId, OperationId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateOperationIdLPS

    //------------------------------------------------------------------------------
    // PURPOSE: The played amount of the account's play session on the terminal in which the handpay
    //          happened (the last one started by HandpayDate; a handpay's own stand-alone session is not
    //          played), with the terminal's accounting denomination as text and as value.
    //          No such session: SessionPlayedAmount -1 and no denomination, as Sessions sets them (the voucher prints "---").
    //
    public static Boolean GetHandpaySessionPlayedAmount(Int64 AccountId, Int32 TerminalId, DateTime HandpayDate,
                                                        out Currency SessionPlayedAmount, out String DenominationStr, out String DenominationValue)
    {
      StringBuilder _sb;
      Decimal _denomination;

      SessionPlayedAmount = -1;
      DenominationStr = String.Empty;
      DenominationValue = String.Empty;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   TOP 1 PS_PLAYED_AMOUNT                      ");
        _sb.AppendLine("          , TE_SAS_ACCOUNTING_DENOM                     ");
        _sb.AppendLine("     FROM   PLAY_SESSIONS                               ");
        _sb.AppendLine("    INNER   JOIN TERMINALS ON TE_TERMINAL_ID = PS_TERMINAL_ID ");
        _sb.AppendLine("    WHERE   PS_ACCOUNT_ID  = @pAccountId                ");
        _sb.AppendLine("      AND   PS_TERMINAL_ID = @pTerminalId               ");
        _sb.AppendLine("      AND   PS_STARTED    <= @pHandpayDate              ");
        _sb.AppendLine("      AND   PS_STAND_ALONE = 0                          ");
        _sb.AppendLine(" ORDER BY   PS_STARTED DESC                             ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
            _sql_cmd.Parameters.Add("@pHandpayDate", SqlDbType.DateTime).Value = HandpayDate;

            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              if (!_reader.Read())
              {
                return true;
              }

              SessionPlayedAmount = _reader.GetDecimal(0);

              if (!_reader.IsDBNull(1))
              {
                _denomination = Convert.ToDecimal(_reader[1]);
                DenominationStr = Currency.Format(_denomination, String.Empty).Trim();
                DenominationValue = _denomination.ToString(System.Globalization.CultureInfo.InvariantCulture);
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetHandpaySessionPlayedAmount
  } // Handpays
}

// MobileBank, part: closing the cash sessions of the mobile banks in a cashier session (a Close movement that
// takes each bank's balance in that session to 0), as the cashier session close does before its own.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static partial class MobileBank
  {
    /// <summary>
    /// Closes the cash session of every mobile bank that has movements in the cashier session. True when there is
    /// none or all are closed; nothing more is written after a failure.
    /// </summary>
    // CashierUserId (the user who closes) is not written: the Close movements (MB_MOVEMENTS) have no user column.
    public static Boolean DB_MBCloseAllCashSessions(CashierSessionInfo SessionInfo, Int32 CashierUserId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      List<Int64> _mb_ids;

      _mb_ids = new List<Int64>();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   DISTINCT MBM_MB_ID                      ");
        _sb.AppendLine("   FROM   MB_MOVEMENTS                            ");
        _sb.AppendLine("  WHERE   MBM_CASHIER_SESSION_ID = @pSessionId    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionInfo.CashierSessionId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _mb_ids.Add(_reader.GetInt64(0));
            }
          }
        }

        foreach (Int64 _mb_id in _mb_ids)
        {
          if (!DB_MBCloseCashSession(_mb_id, SessionInfo, Trx))
          {
            Log.Error(String.Format("DB_MBCloseAllCashSessions: mobile bank {0} of session {1} not closed.", _mb_id, SessionInfo.CashierSessionId));

            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_MBCloseAllCashSessions

    /// <summary>
    /// Closes the cash session of one mobile bank in the cashier session: a Close movement from the final balance of
    /// its last movement there to 0. True, writing nothing, when the bank has no movement in that session or its
    /// last one is already a Close.
    /// </summary>
    public static Boolean DB_MBCloseCashSession(Int64 MobileBankId, CashierSessionInfo SessionInfo, SqlTransaction Trx)
    {
      StringBuilder _sb;
      MBMovementData _movement;
      Int64 _movement_id;
      Currency _balance;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   TOP 1 MBM_TYPE                          ");
      _sb.AppendLine("        , MBM_FINAL_BALANCE                       ");
      _sb.AppendLine("   FROM   MB_MOVEMENTS                            ");
      _sb.AppendLine("  WHERE   MBM_MB_ID              = @pMbId         ");
      _sb.AppendLine("    AND   MBM_CASHIER_SESSION_ID = @pSessionId    ");
      _sb.AppendLine("  ORDER   BY MBM_MOVEMENT_ID DESC                 ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pMbId", SqlDbType.BigInt).Value = MobileBankId;
        _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionInfo.CashierSessionId;

        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          if (!_reader.Read() || (MBMovementType)_reader.GetInt32(0) == MBMovementType.Close)
          {
            return true;
          }
          _balance = _reader.IsDBNull(1) ? 0 : _reader.GetDecimal(1);
        }
      }

      _movement = new MBMovementData();
      _movement.Type = MBMovementType.Close;
      _movement.CardId = MobileBankId;
      _movement.CashierSessionId = SessionInfo.CashierSessionId;
      _movement.InitialBalance = _balance;
      _movement.SubAmount = _balance;
      _movement.AddAmount = 0;
      _movement.FinalBalance = 0;

      return DB_InsertMBCardMovement(_movement, out _movement_id, Trx);
    } // DB_MBCloseCashSession
  } // MobileBank
}

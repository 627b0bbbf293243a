// Cashier, part: the mobile bank of a system user that takes notes (acceptor, TITO, PromoBOX), which a system cashier
// session of that user reuses, and the closing of its old session when it is left pending closing.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    /// <summary>
    /// The mobile bank of the system user that owns this type of bank (of that terminal, when TerminalId is not 0),
    /// created when missing, with HolderName or else the user type's name as holder. CashierSessionId is the cashier
    /// session of its last movement (0 when it has none); the caller checks whether that session is still open.
    /// </summary>
    public static Boolean GetOrCreateMobileBankNoteUser(SqlTransaction Trx,
                                                        MB_USER_TYPE MobileBankType,
                                                        out Int64 MbAccountId,
                                                        out String MbTrackData,
                                                        out Int64 CashierSessionId,
                                                        Int32 TerminalId,
                                                        String HolderName)
    {
      GU_USER_TYPE _user_type;
      String _user_type_name;
      Int32 _user_id;
      String _user_name;
      StringBuilder _sb;
      Object _obj;
      MBCardData _card;

      MbAccountId = 0;
      MbTrackData = "";
      CashierSessionId = 0;

      _user_type = GetGUIUserType(MobileBankType, out _user_type_name);
      if (_user_type == GU_USER_TYPE.NOT_ASSIGNED)
      {
        Log.Error(String.Format("GetOrCreateMobileBankNoteUser: no user owns a mobile bank of type {0}.", MobileBankType));

        return false;
      }

      if (!GetSystemUser(_user_type, Trx, out _user_id, out _user_name))
      {
        Log.Error(String.Format("GetOrCreateMobileBankNoteUser: no user of type {0}.", _user_type_name));

        return false;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   TOP 1 MB_ACCOUNT_ID             ");
        _sb.AppendLine("   FROM   MOBILE_BANKS                    ");
        _sb.AppendLine("  WHERE   MB_USER_ID      = @pUserId      ");
        _sb.AppendLine("    AND   MB_ACCOUNT_TYPE = @pAccountType ");
        if (TerminalId != 0)
        {
          _sb.AppendLine("    AND   MB_TERMINAL_ID  = @pTerminalId  ");
        }
        else
        {
          _sb.AppendLine("    AND   MB_TERMINAL_ID IS NULL          ");
        }
        _sb.AppendLine("  ORDER   BY MB_ACCOUNT_ID                ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = _user_id;
          _cmd.Parameters.Add("@pAccountType", SqlDbType.Int).Value = (Int32)MobileBankType;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          _obj = _cmd.ExecuteScalar();
        }

        if (_obj != null && _obj != DBNull.Value)
        {
          MbAccountId = Convert.ToInt64(_obj);
        }
        else
        {
          _card = new MBCardData();
          _card.UserId = _user_id;
          _card.HolderName = String.IsNullOrEmpty(HolderName) ? _user_type_name : HolderName;

          if (!MobileBank.DB_CreateEmptyMobileBank(_card, Trx))
          {
            return false;
          }
          MbAccountId = _card.CardId;

          _sb = new StringBuilder();
          _sb.AppendLine(" UPDATE   MOBILE_BANKS                      ");
          _sb.AppendLine("    SET   MB_ACCOUNT_TYPE = @pAccountType   ");
          _sb.AppendLine("        , MB_TERMINAL_ID  = @pTerminalId    ");
          _sb.AppendLine("  WHERE   MB_ACCOUNT_ID   = @pAccountId     ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pAccountType", SqlDbType.Int).Value = (Int32)MobileBankType;
            _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId != 0 ? (Object)TerminalId : DBNull.Value;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = MbAccountId;

            if (_cmd.ExecuteNonQuery() != 1)
            {
              return false;
            }
          }
        }

        MbTrackData = MobileBank.DB_GetMBExternalTrackdata(MbAccountId, Trx);

        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   TOP 1 MBM_CASHIER_SESSION_ID    ");
        _sb.AppendLine("   FROM   MB_MOVEMENTS                    ");
        _sb.AppendLine("  WHERE   MBM_MB_ID = @pAccountId         ");
        _sb.AppendLine("  ORDER   BY MBM_MOVEMENT_ID DESC         ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = MbAccountId;

          _obj = _cmd.ExecuteScalar();
          if (_obj != null && _obj != DBNull.Value)
          {
            CashierSessionId = Convert.ToInt64(_obj);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetOrCreateMobileBankNoteUser

    /// <summary>
    /// Closes the old cashier session of a mobile bank left pending closing (the one the caller has just set in
    /// CommonCashierInformation): the bank's cash session in it first, then the session itself, collected at its
    /// balance, with its closing movement written under TerminalName, the terminal it is closed from (as the
    /// cashier movements of a promotion or gift take the caller's terminal name). True when it is closed.
    /// </summary>
    public static Boolean CashierSessionPendingClosing(Int64 MbAccountId, String TerminalName, SqlTransaction Trx)
    {
      CashierSessionInfo _session_info;
      CashierMovementsTable _movements;
      StringBuilder _sb;

      _session_info = CommonCashierInformation.CashierSessionInfo();

      try
      {
        if (!MobileBank.DB_MBCloseCashSession(MbAccountId, _session_info, Trx))
        {
          Log.Error(String.Format("CashierSessionPendingClosing: the cash session of mobile bank {0} in session {1} was not closed.", MbAccountId, _session_info.CashierSessionId));

          return false;
        }

        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   CASHIER_SESSIONS                        ");
        _sb.AppendLine("    SET   CS_STATUS           = @pStatusClosed    ");
        _sb.AppendLine("        , CS_CLOSING_DATE     = GETDATE()         ");
        _sb.AppendLine("        , CS_COLLECTED_AMOUNT = CS_BALANCE        ");
        _sb.AppendLine("  WHERE   CS_SESSION_ID       = @pSessionId       ");
        _sb.AppendLine("    AND   CS_STATUS           = @pStatusPending   ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.CLOSED;
          _cmd.Parameters.Add("@pStatusPending", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN_PENDING_CLOSING;
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = _session_info.CashierSessionId;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("CashierSessionPendingClosing: session {0} of mobile bank {1} is not pending closing.", _session_info.CashierSessionId, MbAccountId));

            return false;
          }
        }

        _movements = new CashierMovementsTable(_session_info, TerminalName);
        _movements.Add(0, CASHIER_MOVEMENT.CLOSE_SESSION, 0, 0, "");

        return _movements.Save(Trx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CashierSessionPendingClosing
  } // Cashier
}

/*
 * Reads and writes rows of the CASHIER_SESSION_TRANSFER table, with every command running on the
 * connection of the SqlTransaction the caller passes in, so commit and rollback stay with the
 * caller. Each method builds parameterized SQL text, binds values from a
 * CashierSessionTransferInfo or from its arguments, and reports the outcome as a Boolean instead
 * of throwing. The insert hands back the new identity through an output parameter. The two readers
 * rebuild info objects, including the denomination dictionary parsed from the stored XML. The
 * update and status methods succeed only when exactly one row is affected, and the methods share
 * no state but one constant.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common.Domain;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Has no fields besides a constant, so each method's result depends only on its arguments, the
  /// passed transaction and the table contents.
  /// </summary>
  internal class CashierSessionTransferDAO
  {
    /// <summary>
    /// Each catch block compares SqlException.Number with this value and skips the warning log when
    /// they match; any other number is logged. Either way the method falls through and returns
    /// false.
    /// </summary>
    private const Int32 CONNECTION_EXCEPTION_TIME_OUT = -2;

    #region Public Methods

    // PURPOSE: Insert a new Cashier Session Transfer.
    //
    //  PARAMS:
    //      - INPUT: CashierSessionTransferInfo
    //               Trx
    //
    //      - OUTPUT: CashierSessionTransferId
    //
    // RETURNS:
    //      - Bool: True if the Cashier Session Transfer is inserted correctly.
    //              False otherwise.
    public Boolean DB_InsertCashierSessionTransfer(CashierSessionTransferInfo CashierSessionTransferInfo, out Int64 CashierSessionTransferId, SqlTransaction Trx)
    {
      // The out parameter must be assigned before any return, so it starts at 0 and stays 0 on
      // every failure path; callers should test the Boolean before using the id.
      CashierSessionTransferId = 0;

      try
      {
        StringBuilder _str_sb;
        _str_sb = new StringBuilder();
        // The INSERT and the following SET run as one batch, so SCOPE_IDENTITY() reads the
        // identity generated by this INSERT in this scope, not one produced elsewhere on the
        // connection.
        _str_sb.AppendLine(" INSERT INTO CASHIER_SESSION_TRANSFER (CST_SESSION_SOURCE_ID ");
        _str_sb.AppendLine("                          , CST_SESSION_TARGET_ID            ");
        _str_sb.AppendLine("                          , CST_STATUS                       ");
        _str_sb.AppendLine("                          , CST_OPERATION_SOURCE_ID          ");
        _str_sb.AppendLine("                          , CST_OPERATION_TARGET_ID          ");
        _str_sb.AppendLine("                          , CST_DATE                         ");
        _str_sb.AppendLine("                          , CST_DENOMINATION_DETAIL          ");
        _str_sb.AppendLine("                          )                                  ");
        _str_sb.AppendLine("                    VALUES (@pSessionSourceID                ");
        _str_sb.AppendLine("                          , @pSessionTargetID                ");
        _str_sb.AppendLine("                          , @pStatus                         ");
        _str_sb.AppendLine("                          , @pOperationSourceID              ");
        _str_sb.AppendLine("                          , @pOperationTargetID              ");
        _str_sb.AppendLine("                          , @pDate                           ");
        _str_sb.AppendLine("                          , @pDenominationDetail             ");
        _str_sb.AppendLine("                          )                                  ");
        _str_sb.AppendLine(" SET @pTransferId = SCOPE_IDENTITY()                         ");

        // The command is bound to both Trx.Connection and Trx, which SqlClient requires while the
        // connection has a local transaction open. A null Trx throws here and is caught by the
        // general handler, giving false.
        using (SqlCommand _sql_command = new SqlCommand(_str_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pSessionSourceID", SqlDbType.BigInt).Value = CashierSessionTransferInfo.SessionSourceId;
          _sql_command.Parameters.Add("@pSessionTargetID", SqlDbType.BigInt).Value = CashierSessionTransferInfo.SessionTargeId;
          _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)CashierSessionTransferInfo.Status;
          _sql_command.Parameters.Add("@pOperationSourceID", SqlDbType.BigInt).Value = CashierSessionTransferInfo.OperationSourceId;
          // A nullable OperationTargetId is sent as DBNull.Value. A plain null Value would make
          // SqlClient treat the parameter as not supplied rather than as SQL NULL.
          _sql_command.Parameters.Add("@pOperationTargetID", SqlDbType.BigInt).Value = CashierSessionTransferInfo.OperationTargetId == null ? DBNull.Value : (Object)CashierSessionTransferInfo.OperationTargetId;
          _sql_command.Parameters.Add("@pDate", SqlDbType.DateTime).Value = CashierSessionTransferInfo.DateTime;
          // The XML string is stored exactly as held in DenominationDetailXML; the
          // DenominationDetail dictionary is not serialized here, so the caller must keep the two
          // in step.
          _sql_command.Parameters.Add("@pDenominationDetail", SqlDbType.Xml).Value = CashierSessionTransferInfo.DenominationDetailXML;

          // Declared as an output parameter so the value assigned by the SET statement flows back
          // after execution; its Value is only meaningful once ExecuteNonQuery has returned.
          SqlParameter _transferId = new SqlParameter("@pTransferId", SqlDbType.BigInt);
          _transferId.Direction = ParameterDirection.Output;
          _sql_command.Parameters.Add(_transferId);

          // ExecuteNonQuery counts the rows the INSERT affected, and a successful insert gives 1.
          // Any other count skips the id read and ends at the final return false with the id still
          // 0.
          if (_sql_command.ExecuteNonQuery() == 1)
          {
            CashierSessionTransferId = (Int64)_transferId.Value;

            return true;
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached after a caught exception or an unexpected row count. No rollback happens here, so
      // the caller decides what to do with Trx.
      return false;
    }

    // PURPOSE: Update a Cashier Session Transfer.
    //
    //  PARAMS:
    //      - INPUT: CashierSessionTransferInfo
    //               Trx
    //
    // RETURNS:
    //      - Bool: True if the Cashier Session Transfer is updated correctly.
    //              False otherwise.
    public Boolean DB_UpdateCashierSessionTransfer(CashierSessionTransferInfo CashierSessionTransferInfo, SqlTransaction Trx)
    {
      // Every column is overwritten from the info object, so the caller should pass a fully
      // populated one, for example loaded by DB_GetCashierSessionTransferById. Otherwise stored
      // values are replaced by defaults.
      try
      {
        StringBuilder _str_sb;
        _str_sb = new StringBuilder();
        _str_sb.AppendLine("UPDATE   CASHIER_SESSION_TRANSFER");
        _str_sb.AppendLine("   SET   CST_SESSION_SOURCE_ID = @pSessionSourceID");
        _str_sb.AppendLine("       , CST_SESSION_TARGET_ID = @pSessionTargetID");
        _str_sb.AppendLine("       , CST_STATUS = @pStatus");
        _str_sb.AppendLine("       , CST_OPERATION_SOURCE_ID = @pOperationSourceID");
        _str_sb.AppendLine("       , CST_OPERATION_TARGET_ID = @pOperationTargetID");
        _str_sb.AppendLine("       , CST_DATE = @pDate");
        _str_sb.AppendLine("       , CST_DENOMINATION_DETAIL = @pDenominationDetail");
        _str_sb.AppendLine(" WHERE   CST_TRANSFER_ID = @pTransferId");

        using (SqlCommand _sql_command = new SqlCommand(_str_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pSessionSourceID", SqlDbType.BigInt).Value = CashierSessionTransferInfo.SessionSourceId;
          _sql_command.Parameters.Add("@pSessionTargetID", SqlDbType.BigInt).Value = CashierSessionTransferInfo.SessionTargeId;
          _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)CashierSessionTransferInfo.Status;
          _sql_command.Parameters.Add("@pOperationSourceID", SqlDbType.BigInt).Value = CashierSessionTransferInfo.OperationSourceId;
          _sql_command.Parameters.Add("@pOperationTargetID", SqlDbType.BigInt).Value = CashierSessionTransferInfo.OperationTargetId == null ? DBNull.Value : (Object)CashierSessionTransferInfo.OperationTargetId;
          _sql_command.Parameters.Add("@pDate", SqlDbType.DateTime).Value = CashierSessionTransferInfo.DateTime;
          _sql_command.Parameters.Add("@pDenominationDetail", SqlDbType.Xml).Value = CashierSessionTransferInfo.DenominationDetailXML;
          // CashierSessionTransferId picks the row to change; it is used only in the WHERE clause
          // and is never written.
          _sql_command.Parameters.Add("@pTransferId", SqlDbType.BigInt).Value = CashierSessionTransferInfo.CashierSessionTransferId;

          // An id with no matching row affects 0 rows and returns false, just as a failure does.
          return _sql_command.ExecuteNonQuery() == 1;
        }
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    // PURPOSE: Gets a cashier session transfer by its Id.
    //
    //  PARAMS:
    //      - INPUT: CashierSessionTransferId
    //               Trx
    //
    //      - OUTPUT: CashierSessionTransferInfo
    //
    // RETURNS:
    //      - Bool: True if the Cashier Session Transfer is found.
    //              False otherwise.
    public Boolean DB_GetCashierSessionTransferById(Int64 CashierSessionTransferId, out CashierSessionTransferInfo CashierSessionTransferInfo, SqlTransaction Trx)
    {
      // Left null when no row matches or an error occurs, so a false result always comes with a
      // null object.
      CashierSessionTransferInfo = null;

      try
      {
        StringBuilder _str_sb;
        _str_sb = new StringBuilder();
        _str_sb.AppendLine("SELECT   CST_SESSION_SOURCE_ID");
        _str_sb.AppendLine("       , CST_SESSION_TARGET_ID");
        _str_sb.AppendLine("       , CST_STATUS");
        _str_sb.AppendLine("       , CST_OPERATION_SOURCE_ID");        
        _str_sb.AppendLine("       , CST_OPERATION_TARGET_ID");
        _str_sb.AppendLine("       , CST_DATE");
        _str_sb.AppendLine("       , CST_DENOMINATION_DETAIL");
        _str_sb.AppendLine("  FROM   CASHIER_SESSION_TRANSFER");
        _str_sb.AppendLine(" WHERE   CST_TRANSFER_ID = @pTransferId");

        using (SqlCommand _sql_command = new SqlCommand(_str_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pTransferId", SqlDbType.BigInt).Value = CashierSessionTransferId;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            // Only the first row is read; if no row matches, control drops to the final return
            // false.
            if (_sql_reader.Read())
            {
              // Ordinals follow the SELECT list: 0 source session, 1 target session, 2 status, 3
              // source operation, 4 target operation, 5 date, 6 XML. The transfer id is not
              // selected, so it is copied from the argument. A NULL in any non-nullable column
              // fails its cast, is caught by the general handler, and the method returns false.
              CashierSessionTransferInfo = new CashierSessionTransferInfo
              {
                SessionSourceId = (Int64)_sql_reader[0],
                SessionTargeId = (Int64)_sql_reader[1],
                Status = (CashierSessionTransferStatus)_sql_reader[2],
                OperationSourceId = (Int64)_sql_reader[3],
                OperationTargetId = _sql_reader.IsDBNull(4) ? null : (Int64?)_sql_reader[4],
                DateTime = _sql_reader.GetDateTime(5),
                DenominationDetailXML = (String)_sql_reader[6],
                DenominationDetail = XMLDictionary.XMLToSortedDictionary((String)_sql_reader[6]),
                CashierSessionTransferId = CashierSessionTransferId
              };
              return true;
            }
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    // PURPOSE: Gets the cashier session transfers by their Target Session Id and Status.
    //
    //  PARAMS:
    //      - INPUT: CashierSession
    //               Status
    //               Trx
    //
    //      - OUTPUT: List<CashierSessionTransferInfo>
    //
    // RETURNS:
    //      - Bool: True if the query is executed correctly.
    //              False otherwise.
    public Boolean DB_GetCashierSessionTransferListByTargetAndStatus(CashierSessionInfo CashierSession, CashierSessionTransferStatus Status, out List<CashierSessionTransferInfo> CashierSessionTransferList, SqlTransaction Trx)
    {
      // Stays null on failure. When the query runs but matches nothing, the method returns true
      // with an empty list, so callers can tell "none found" from "query failed".
      CashierSessionTransferList = null;
      List<CashierSessionTransferInfo> _cashier_session_transfer_list;
      _cashier_session_transfer_list = new List<CashierSessionTransferInfo>();

      try
      {
        StringBuilder _str_sb;
        _str_sb = new StringBuilder();
        _str_sb.AppendLine("SELECT   CST_TRANSFER_ID");
        _str_sb.AppendLine("       , CST_SESSION_SOURCE_ID");
        _str_sb.AppendLine("       , CST_SESSION_TARGET_ID");
        _str_sb.AppendLine("       , CST_STATUS");
        _str_sb.AppendLine("       , CST_OPERATION_SOURCE_ID");
        _str_sb.AppendLine("       , CST_OPERATION_TARGET_ID");
        _str_sb.AppendLine("       , CST_DATE");
        _str_sb.AppendLine("       , CST_DENOMINATION_DETAIL");
        _str_sb.AppendLine("  FROM   CASHIER_SESSION_TRANSFER");
        _str_sb.AppendLine(" WHERE   CST_SESSION_TARGET_ID = @pSessionTargetId");
        _str_sb.AppendLine("   AND   CST_STATUS = @pStatus");

        using (SqlCommand _sql_command = new SqlCommand(_str_sb.ToString(), Trx.Connection, Trx))
        {
          // Only CashierSessionId of the passed session is used, as the target session filter.
          _sql_command.Parameters.Add("@pSessionTargetId", SqlDbType.BigInt).Value = CashierSession.CashierSessionId;
          _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Status;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            // Ordinals are shifted by one compared with the by-id reader because CST_TRANSFER_ID
            // comes first: transfer id at 0, then source session at 1 through the XML at 7.
            while (_sql_reader.Read())
            {
              CashierSessionTransferInfo _cashier_session_transfer;
              _cashier_session_transfer = new CashierSessionTransferInfo
              {
                CashierSessionTransferId = (Int64)_sql_reader[0],
                SessionSourceId = (Int64)_sql_reader[1],
                SessionTargeId = (Int64)_sql_reader[2],
                Status = (CashierSessionTransferStatus)_sql_reader[3],
                OperationSourceId = (Int64)_sql_reader[4],
                OperationTargetId = _sql_reader.IsDBNull(5) ? null : (Int64?)_sql_reader[5],
                DateTime = _sql_reader.GetDateTime(6),
                DenominationDetailXML = (String)_sql_reader[7],
                DenominationDetail = XMLDictionary.XMLToSortedDictionary((String)_sql_reader[7])
              };

              _cashier_session_transfer_list.Add(_cashier_session_transfer);
            }

            // The list is published only after every row has been read and parsed. An exception
            // part-way through therefore leaves the out parameter null instead of exposing a
            // partial list.
            CashierSessionTransferList = _cashier_session_transfer_list;

            return true;
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    // PURPOSE: Sets the status for a Cashier Session Transfer.
    //
    //  PARAMS:
    //      - INPUT: CashierSessionTransferId
    //               Status
    //               Trx
    //
    // RETURNS:
    //      - Bool: True if the Cashier Session Transfer are updated correctly.
    //              False otherwise.
    public bool DB_SetCashierSessionTransferStatus(long CashierSessionTransferId, CashierSessionTransferStatus Status, SqlTransaction Trx)
    {
      // Changes only CST_STATUS, leaving all other columns of the row as they are, which makes it
      // lighter than DB_UpdateCashierSessionTransfer when just the status moves.
      try
      {
        StringBuilder _str_sb;
        _str_sb = new StringBuilder();
        _str_sb.AppendLine("    UPDATE   CASHIER_SESSION_TRANSFER");
        // The placeholder here is @Status, not @pStatus as in the other methods; the name in the
        // SQL text and in Parameters.Add must match exactly.
        _str_sb.AppendLine("       SET   CST_STATUS = @Status");
        _str_sb.AppendLine("     WHERE   CST_TRANSFER_ID = @pTransferId");

        using (SqlCommand _sql_command = new SqlCommand(_str_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@Status", SqlDbType.Int).Value = (Int32)Status;
          _sql_command.Parameters.Add("@pTransferId", SqlDbType.BigInt).Value = CashierSessionTransferId;

          // Returns true only for exactly one affected row. An unknown id gives 0 rows and false,
          // without any exception or log entry.
          return _sql_command.ExecuteNonQuery() == 1;
        }
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion Public Methods
  }
}

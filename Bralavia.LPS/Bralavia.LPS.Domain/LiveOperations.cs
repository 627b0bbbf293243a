/*
 * Reads and writes LIVE_OPERATIONS rows as LiveOperationDto objects with parameterized commands,
 * all built by NewCommand on the connection of the caller's SqlTransaction, so nothing here opens,
 * commits or rolls back anything. Add and Update share AddParameters for the column values, and
 * GetByCondition maps rows back through ReadOperation, whose NULL rules mirror the parameter
 * rules. Add stores OperationId as given and never computes one. GetNextOperationId supplies an
 * id, but its locks last only as long as the transaction, so the id is kept from being taken twice
 * only when both calls run in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.LPS.Domain.Dto;

namespace Bralavia.LPS.Domain
{
  // LiveOperations: the live operations of the local payment system, one row each in LIVE_OPERATIONS
  // (the LO_ columns the callers filter on: lo_operation_id, lo_operation_type, lo_operation_subtype,
  // lo_reference_id1, lo_voucher_id; the other LO_ columns carry the LiveOperationDto members of the
  // same name). Types and subtypes are stored by name. Rows are read oldest first (the callers reverse
  // the list to take the newest). Everything runs inside the caller's transaction.
  public class LiveOperations
  {
    /// <summary>
    /// Column list for GetByCondition only. ReadOperation looks columns up by name, so their order
    /// here does not matter, but every column it reads must be listed or the reader's indexer
    /// throws IndexOutOfRangeException.
    /// </summary>
    private const String SQL_COLUMNS = "   LO_OPERATION_SEQID, LO_OPERATION_ID, LO_DATETIME, LO_VENUE_ID, LO_OPERATION_TYPE, LO_OPERATION_SUBTYPE"
                                     + " , LO_REFERENCE_ID1, LO_REFERENCE_ID2, LO_TXT_DATA1, LO_TXT_DATA2, LO_XML_DATA1, LO_XML_DATA2"
                                     + " , LO_USER_ID, LO_CASHIER_TERMINAL_ID, LO_CASHIER_SESSION_ID, LO_VOUCHER_ID ";

    //------------------------------------------------------------------------------
    // PURPOSE: Inserts the operation; on success its new LO_OPERATION_SEQID is set on the DTO.
    //
    public bool Add(LiveOperationDto LiveOperation, IDbTransaction DbTransaction)
    {
      StringBuilder _sb;
      Object _obj;

      _sb = new StringBuilder();
      // LO_OPERATION_SEQID is not in the column list because the database assigns it.
      _sb.AppendLine(" INSERT INTO   LIVE_OPERATIONS                                                    ");
      _sb.AppendLine("             ( LO_OPERATION_ID, LO_DATETIME, LO_VENUE_ID, LO_OPERATION_TYPE        ");
      _sb.AppendLine("             , LO_OPERATION_SUBTYPE, LO_REFERENCE_ID1, LO_REFERENCE_ID2            ");
      _sb.AppendLine("             , LO_TXT_DATA1, LO_TXT_DATA2, LO_XML_DATA1, LO_XML_DATA2              ");
      _sb.AppendLine("             , LO_USER_ID, LO_CASHIER_TERMINAL_ID, LO_CASHIER_SESSION_ID, LO_VOUCHER_ID ) ");
      _sb.AppendLine("      VALUES ( @pOperationId, @pDateTime, @pVenueId, @pOperationType                ");
      _sb.AppendLine("             , @pOperationSubType, @pReferenceId1, @pReferenceId2                  ");
      _sb.AppendLine("             , @pTxtData1, @pTxtData2, @pXmlData1, @pXmlData2                      ");
      _sb.AppendLine("             , @pUserId, @pCashierTerminalId, @pCashierSessionId, @pVoucherId )    ");
      // The SELECT runs in the same batch right after the INSERT, and ExecuteScalar returns its
      // value because the INSERT yields no rows. SCOPE_IDENTITY gives the identity created in this
      // scope, so rows inserted by triggers do not change it. The CAST makes the value a bigint to
      // match OperationSeqid.
      _sb.AppendLine(" SELECT CAST(SCOPE_IDENTITY() AS BIGINT)                                           ");

      using (SqlCommand _cmd = NewCommand(_sb.ToString(), DbTransaction))
      {
        // Fills every @p parameter of the statement from the DTO; OperationSeqid is not among
        // them.
        AddParameters(_cmd, LiveOperation);
        _obj = _cmd.ExecuteScalar();
      }

      // An empty result comes back as null and a NULL identity as DBNull. Either way the method
      // returns false and the DTO keeps its previous OperationSeqid.
      if (_obj == null || _obj == DBNull.Value)
      {
        return false;
      }

      LiveOperation.OperationSeqid = Convert.ToInt64(_obj);

      return true;
    } // Add

    //------------------------------------------------------------------------------
    // PURPOSE: Rewrites the row of the operation's LO_OPERATION_SEQID; false when no row has it.
    //
    public bool Update(LiveOperationDto LiveOperation, IDbTransaction DbTransaction)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   LIVE_OPERATIONS                                ");
      _sb.AppendLine("    SET   LO_OPERATION_ID        = @pOperationId         ");
      _sb.AppendLine("        , LO_DATETIME            = @pDateTime            ");
      _sb.AppendLine("        , LO_VENUE_ID            = @pVenueId             ");
      _sb.AppendLine("        , LO_OPERATION_TYPE      = @pOperationType       ");
      _sb.AppendLine("        , LO_OPERATION_SUBTYPE   = @pOperationSubType    ");
      _sb.AppendLine("        , LO_REFERENCE_ID1       = @pReferenceId1        ");
      _sb.AppendLine("        , LO_REFERENCE_ID2       = @pReferenceId2        ");
      _sb.AppendLine("        , LO_TXT_DATA1           = @pTxtData1            ");
      _sb.AppendLine("        , LO_TXT_DATA2           = @pTxtData2            ");
      _sb.AppendLine("        , LO_XML_DATA1           = @pXmlData1            ");
      _sb.AppendLine("        , LO_XML_DATA2           = @pXmlData2            ");
      _sb.AppendLine("        , LO_USER_ID             = @pUserId              ");
      _sb.AppendLine("        , LO_CASHIER_TERMINAL_ID = @pCashierTerminalId   ");
      _sb.AppendLine("        , LO_CASHIER_SESSION_ID  = @pCashierSessionId    ");
      _sb.AppendLine("        , LO_VOUCHER_ID          = @pVoucherId           ");
      // Every column except the key is rewritten. Members the caller left at their defaults
      // therefore overwrite the stored values: 0 for numbers, NULL for null strings and for
      // DateTime.MinValue.
      _sb.AppendLine("  WHERE   LO_OPERATION_SEQID     = @pOperationSeqid      ");

      using (SqlCommand _cmd = NewCommand(_sb.ToString(), DbTransaction))
      {
        AddParameters(_cmd, LiveOperation);
        // The key is the one parameter the INSERT does not use, so it is added only here.
        _cmd.Parameters.Add("@pOperationSeqid", SqlDbType.BigInt).Value = LiveOperation.OperationSeqid;

        // Returns true only when exactly one row changed. A seqid that no row has gives false and
        // writes nothing.
        return _cmd.ExecuteNonQuery() == 1;
      }
    } // Update

    //------------------------------------------------------------------------------
    // PURPOSE: The operations matching the caller's condition on the LO_ columns, oldest first.
    //
    public List<LiveOperationDto> GetByCondition(string Condition, IDbTransaction DbTransaction)
    {
      List<LiveOperationDto> _list;

      _list = new List<LiveOperationDto>();

      // Condition is pasted into the WHERE clause as SQL text, not bound as a parameter. It must
      // therefore be a complete predicate over the LO_ columns with any literals already quoted.
      // For example, "LO_VOUCHER_ID = 17" returns that voucher's operations in ascending
      // LO_OPERATION_SEQID order. No match gives an empty list, never null.
      using (SqlCommand _cmd = NewCommand(" SELECT " + SQL_COLUMNS + " FROM LIVE_OPERATIONS WHERE " + Condition + " ORDER BY LO_OPERATION_SEQID ", DbTransaction))
      {
        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          while (_reader.Read())
          {
            // ReadOperation maps the current row, and the list keeps the reader's order.
            _list.Add(ReadOperation(_reader));
          }
        }
      }

      return _list;
    } // GetByCondition

    //------------------------------------------------------------------------------
    // PURPOSE: The operation id a new live operation takes: one above the highest LO_OPERATION_ID
    //          (1 on an empty table); the rows read are locked until the transaction ends.
    //
    public long GetNextOperationId(IDbTransaction DbTransaction)
    {
      // ISNULL turns the MAX of an empty table (NULL) into 0, so the first id is 1; when the
      // highest id is 41 the result is 42. UPDLOCK with HOLDLOCK keeps the read range locked until
      // the caller's transaction ends. A second transaction asking for the next id then waits, and
      // afterwards sees the row the first one inserted instead of reading the same 41.
      using (SqlCommand _cmd = NewCommand(" SELECT ISNULL(MAX(LO_OPERATION_ID), 0) + 1 FROM LIVE_OPERATIONS WITH (UPDLOCK, HOLDLOCK) ", DbTransaction))
      {
        // Because of ISNULL the scalar is always a number, so no DBNull check is needed here.
        return Convert.ToInt64(_cmd.ExecuteScalar());
      }
    } // GetNextOperationId

    //------------------------------------------------------------------------------
    // PURPOSE: The operation id of the newest HANDPAY operation of the given subtype stored for a
    //          handpay (LO_REFERENCE_ID1); 0 when there is none.
    //
    public long GetInsertedHandpayOperationId(long HandpayId, OperationSubType OperationSubType, IDbTransaction DbTransaction)
    {
      return GetInsertedOperationId(OperationType.HANDPAY, OperationSubType, HandpayId, DbTransaction);
    } // GetInsertedHandpayOperationId

    //------------------------------------------------------------------------------
    // PURPOSE: The operation id of the newest TITO operation of the given subtype stored for a ticket
    //          validation number (LO_REFERENCE_ID1); 0 when there is none.
    //
    public long GetInsertedTicketOperationId(long ValidationNumber, OperationSubType OperationSubType, IDbTransaction DbTransaction)
    {
      return GetInsertedOperationId(OperationType.TITO, OperationSubType, ValidationNumber, DbTransaction);
    } // GetInsertedTicketOperationId

    /// <summary>
    /// Shared lookup behind both public wrappers. The stored type and subtype are trimmed on both
    /// sides before they are compared with the enum names from ToString (for example TITO and
    /// Cancelled), so padding spaces in stored values do not prevent a match. TOP 1 with
    /// LO_OPERATION_SEQID descending picks the most recently inserted matching row.
    /// </summary>
    private static long GetInsertedOperationId(OperationType Type, OperationSubType SubType, long ReferenceId1, IDbTransaction DbTransaction)
    {
      StringBuilder _sb;
      Object _obj;

      _sb = new StringBuilder();
      _sb.AppendLine("   SELECT   TOP 1 LO_OPERATION_ID                            ");
      _sb.AppendLine("     FROM   LIVE_OPERATIONS                                  ");
      _sb.AppendLine("    WHERE   LO_REFERENCE_ID1 = @pReferenceId1                ");
      _sb.AppendLine("      AND   RTRIM(LTRIM(LO_OPERATION_TYPE)) = @pOperationType ");
      _sb.AppendLine("      AND   RTRIM(LTRIM(LO_OPERATION_SUBTYPE)) = @pOperationSubType ");
      _sb.AppendLine(" ORDER BY   LO_OPERATION_SEQID DESC                          ");

      using (SqlCommand _cmd = NewCommand(_sb.ToString(), DbTransaction))
      {
        _cmd.Parameters.Add("@pReferenceId1", SqlDbType.BigInt).Value = ReferenceId1;
        _cmd.Parameters.Add("@pOperationType", SqlDbType.NVarChar).Value = Type.ToString();
        _cmd.Parameters.Add("@pOperationSubType", SqlDbType.NVarChar).Value = SubType.ToString();
        _obj = _cmd.ExecuteScalar();
      }

      // ExecuteScalar gives null when no row matches and DBNull when the matched row's
      // LO_OPERATION_ID is NULL. Both become 0, so callers cannot tell these cases apart.
      return (_obj == null || _obj == DBNull.Value) ? 0 : Convert.ToInt64(_obj);
    } // GetInsertedOperationId

    private static void AddParameters(SqlCommand Cmd, LiveOperationDto LiveOperation)
    {
      Cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = LiveOperation.OperationId;
      // DateTime.MinValue stands for "no date" and is sent as NULL. It lies below the earliest
      // value SQL Server's datetime type can hold, so it could not be stored as is. ReadOperation
      // turns NULL back into MinValue.
      Cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = LiveOperation.DateTime == DateTime.MinValue ? (Object)DBNull.Value : LiveOperation.DateTime;
      Cmd.Parameters.Add("@pVenueId", SqlDbType.Int).Value = LiveOperation.VenueId;
      // A null string must become DBNull.Value, because a parameter whose Value is null is not
      // sent at all and the command then fails.
      Cmd.Parameters.Add("@pOperationType", SqlDbType.NVarChar).Value = (Object)LiveOperation.OperationType ?? DBNull.Value;
      Cmd.Parameters.Add("@pOperationSubType", SqlDbType.NVarChar).Value = (Object)LiveOperation.OperationSubType ?? DBNull.Value;
      // Numeric members have no null form: 0 is stored as 0, and ReadInt64 reads a NULL back as 0.
      Cmd.Parameters.Add("@pReferenceId1", SqlDbType.BigInt).Value = LiveOperation.ReferenceId1;
      Cmd.Parameters.Add("@pReferenceId2", SqlDbType.BigInt).Value = LiveOperation.ReferenceId2;
      Cmd.Parameters.Add("@pTxtData1", SqlDbType.NVarChar).Value = (Object)LiveOperation.TxtData1 ?? DBNull.Value;
      Cmd.Parameters.Add("@pTxtData2", SqlDbType.NVarChar).Value = (Object)LiveOperation.TxtData2 ?? DBNull.Value;
      Cmd.Parameters.Add("@pXmlData1", SqlDbType.NVarChar).Value = (Object)LiveOperation.XmlData1 ?? DBNull.Value;
      Cmd.Parameters.Add("@pXmlData2", SqlDbType.NVarChar).Value = (Object)LiveOperation.XmlData2 ?? DBNull.Value;
      Cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = LiveOperation.UserId;
      Cmd.Parameters.Add("@pCashierTerminalId", SqlDbType.Int).Value = LiveOperation.CashierTerminalId;
      Cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = LiveOperation.CashierSessionId;
      Cmd.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = LiveOperation.VoucherId;
    } // AddParameters

    private static LiveOperationDto ReadOperation(IDataRecord Reader)
    {
      LiveOperationDto _operation;

      _operation = new LiveOperationDto();
      _operation.OperationSeqid = ReadInt64(Reader, "LO_OPERATION_SEQID");
      _operation.OperationId = ReadInt64(Reader, "LO_OPERATION_ID");
      // This is the reverse of the MinValue rule in AddParameters, so a missing date survives a
      // read followed by an Update.
      _operation.DateTime = Reader["LO_DATETIME"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(Reader["LO_DATETIME"]);
      // Read as Int64 so that Convert accepts any integer column type, then narrowed to the int
      // member.
      _operation.VenueId = (Int32)ReadInt64(Reader, "LO_VENUE_ID");
      _operation.OperationType = ReadString(Reader, "LO_OPERATION_TYPE");
      _operation.OperationSubType = ReadString(Reader, "LO_OPERATION_SUBTYPE");
      _operation.ReferenceId1 = ReadInt64(Reader, "LO_REFERENCE_ID1");
      _operation.ReferenceId2 = ReadInt64(Reader, "LO_REFERENCE_ID2");
      _operation.TxtData1 = ReadString(Reader, "LO_TXT_DATA1");
      _operation.TxtData2 = ReadString(Reader, "LO_TXT_DATA2");
      _operation.XmlData1 = ReadString(Reader, "LO_XML_DATA1");
      _operation.XmlData2 = ReadString(Reader, "LO_XML_DATA2");
      _operation.UserId = (Int32)ReadInt64(Reader, "LO_USER_ID");
      _operation.CashierTerminalId = (Int32)ReadInt64(Reader, "LO_CASHIER_TERMINAL_ID");
      _operation.CashierSessionId = ReadInt64(Reader, "LO_CASHIER_SESSION_ID");
      _operation.VoucherId = ReadInt64(Reader, "LO_VOUCHER_ID");

      return _operation;
    } // ReadOperation

    private static long ReadInt64(IDataRecord Reader, String Column)
    {
      // A NULL column reads as 0, the same as a stored 0.
      return Reader[Column] == DBNull.Value ? 0 : Convert.ToInt64(Reader[Column]);
    } // ReadInt64

    private static String ReadString(IDataRecord Reader, String Column)
    {
      // NULL reads as null, which AddParameters writes back as NULL.
      return Reader[Column] == DBNull.Value ? null : Convert.ToString(Reader[Column]);
    } // ReadString

    private static SqlCommand NewCommand(String Sql, IDbTransaction DbTransaction)
    {
      SqlTransaction _trx;

      // The cast ties this class to SqlClient. A transaction from another provider throws
      // InvalidCastException, and a null transaction fails when _trx.Connection is read.
      _trx = (SqlTransaction)DbTransaction;

      // Building the command on the transaction's own connection, with the transaction attached,
      // puts every statement in the caller's unit of work.
      return new SqlCommand(Sql, _trx.Connection, _trx);
    } // NewCommand
  } // LiveOperations
}

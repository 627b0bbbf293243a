using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.LPS.Domain.Dto;

namespace Bralavia.LPS.Domain
{
  // LiveOperations: reads and writes the live operations of the local payment system (LIVE_OPERATIONS),
  // always inside the caller's transaction.
  public class LiveOperations
  {
    private const string SQL_COLUMNS =
        "  LO_OPERATION_ID, LO_TRANSACTION_ID, LO_DATETIME, LO_VENUE_ID, LO_OPERATION_TYPE, LO_OPERATION_SUBTYPE "
      + ", LO_REFERENCE_ID1, LO_REFERENCE_ID2, LO_TXT_DATA1, LO_TXT_DATA2, LO_XML_DATA1, LO_XML_DATA2 "
      + ", LO_USER_ID, LO_CASHIER_TERMINAL_ID, LO_CASHIER_SESSION_ID, LO_VOUCHER_ID ";

    //------------------------------------------------------------------------------
    // PURPOSE: Inserts a live operation; its LO_OPERATION_ID is the next one.
    //
    public bool Add(LiveOperationDto LiveOperation, IDbTransaction DbTransaction)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("INSERT INTO LIVE_OPERATIONS ( " + SQL_COLUMNS + " ) ");
      _sb.AppendLine("     SELECT ISNULL(MAX(LO_OPERATION_ID), 0) + 1, @pTransactionId, @pDateTime, @pVenueId, @pOperationType, @pOperationSubType ");
      _sb.AppendLine("          , @pReferenceId1, @pReferenceId2, @pTxtData1, @pTxtData2, @pXmlData1, @pXmlData2 ");
      _sb.AppendLine("          , @pUserId, @pCashierTerminalId, @pCashierSessionId, @pVoucherId ");
      _sb.AppendLine("       FROM LIVE_OPERATIONS WITH (UPDLOCK, HOLDLOCK) ");

      using (SqlCommand _cmd = NewCommand(_sb.ToString(), DbTransaction))
      {
        SetParameters(_cmd, LiveOperation);

        return _cmd.ExecuteNonQuery() == 1;
      }
    } // Add

    //------------------------------------------------------------------------------
    // PURPOSE: Rewrites a live operation, found by its LO_OPERATION_ID (OperationSeqid).
    //
    public bool Update(LiveOperationDto LiveOperation, IDbTransaction DbTransaction)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE   LIVE_OPERATIONS                                 ");
      _sb.AppendLine("   SET   LO_TRANSACTION_ID      = @pTransactionId        ");
      _sb.AppendLine("       , LO_DATETIME            = @pDateTime             ");
      _sb.AppendLine("       , LO_VENUE_ID            = @pVenueId              ");
      _sb.AppendLine("       , LO_OPERATION_TYPE      = @pOperationType        ");
      _sb.AppendLine("       , LO_OPERATION_SUBTYPE   = @pOperationSubType     ");
      _sb.AppendLine("       , LO_REFERENCE_ID1       = @pReferenceId1         ");
      _sb.AppendLine("       , LO_REFERENCE_ID2       = @pReferenceId2         ");
      _sb.AppendLine("       , LO_TXT_DATA1           = @pTxtData1             ");
      _sb.AppendLine("       , LO_TXT_DATA2           = @pTxtData2             ");
      _sb.AppendLine("       , LO_XML_DATA1           = @pXmlData1             ");
      _sb.AppendLine("       , LO_XML_DATA2           = @pXmlData2             ");
      _sb.AppendLine("       , LO_USER_ID             = @pUserId               ");
      _sb.AppendLine("       , LO_CASHIER_TERMINAL_ID = @pCashierTerminalId    ");
      _sb.AppendLine("       , LO_CASHIER_SESSION_ID  = @pCashierSessionId     ");
      _sb.AppendLine("       , LO_VOUCHER_ID          = @pVoucherId            ");
      _sb.AppendLine(" WHERE   LO_OPERATION_ID        = @pOperationId          ");

      using (SqlCommand _cmd = NewCommand(_sb.ToString(), DbTransaction))
      {
        SetParameters(_cmd, LiveOperation);
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = LiveOperation.OperationSeqid;

        return _cmd.ExecuteNonQuery() == 1;
      }
    } // Update

    //------------------------------------------------------------------------------
    // PURPOSE: The live operations that meet the condition (a WHERE clause on the LO_ columns), oldest first.
    //
    public List<LiveOperationDto> GetByCondition(string Condition, IDbTransaction DbTransaction)
    {
      List<LiveOperationDto> _list;

      _list = new List<LiveOperationDto>();

      using (SqlCommand _cmd = NewCommand("SELECT " + SQL_COLUMNS + " FROM LIVE_OPERATIONS WHERE " + Condition + " ORDER BY LO_OPERATION_ID", DbTransaction))
      {
        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          while (_reader.Read())
          {
            _list.Add(Read(_reader));
          }
        }
      }

      return _list;
    } // GetByCondition

    //------------------------------------------------------------------------------
    // PURPOSE: The id the next live operation takes.
    //
    public long GetNextOperationId(IDbTransaction DbTransaction)
    {
      using (SqlCommand _cmd = NewCommand("SELECT ISNULL(MAX(LO_OPERATION_ID), 0) + 1 FROM LIVE_OPERATIONS", DbTransaction))
      {
        return Convert.ToInt64(_cmd.ExecuteScalar());
      }
    } // GetNextOperationId

    //------------------------------------------------------------------------------
    // PURPOSE: The id of the last live operation of the handpay in that step, 0 when there is none.
    //
    public long GetInsertedHandpayOperationId(long HandpayId, OperationSubType OperationSubType, IDbTransaction DbTransaction)
    {
      return GetLastOperationId(OperationType.HANDPAY, OperationSubType, HandpayId, DbTransaction);
    } // GetInsertedHandpayOperationId

    //------------------------------------------------------------------------------
    // PURPOSE: The id of the last live operation of the ticket in that step, 0 when there is none.
    //
    public long GetInsertedTicketOperationId(long ValidationNumber, OperationSubType OperationSubType, IDbTransaction DbTransaction)
    {
      return GetLastOperationId(OperationType.TITO, OperationSubType, ValidationNumber, DbTransaction);
    } // GetInsertedTicketOperationId

    private long GetLastOperationId(OperationType OperationType, OperationSubType OperationSubType, long ReferenceId1, IDbTransaction DbTransaction)
    {
      StringBuilder _sb;
      Object _obj;

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT   TOP 1 LO_OPERATION_ID                        ");
      _sb.AppendLine("    FROM   LIVE_OPERATIONS                              ");
      _sb.AppendLine("   WHERE   LO_OPERATION_TYPE    = @pOperationType       ");
      _sb.AppendLine("     AND   LO_OPERATION_SUBTYPE = @pOperationSubType    ");
      _sb.AppendLine("     AND   LO_REFERENCE_ID1     = @pReferenceId1        ");
      _sb.AppendLine("ORDER BY   LO_OPERATION_ID DESC                         ");

      using (SqlCommand _cmd = NewCommand(_sb.ToString(), DbTransaction))
      {
        _cmd.Parameters.Add("@pOperationType", SqlDbType.NVarChar, 50).Value = OperationType.ToString();
        _cmd.Parameters.Add("@pOperationSubType", SqlDbType.NVarChar, 50).Value = OperationSubType.ToString();
        _cmd.Parameters.Add("@pReferenceId1", SqlDbType.BigInt).Value = ReferenceId1;
        _obj = _cmd.ExecuteScalar();
      }

      return (_obj == null || _obj == DBNull.Value) ? 0 : Convert.ToInt64(_obj);
    } // GetLastOperationId

    private static SqlCommand NewCommand(string Sql, IDbTransaction DbTransaction)
    {
      SqlTransaction _trx;

      _trx = (SqlTransaction)DbTransaction;

      return new SqlCommand(Sql, _trx.Connection, _trx);
    } // NewCommand

    private static void SetParameters(SqlCommand Cmd, LiveOperationDto LiveOperation)
    {
      Cmd.Parameters.Add("@pTransactionId", SqlDbType.BigInt).Value = LiveOperation.OperationId;
      Cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = LiveOperation.DateTime;
      Cmd.Parameters.Add("@pVenueId", SqlDbType.Int).Value = LiveOperation.VenueId;
      Cmd.Parameters.Add("@pOperationType", SqlDbType.NVarChar, 50).Value = (Object)LiveOperation.OperationType ?? DBNull.Value;
      Cmd.Parameters.Add("@pOperationSubType", SqlDbType.NVarChar, 50).Value = (Object)LiveOperation.OperationSubType ?? DBNull.Value;
      Cmd.Parameters.Add("@pReferenceId1", SqlDbType.BigInt).Value = LiveOperation.ReferenceId1;
      Cmd.Parameters.Add("@pReferenceId2", SqlDbType.BigInt).Value = LiveOperation.ReferenceId2;
      Cmd.Parameters.Add("@pTxtData1", SqlDbType.NVarChar, -1).Value = (Object)LiveOperation.TxtData1 ?? DBNull.Value;
      Cmd.Parameters.Add("@pTxtData2", SqlDbType.NVarChar, -1).Value = (Object)LiveOperation.TxtData2 ?? DBNull.Value;
      Cmd.Parameters.Add("@pXmlData1", SqlDbType.NVarChar, -1).Value = (Object)LiveOperation.XmlData1 ?? DBNull.Value;
      Cmd.Parameters.Add("@pXmlData2", SqlDbType.NVarChar, -1).Value = (Object)LiveOperation.XmlData2 ?? DBNull.Value;
      Cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = LiveOperation.UserId;
      Cmd.Parameters.Add("@pCashierTerminalId", SqlDbType.Int).Value = LiveOperation.CashierTerminalId;
      Cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = LiveOperation.CashierSessionId;
      Cmd.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = LiveOperation.VoucherId;
    } // SetParameters

    private static LiveOperationDto Read(SqlDataReader Reader)
    {
      return new LiveOperationDto
      {
        OperationSeqid = Convert.ToInt64(Reader["LO_OPERATION_ID"]),
        OperationId = Reader["LO_TRANSACTION_ID"] == DBNull.Value ? 0 : Convert.ToInt64(Reader["LO_TRANSACTION_ID"]),
        DateTime = Convert.ToDateTime(Reader["LO_DATETIME"]),
        VenueId = Reader["LO_VENUE_ID"] == DBNull.Value ? 0 : Convert.ToInt32(Reader["LO_VENUE_ID"]),
        OperationType = Reader["LO_OPERATION_TYPE"] as string,
        OperationSubType = Reader["LO_OPERATION_SUBTYPE"] as string,
        ReferenceId1 = Reader["LO_REFERENCE_ID1"] == DBNull.Value ? 0 : Convert.ToInt64(Reader["LO_REFERENCE_ID1"]),
        ReferenceId2 = Reader["LO_REFERENCE_ID2"] == DBNull.Value ? 0 : Convert.ToInt64(Reader["LO_REFERENCE_ID2"]),
        TxtData1 = Reader["LO_TXT_DATA1"] as string,
        TxtData2 = Reader["LO_TXT_DATA2"] as string,
        XmlData1 = Reader["LO_XML_DATA1"] as string,
        XmlData2 = Reader["LO_XML_DATA2"] as string,
        UserId = Reader["LO_USER_ID"] == DBNull.Value ? 0 : Convert.ToInt32(Reader["LO_USER_ID"]),
        CashierTerminalId = Reader["LO_CASHIER_TERMINAL_ID"] == DBNull.Value ? 0 : Convert.ToInt32(Reader["LO_CASHIER_TERMINAL_ID"]),
        CashierSessionId = Reader["LO_CASHIER_SESSION_ID"] == DBNull.Value ? 0 : Convert.ToInt64(Reader["LO_CASHIER_SESSION_ID"]),
        VoucherId = Reader["LO_VOUCHER_ID"] == DBNull.Value ? 0 : Convert.ToInt64(Reader["LO_VOUCHER_ID"])
      };
    } // Read
  } // LiveOperations
}

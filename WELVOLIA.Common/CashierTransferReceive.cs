/*
 * Represents an incoming cash transfer for a target cashier session and lets it be received. A
 * transfer is loaded by Id through DB_Read, either in a read-only transaction of its own or in a
 * caller's transaction. ReceiveTransfer calls the base Save, and DB_Update credits the target
 * session through ReceiveCreditFromCashierSession using the inherited kiosk fields.
 * GetPendingTransfers lists the PENDING transfers addressed to one session and builds one fully
 * loaded object per row.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Vouchers.Application.Services;
using Bralavia.Vouchers.Application;
using WELVOLIA.Common.Domain;
using WELVOLIA.Common.Domain.Repository;
using Bralavia.Buckets.Application.Interfaces.Buckets;
using Bralavia.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common
{
  public class CashierTransferReceive : CashierTransfer
  {
    #region "Constructors"

    public CashierTransferReceive() : base(false)
    {
    }

    /// <summary>
    /// Reads inside its own transaction, which is not committed. The DB_Read result is discarded,
    /// so a missing row leaves the fields unset.
    /// </summary>
    public CashierTransferReceive(Int64 TransferId) : base(false)
    {
      Id = TransferId;
      using (DB_TRX _db_trx = new DB_TRX())
      {
        DB_Read(_db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Reads within the caller's transaction and forwards the kiosk redemption flag to the base
    /// constructor; the other constructors pass false there.
    /// </summary>
    public CashierTransferReceive(Int64 TransferId, SqlTransaction SqlTrx, Boolean IsKioskRedemptionTransfer = false) : base(IsKioskRedemptionTransfer)
    {
      Id = TransferId;

      DB_Read(SqlTrx);
    }

    #endregion

    #region "Public Methods"

    /// <summary>
    /// SC_ReceiveTransfer (UI handled)-Receive the transfer pointed by the CurrencyTransfer.
    /// </summary>
    public Boolean ReceiveTransfer()
    {
      try
      {
        // Receiving is refused for an object the base considers new. A false result from Save, or
        // any exception, is reported as false, with exceptions logged.
        if (IsNew)
        {
          Log.Message("ReceiveTransfer(): Invalid transfer to receive.");

          return false;
        }

        return Save();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ReceiveTransfer

    /// <summary>
    /// Returns null, not an empty collection, when no transfer is pending or the query fails.
    /// </summary>
    public static Collection<CashierTransferReceive> GetPendingTransfers(Int64 IdCashierSession)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetPendingTransfersInternal(IdCashierSession, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Concept description.
    /// </summary>
    /// <returns>string</returns>
    public static String Concept()
    {
      // Gaming hall mode uses its own input resource text instead of the receive concept.
      if ( Misc.IsGamingHallModeEnabled() )
      {
          return Resource.String("STR_GH_TRANSFER_INPUT");
      }
      return Resource.String("STR_TRANSFER_RECEIVE_CONCEPT");  
    } // Concept

    #endregion

    #region "Privates methods"

    /// <summary>
    /// Builds CashierTransferInfo on first use, then credits the target session in the caller's
    /// transaction. The kiosk flag, operation code and cashier movement come from inherited fields,
    /// and the last argument is always false here.
    /// </summary>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      //Abstract method on base. If the method will be call in this class, the next code in necessary.
      if (this.CashierTransferInfo == null)
      {
        this.CashierTransferInfo = this.GetCashierSessionTransferInfo();
      }

      if (!ReceiveCreditFromCashierSession(TargetCashierSession, this.CashierTransferInfo, null, SqlTrx, IsKioskTransfer, KioskOperationCode, KioskCashierMovement, false))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// 'Converts' a string xml into a voucher.
    /// </summary>
    /// <param name="xml"></param>
    private void xmltovoucher(string xml)
    {

    }

    /// <summary>
    /// Loads the row for Id in the given transaction and returns false when no row matches. Any
    /// exception, from the casts or from the session lookups, is logged and also yields false.
    /// </summary>
    internal override bool DB_Read(SqlTransaction SqlTrx)
    {
      StringBuilder _txt;

      try
      {
        _txt = new StringBuilder();

        _txt.AppendLine(" SELECT   CST_TRANSFER_ID                   ");
        _txt.AppendLine("        , CST_SESSION_SOURCE_ID             ");
        _txt.AppendLine("        , CST_SESSION_TARGET_ID             ");
        _txt.AppendLine("        , CST_STATUS                        ");
        _txt.AppendLine("        , CST_OPERATION_SOURCE_ID           ");
        _txt.AppendLine("        , CST_OPERATION_TARGET_ID           ");
        _txt.AppendLine("        , CST_DATE                          ");
        _txt.AppendLine("        , CST_AMOUNT                        ");
        _txt.AppendLine("        , CST_DENOMINATION_DETAIL           ");
        _txt.AppendLine("   FROM   CASHIER_SESSION_TRANSFER          ");
        _txt.AppendLine("   WHERE  CST_TRANSFER_ID  =  @pTransferId  ");

        using (SqlCommand _command = new SqlCommand(_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _command.Parameters.Add("@pTransferId", SqlDbType.BigInt).Value = Id;

          using (SqlDataReader _reader = _command.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }
            IdSourceCashierSession      = (Int64)_reader["CST_SESSION_SOURCE_ID"];
            IdTargetCashierSession      = (Int64)_reader["CST_SESSION_TARGET_ID"];
            IdSourceCashierOperation    = (Int64)_reader["CST_OPERATION_SOURCE_ID"];
            // A NULL target operation is stored as 0; every other column is cast directly.
            IdTargetCashierOperation    = _reader["CST_OPERATION_TARGET_ID"].Equals(DBNull.Value) ? 0 : (Int64)_reader["CST_OPERATION_TARGET_ID"];
            Date                        = (DateTime)_reader["CST_DATE"];
            Amount                      = (Decimal)_reader["CST_AMOUNT"];
            State                       = (CashierSessionTransferStatus)_reader["CST_STATUS"];
            FillAmounts                 = XMLList.XMLToList<Domain.DTO.CurrencyDenomination>((String)_reader["CST_DENOMINATION_DETAIL"]);
          }
        }

        // Both sessions are fetched after the reader is closed, and each is marked as authorised
        // by the target session's user.
        SourceCashierSession          = GetOpenedCashierSessionById(IdSourceCashierSession, SqlTrx);
        TargetCashierSession          = GetOpenedCashierSessionById(IdTargetCashierSession, SqlTrx);

        SourceCashierSession.AuthorizedByUserId   = TargetCashierSession.UserId;
        SourceCashierSession.AuthorizedByUserName = TargetCashierSession.UserName;
        TargetCashierSession.AuthorizedByUserId   = TargetCashierSession.UserId;
        TargetCashierSession.AuthorizedByUserName = TargetCashierSession.UserName;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Warning(String.Format("DB_Read(): Error reading Cashier Session. TransferId: {0}", this.Id.ToString()));
        Log.Exception(_ex);
      }

      return false;
    } //DB_Read

    /// <summary>
    /// Read all pending transfers
    /// </summary>
    /// <param name="IdCashierSession"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static Collection<CashierTransferReceive> GetPendingTransfersInternal(Int64 IdCashierSession, SqlTransaction SqlTrx)
    {
      Collection<CashierTransferReceive> _pendingTransferCollection = null;
      CashierTransferReceive _transfer;

      try
      {
        StringBuilder _txt;
        SqlDataReader _reader;
        
        _pendingTransferCollection = null;
        _txt = new StringBuilder();

        // Only transfer ids are selected here; each object is then loaded in full by its own
        // constructor.
        _txt.AppendLine("  SELECT   CST_TRANSFER_ID                          ");
        _txt.AppendLine("    FROM   CASHIER_SESSION_TRANSFER                 ");
        _txt.AppendLine("   WHERE   CST_SESSION_TARGET_ID  = @pTargetSession ");
        _txt.AppendLine("     AND   CST_STATUS             = @pStatus        ");

        using (SqlCommand _sql_cmd = new SqlCommand(_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTargetSession", SqlDbType.BigInt).Value = IdCashierSession;
          // The status filter keeps only PENDING rows, so rows in any other status are left out.
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = CashierSessionTransferStatus.PENDING;

          using (_reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // The single-argument constructor opens a separate DB_TRX and reads the row again
              // while this reader stays open. Each pending transfer therefore costs one extra read
              // outside SqlTrx.
              _transfer = new CashierTransferReceive((Int64)_reader[0]);
              // The collection is created on the first row, so zero rows leave it null. For
              // example, two pending rows give a collection of two, and none give null.
              if (_pendingTransferCollection == null)
              {
                _pendingTransferCollection = new Collection<CashierTransferReceive>();
              }
              _pendingTransferCollection.Add(_transfer);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // After an exception the method returns whatever was collected before it, or null if
        // nothing was.
        Log.Exception(_ex);
        Log.Warning("Exception throw: Error reading pending transfer collection. CST_SESSION_TARGET_ID: " + IdCashierSession);
      }

      return _pendingTransferCollection;
    } // GetPendingTransfersInternal
    #endregion
    
  } // CashierTransferReceive
}

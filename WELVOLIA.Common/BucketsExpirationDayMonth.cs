/*
 * Expires the remaining value of customer buckets once a year, on a day and month stored per
 * bucket, using two tables. When a bucket's day-month moment, shifted by the closing time, has
 * passed, one transaction writes a control row for that day-month and year and a snapshot of each
 * positive customer balance into ACCOUNT_BUCKETS_EXPIRED_LIST. Each snapshot row is then expired,
 * given its movements and deleted in its own transaction, and the open control rows are finally
 * stamped with the execution time. Rows left from an earlier run are handled first, and when any
 * exist no new snapshot is taken in that call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Buckets.Application.Controllers.Interfaces;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface;
using Bralavia.Operations.Application.Controllers.Interfaces;
using WELVOLIA.Common.OperationsBusiness;

namespace WELVOLIA.Common
{
  public static class BucketsExpirationDayMonth
  {
    public static bool ProcessBucketsExpirationDayMonth()
    {
      int _expired_count;
      List<BucketDataResponseDto> _buckets_list = new List<BucketDataResponseDto>();

      // Clean previous ProcessBucketsExpiredList. This is necessary, if Was an error in ProcessBucketsExpiredList or Buckets.ProcessBucketsExpirationDayMonth triggered manually
      ProcessExpiredList("Pending expired records", out _expired_count);
      // Leftover rows end this call with true whether or not expiring them worked, so new
      // expirations are only generated by a later call that finds the list empty.
      if (_expired_count > 0) return true;

      // This fails on a business-layer failure or an exception; an empty bucket list passes and
      // simply generates nothing.
      if (!GetBucketList(_buckets_list))
      {
        Log.Error("Error in BucketsExpirationDayMonth.GetBucketList");
        return false;
      }

      if (!GenerateExpiratedList(_buckets_list)) return false;

      // The result of this pass is only logged inside ProcessExpiredList; rows it could not finish
      // stay in the list and are taken by the first step of the next call.
      ProcessExpiredList("New expired records", out _expired_count);
      return true;
    }

    /// <summary>
    /// Skips buckets whose day-month text cannot be turned into a moment and buckets whose moment
    /// is still ahead of WGDB.Now. The first bucket whose control row and snapshot cannot be
    /// written stops the loop with false, while buckets handled earlier in the loop keep their
    /// committed rows.
    /// </summary>
    private static bool GenerateExpiratedList(List<BucketDataResponseDto> BucketsList)
    {
      DateTime _date_expiration;
      string _day_month;
      // The closing hour and minute are added to every expiration moment; the calls pass 0 and the
      // ranges 0–23 and 0–59 for hour and minute.
      int _closetime_hh = GeneralParam.GetInt32("BralaviaGUI", "ClosingTime", 0, 0, 23);
      int _closetime_mm = GeneralParam.GetInt32("BralaviaGUI", "ClosingTimeMinutes", 0, 0, 59);
      foreach (BucketDataResponseDto _bucket_data in BucketsList)
      {
        if ( ! CalculateDateExpirationDayMonth(_bucket_data, _closetime_hh, _closetime_mm,
                                              out _day_month, out _date_expiration))
        {
          continue;
        }

        // The year comes from the current date, so a day-month later in the year than today is not
        // yet due; with closing 00:00, a bucket set to day 10 of month 5 becomes due at 00:00 on
        // day 11.
        if (WGDB.Now >= _date_expiration &&
            !GenerateBucketsExpiredList(_bucket_data.Id, _day_month, _date_expiration))
        {
          Log.Error("Error in BucketsExpirationDayMonth.GenerateBucketsExpiredList. " +
            "DayMonth: " + _day_month + " " +
            "Year: " + _date_expiration.Year);
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Expire the buckets in ACCOUNT_BUCKETS_EXPIRED_LIST and remove it to avoid duplicate execution if an error occurs
    /// </summary>
    private static bool ProcessExpiredList(String ErrorSubTitle, out int ExpiredCount)
  {
      // A read failure in GetBucketsExpiredList yields an empty table, which here looks the same
      // as nothing pending.
      DataTable _expired_buckets_list = GetBucketsExpiredList();
      // The count is set before processing, so the caller learns how many rows were pending even
      // when expiring them fails.
      ExpiredCount = _expired_buckets_list.Rows.Count;
      if (ExpiredCount > 0)
      {
        if (ProcessBucketsExpiredList(_expired_buckets_list))
        {
          // Stamping runs only when every row was expired and removed, and it reports failure when
          // no control row is left with an empty execution time.
          if (!SetExecutionBucketsExpiredControl())
          {
            Log.Error("Error in BucketsExpirationDayMonth.SetExecutionBucketsExpiredControl " + ErrorSubTitle);
            return false;
          }
        }
        else
        {
           Log.Error("Error in BucketsExpirationDayMonth.ProcessBucketsExpiredList " + ErrorSubTitle);
           return false;
        }
      }
    return true;
    }

    /// <summary>
    /// Expire the buckets in ACCOUNT_BUCKETS_EXPIRED_LIST and remove it to avoid duplicate execution if an error occurs
    /// </summary>
    private static bool ProcessBucketsExpiredList(DataTable ExpiredBucketsList)
    {
      Int64 _account_id;
      Int32 _count_deleted = 0;

      // Each row gets its own transaction, so one failing account does not undo the others. A row
      // is committed only when both the bucket update with its movements and the deletion from the
      // list succeed; otherwise the transaction is disposed without Commit and the row stays for a
      // later run.
      foreach (DataRow _dr in ExpiredBucketsList.Rows)
      {
        try
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            if (! ExpireCustomerBucket(_dr, _db_trx.SqlTransaction)) continue;

            Int64 _bucket_id = (Int64)_dr["ABEL_BUCKET_ID"];
            _account_id = (Int64)_dr["ABEL_ACCOUNT_ID"];

            if ( ! DeleteCustomerBucketFromExpiredList(_bucket_id, _account_id, _db_trx.SqlTransaction)) continue;

            _count_deleted++;
            _db_trx.Commit();
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }
      // True only when every row was committed: for example 5 rows with 1 failure commit 4 and
      // return false. An empty table returns true.
      return ExpiredBucketsList.Rows.Count == _count_deleted;
    }

    /// <summary>
    /// Turns a "day/month" text such as "31-12" or "31.12" into the expiration moment of the
    /// current year: the day itself plus closing time plus one day. For example, "31/12" with
    /// closing 06:30 gives Jan 1 of the current year at 06:30, as a moment past the year end moves
    /// back one year. Returns false on empty or unparsable input.
    /// </summary>
    private static bool CalculateDateExpirationDayMonth(BucketDataResponseDto BucketData, int ClosingTimeHH, int ClosingTimeMM,
                                                        out string DayMonth, out DateTime DateExpiration)
  {
      // DayMonth is also an output: the text with '-' and '.' turned into '/' is the key stored
      // with the control row, so '31-12' and '31/12' count as the same day-month.
      DayMonth = BucketData.ExpirationDate;
      // This default is only left behind on a false return, when the caller skips the bucket
      // anyway.
      DateExpiration = WGDB.Now;

      if (DayMonth != null && DayMonth != "")
      {
        DayMonth = DayMonth.Replace("-", "/");
        DayMonth = DayMonth.Replace(".", "/");
        int _index_divider = DayMonth.IndexOf("/");
        // A missing divider, a divider in the first position or a non-numeric part reaches the
        // logging branch; numbers outside the day and month ranges return false without a log.
        if (_index_divider > 0
        && int.TryParse(DayMonth.Substring(0, _index_divider), out int _day)
        && int.TryParse(DayMonth.Substring(_index_divider + 1), out int _month))
        {
          if (_month >= 1 && _month <= 12 && _day >= 1 && _day <= 31)
          {
            // A day past the end of the month makes the DateTime constructor throw, and the day is
            // lowered until it fits: '31/04' becomes day 30, and '30/02' becomes day 29 or 28
            // depending on the current year. The loop therefore ends by day 28 at the latest.
            while (_day > 0)
            {
              try
              {
                DateExpiration = new DateTime(WGDB.Now.Year, _month, _day);

                DateExpiration = DateExpiration.AddHours(ClosingTimeHH);
                DateExpiration = DateExpiration.AddMinutes(ClosingTimeMM);
                DateExpiration = DateExpiration.AddDays(1);
                if (DateExpiration.Year > WGDB.Now.Year)
                {
                  DateExpiration = DateExpiration.AddYears(-1);
                }
                return true;
              }
              catch
              {
                _day = _day - 1;
              }
            }
          }
        }
        else
        {
           Log.Error(String.Format("BucketsExpirationDayMonth.CalculateDateExpirationDayMonth. Invalid Bucket.ExpirationDate: {0} for Bucket: {1} - {2}",
             DayMonth, BucketData.Id, BucketData.Name));

        }
      }
      return false; 
    }

    /// <summary>
    /// Gets the buckets list from the DDBB
    /// </summary>
    private static bool GetBucketList(IList<BucketDataResponseDto> BucketsList)
    {
      if (BucketsList == null)
      {
        BucketsList = new List<BucketDataResponseDto>();
      }
      try
      {
        IOperationsController _operations_controller = InsertOperationFactory.GetOperationsController(Log.GetLogger());
        using (DB_TRX _db_trx = new DB_TRX())
        {
          IInsertOperationsFactory _operations_factory = new InsertOperationsFactory();
          IBucketsController _buckets_controller = new BucketsController(Log.GetLogger(), _operations_controller, _operations_factory);
          var _response = _buckets_controller.BucketsBusinessLogic.GetBucketDataList(_db_trx.SqlTransaction);
          if (_response.DataOut != null)
          {
            // Items are appended to the list the caller passed in. The result is the response's
            // Success flag, so a failed response may still have added items.
            foreach (BucketDataResponseDto _bucket in _response.DataOut)
            {
              BucketsList.Add(_bucket);
            }
          }
          return _response.Success;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("Error in BucketsExpirationDayMonth.GetBucketList: " + _ex.Message.ToString());
      }
      return false;
    }

    /// <summary>
    /// Writes the control row for bucket, day-month and year and the balance snapshot in one
    /// transaction. The control insert is guarded by IF NOT EXISTS, so for a bucket already handled
    /// for this day-month and year nothing is inserted, the snapshot is skipped and nothing is
    /// committed.
    /// </summary>
    private static bool GenerateBucketsExpiredList(Int64 BucketId, string DayMonth, DateTime DateExpiration)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (InsertBucketsExpiredControl(BucketId, DayMonth, DateExpiration.Year, _db_trx.SqlTransaction)
              && SetBucketsExpiredList(BucketId, _db_trx.SqlTransaction))
          {
            _db_trx.Commit();
            return true;
          }

          // Reaching this point without Commit still reports success; this is the usual outcome
          // when the control row already exists.
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Expires one snapshot row inside the caller's transaction. The buckets business layer updates
    /// the customer's bucket with the snapshotted value as a REMAINING_AMOUNT_EXPIRED operation,
    /// and the old and new values it returns feed the movements. A false status, a failed movement
    /// or an exception returns false, so the caller leaves the row uncommitted.
    /// </summary>
    private static bool ExpireCustomerBucket(DataRow DataRowExpiredBucket, SqlTransaction SqlTrx)
    {
      BucketId _bucket_id = (BucketId)(Int64)DataRowExpiredBucket["ABEL_BUCKET_ID"];
      Int64 _account_id = (Int64)DataRowExpiredBucket["ABEL_ACCOUNT_ID"];
      Decimal _value_to_expire = (Decimal)DataRowExpiredBucket["ABEL_VALUE_TO_EXPIRE"];

      try
      {
        IOperationsController _operations_controller = InsertOperationFactory.GetOperationsController(Log.GetLogger());
        IInsertOperationsFactory _operations_factory = new InsertOperationsFactory();
        IBucketsController _buckets_controller = new BucketsController(Log.GetLogger(), _operations_controller, _operations_factory);

        // GamingDay is today's opening date formatted as yyyyMMdd and parsed into one eight-digit
        // integer, that is year * 10000 + month * 100 + day.
        var responseFromUpdate = _buckets_controller.BucketsBusinessLogic.UpdateCustomerBucket(
            new UpdateCustomerBucketRequestDto()
            {
              AccountId = _account_id,
              BucketId = _bucket_id,
              InitialValue = null,
              Value = _value_to_expire,
              Operation = BucketOperation.REMAINING_AMOUNT_EXPIRED,
              UpdateCustomerBucketAmount = true,
              UpdateCustomerBucketByGamingDay = true,
              ParamBuckets = GeneralParam.GetBoolean("Buckets", "BRALAVIA-50229", false),
              GamingDay = Int32.Parse(WELVOLIA.CommonA.Misc.TodayOpening().ToString("yyyyMMdd")),
            }, SqlTrx);

        // Both values are read before the status check, but they are used only after Status is
        // true.
        var _old_value = responseFromUpdate.OldValue;
        var _new_value = responseFromUpdate.NewValue;

        if (!responseFromUpdate.Status)
        {
          return false;
        }

        if (!CreateExpiredBucketMovements(_bucket_id, _account_id, 0, _old_value, _new_value, _buckets_controller, SqlTrx))
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private static bool CreateExpiredBucketMovements(BucketId BucketId, Int64 AccountId,
                                                                Int64 OperationId,
                                                                Decimal OldValue, Decimal NewValue, IBucketsController BucketsForm,
                                                                SqlTransaction SqlTrx)
    {
      // The expired amount is the drop reported by the update; for example, old 150 and new 0 give
      // 150.
      Decimal _value_expired = OldValue - NewValue;

      // Movement types are laid out per bucket: the bucket id is added as an offset to
      // BucketExpired, so bucket 3 gives BucketExpired + 3. The cashier movement type below uses
      // the same offset from BUCKET_EXPIRED_0.
      MovementType _type_account = (MovementType)((Int16)MovementType.BucketExpired + Convert.ToInt16(BucketId));

      // On a center site only the account movement is written, without a cashier session.
      // Elsewhere the system cashier session is required and both account and cashier movements
      // are written, all through the caller's transaction, so any false here leaves the row
      // uncommitted.
      if (GeneralParam.GetBoolean("MultiSite", "IsCenter", false))
      {
        if (!BucketsForm.BucketsBusinessLogic.CreateAccountMovements(BucketsFactory.CreateMovementsFactory
            .CreateCreateAccountMovementsRequestDto(_type_account, OperationId, OldValue, 0, _value_expired, NewValue, AccountId), SqlTrx))
        {
          return false;
        }
      }
      else
      {
        CashierSessionInfo _cashier_info;
        _cashier_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
        if (_cashier_info == null) return false;

        if (!BucketsForm.BucketsBusinessLogic.CreateAccountMovements(BucketsFactory.CreateMovementsFactory
            .CreateCreateAccountMovementsRequestDto(_type_account, _cashier_info, OperationId, OldValue, 0, _value_expired, NewValue, AccountId), null, SqlTrx))
        {
          return false;
        }

        CASHIER_MOVEMENT _type_cashier = (CASHIER_MOVEMENT)(CASHIER_MOVEMENT.BUCKET_EXPIRED_0 + Convert.ToInt16(BucketId));

        if (!BucketsForm.BucketsBusinessLogic.CreateCashierMovements(BucketsFactory.CreateMovementsFactory
            .CreateCreateCashierMovementsRequestDto(_type_cashier, _cashier_info, OperationId, _value_expired, 0, ""), null, SqlTrx))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Reads the pending snapshot rows with a positive value, ordered by account and then bucket.
    /// The transaction is only used for the read and is never committed; an exception is logged,
    /// and the table is returned as it stands.
    /// </summary>
    private static DataTable GetBucketsExpiredList()
    {
      StringBuilder _str_bld;
      DataTable _dt_buckets_expired_list = new DataTable();

      try
      {
        _str_bld = new StringBuilder();
        _str_bld.AppendLine("SELECT   ABEL_ACCOUNT_ID               ");
        _str_bld.AppendLine("       , ABEL_BUCKET_ID                ");
        _str_bld.AppendLine("       , ABEL_VALUE_TO_EXPIRE          ");
        _str_bld.AppendLine("  FROM   ACCOUNT_BUCKETS_EXPIRED_LIST  ");
        _str_bld.AppendLine(" WHERE   ABEL_VALUE_TO_EXPIRE > 0      ");
        _str_bld.AppendLine("ORDER BY ABEL_ACCOUNT_ID               ");
        _str_bld.AppendLine("       , ABEL_BUCKET_ID                ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_str_bld.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataAdapter _sql_data_adapter = new SqlDataAdapter(_sql_command))
            {
              _sql_data_adapter.Fill(_dt_buckets_expired_list);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _dt_buckets_expired_list;
    }

    /// <summary>
    /// Snapshots, in one INSERT ... SELECT, each customer holding a positive value in the bucket,
    /// with that value as the amount to expire and the server time. A bucket with no such customers
    /// inserts nothing and still returns true.
    /// </summary>
    private static bool SetBucketsExpiredList(Int64 BucketId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _str_bld;

        _str_bld = new StringBuilder();

        _str_bld.AppendLine("   INSERT INTO   ACCOUNT_BUCKETS_EXPIRED_LIST   ");
        _str_bld.AppendLine("               (                                ");
        _str_bld.AppendLine("                 ABEL_BUCKET_ID                 ");
        _str_bld.AppendLine("               , ABEL_ACCOUNT_ID                ");
        _str_bld.AppendLine("               , ABEL_VALUE_TO_EXPIRE           ");
        _str_bld.AppendLine("               , ABEL_DATETIME                  ");
        _str_bld.AppendLine("               )                                ");
        _str_bld.AppendLine("        SELECT   CBU_BUCKET_ID                  ");
        _str_bld.AppendLine("               , CBU_CUSTOMER_ID                ");
        _str_bld.AppendLine("               , CBU_VALUE                      ");
        _str_bld.AppendLine("               , GETDATE()                      ");
        _str_bld.AppendLine("          FROM   CUSTOMER_BUCKET                ");
        _str_bld.AppendLine("         WHERE   CBU_BUCKET_ID = @pBucketId     ");
        _str_bld.AppendLine("           AND   CBU_VALUE > 0                  ");

        using (SqlCommand _sql_command = new SqlCommand(_str_bld.ToString(),
                                                        SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = BucketId;

          _sql_command.ExecuteNonQuery();
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false; 
    }

    private static bool DeleteCustomerBucketFromExpiredList(Int64 BucketId, Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _str_bld;

        _str_bld = new StringBuilder();
        _str_bld.AppendLine(" DELETE FROM  ACCOUNT_BUCKETS_EXPIRED_LIST   ");
        _str_bld.AppendLine("       WHERE  ABEL_BUCKET_ID = @pBucketId    ");
        _str_bld.AppendLine("         AND  ABEL_ACCOUNT_ID = @pAccountId  ");

        using (SqlCommand _sql_command = new SqlCommand(_str_bld.ToString(),
                                                        SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = BucketId;
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // Success needs exactly one deleted row. No match, or two rows for the same account and
          // bucket, returns false, and the caller then leaves its transaction uncommitted.
          if (_sql_command.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false; 
    }
    
    private static bool InsertBucketsExpiredControl(Int64 BucketID, string DayMonth, int Year, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _str_bld;

        _str_bld = new StringBuilder();

        _str_bld.AppendLine(" IF NOT EXISTS ( SELECT   1                               ");
        _str_bld.AppendLine("                   FROM   ACCOUNT_BUCKETS_EXPIRED_CONTROL ");
        _str_bld.AppendLine("                  WHERE   ABEC_BUCKET_ID = @pBucketID     ");
        _str_bld.AppendLine("                    AND   ABEC_DAY_MONTH = @pDayMonth     ");
        _str_bld.AppendLine("                    AND   ABEC_YEAR      = @pYear )       ");
        _str_bld.AppendLine(" BEGIN                                                    ");
        _str_bld.AppendLine("   INSERT INTO   ACCOUNT_BUCKETS_EXPIRED_CONTROL          ");
        _str_bld.AppendLine("               (                                          ");
        _str_bld.AppendLine("                 ABEC_BUCKET_ID                           ");
        _str_bld.AppendLine("               , ABEC_DAY_MONTH                           ");
        _str_bld.AppendLine("               , ABEC_YEAR                                ");
        _str_bld.AppendLine("               )                                          ");
        _str_bld.AppendLine("        VALUES                                            ");
        _str_bld.AppendLine("               (                                          ");
        _str_bld.AppendLine("                 @pBucketID                               ");
        _str_bld.AppendLine("               , @pDayMonth                               ");
        _str_bld.AppendLine("               , @pYear                                   ");
        _str_bld.AppendLine("               )                                          ");
        _str_bld.AppendLine(" END                                                      ");

        using (SqlCommand _sql_command = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pBucketID", SqlDbType.Int).Value = BucketID;
          // Size 5 fits the '/'-separated day-month text, such as '31/12'.
          _sql_command.Parameters.Add("@pDayMonth", SqlDbType.NVarChar, 5).Value = DayMonth;
          _sql_command.Parameters.Add("@pYear", SqlDbType.Int).Value = Year;

          // The count is 1 only when the INSERT ran. When the row already exists no insert runs,
          // and the resulting false stops the snapshot from being taken.
          if (_sql_command.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Stamps each control row that still has no execution time with the server time, in its own
    /// transaction. Commit and true happen only when at least one row changed, so with no open
    /// control rows the result is false.
    /// </summary>
    private static bool SetExecutionBucketsExpiredControl()
    {
      try
      {
        StringBuilder _str_bld;

        _str_bld = new StringBuilder();  
        _str_bld.AppendLine(" UPDATE   ACCOUNT_BUCKETS_EXPIRED_CONTROL ");   
        _str_bld.AppendLine("    SET   ABEC_EXECUTION = GETDATE()      ");   
        _str_bld.AppendLine("  WHERE   ABEC_EXECUTION IS NULL          ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_str_bld.ToString(),
                                                          _db_trx.SqlTransaction.Connection,
                                                          _db_trx.SqlTransaction))
          {
            if (_sql_command.ExecuteNonQuery() > 0)
            {
              _db_trx.Commit();
              return true;
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
  }
}

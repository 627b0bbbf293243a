/*
 * Manages customer bucket balances and the rules around them: fixed permission tables,
 * profile-based permissions and grant limits, device visibility bit fields, cleanup of empty
 * balances, and expiry of balances after their bucket's inactivity period. Expiry reads up to
 * MAX_RECORDS_TO_EXPIRE candidate rows, through the manual or automatic query chosen by the
 * loyalty study period. It then zeroes each row through BucketsUpdate and records operations and
 * movements, one transaction per row. Profile data flows from GetBucketsByProfile into
 * GetBucketByProfile, which feeds the profile overload of GetProperties and IsBucketLimitExceeded.
 * Database methods either open their own DB_TRX or run inside the caller's SqlTransaction;
 * failures are logged or swallowed and reported as false.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Data;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.ExpiredInactivity;
using WELVOLIA.Common.Jackpot;
using System.Collections.Generic;
using WELVOLIA.Common.Cashdesk.DevolutionPrize;
using WELVOLIA.Common.TITA;
using WELVOLIA.Common.MultiPromos;
using WELVOLIA.Common.Osc;
using WELVOLIA.Common.Runners;
using WELVOLIA.Common.CommonJackpotManager;
using WELVOLIA.CommonA;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using BucketId = Bralavia.Constants.Legacy.Buckets.BucketId;
using BucketType = Bralavia.Constants.Legacy.Buckets.BucketType;
using BucketUnits = Bralavia.Constants.Legacy.Buckets.BucketUnits;
using BucketVisibility = Bralavia.Constants.Legacy.Buckets.BucketVisibility;
using BucketOperation = Bralavia.Constants.Legacy.Buckets.BucketOperation;
using PROMOTION_TYPE = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE;

namespace WELVOLIA.Common
{
  public static partial class Buckets
  {
    /// <summary>
    /// Upper bound on the rows fetched by each ReadBucketsToExpire query, so one
    /// BucketsExpirationByInactivityDays call expires at most this many balances; rows beyond it
    /// wait for later calls.
    /// </summary>
    public const Int32 MAX_RECORDS_TO_EXPIRE = 500;
    /// <summary>
    /// Default bit field used by SetDeviceVisibility when the stored value is zero: bits 3 to 31
    /// are set and the three lowest bits are clear.
    /// </summary>
    public const UInt64 BaseBitFieldValue = 0xFFFFFFF8;

    /// <summary>
    /// Maps a bucket type to its unit. Redemption and ranking level types, including the
    /// discretional and generated ones, count in points. Credit types and any other value, listed
    /// or not, count as money.
    /// </summary>
    public static BucketUnits GetBucketUnits (BucketType Type)
    {
      switch (Type)
      {
        case BucketType.CompRedemption:
        case BucketType.Redemption:
        case BucketType.RankingLevelPoints:
          return BucketUnits.Point;

        case BucketType.CompCreditNR:
        case BucketType.CreditNR:
          return BucketUnits.Money;

        case BucketType.RankingLevelPoints_Discretional:
          return BucketUnits.Point;

        case BucketType.RankingLevelPoints_Generated:
          return BucketUnits.Point;

        case BucketType.CompCreditRE:
        case BucketType.CreditRE:
          return BucketUnits.Money;

        default:
          return BucketUnits.Money;
      }
    }

    /// <summary>
    /// True only when every bit of the device mask is also set in the stored value; for a
    /// single-bit mask this is a plain bit test. Example: stored 0xFFFFFFF8 with a mask of 4 gives
    /// 4 &amp; 0xFFFFFFF8 = 0, so the device reads as not visible.
    /// </summary>
    public static Boolean ReadDeviceVisibility (Int64 DatabaseValue, BucketVisibility Device)
    {
      return (((Int32) Device & DatabaseValue) == (Int32) Device);
    }

    /// <summary>
    /// Returns a new bit field with the device bits set or cleared. The base is passed by value, so
    /// the caller must store the result. A zero base is first replaced by BaseBitFieldValue.
    /// Example: base 0, mask 1, Status true gives 0xFFFFFFF8 | 1 = 0xFFFFFFF9. Base 0x0F, mask 1,
    /// Status false gives 0x0E.
    /// </summary>
    public static UInt64 SetDeviceVisibility (UInt64 BaseValue, BucketVisibility Device, Boolean Status)
    {
      UInt64 _new_value = BaseValue;

      if (BaseValue == 0)
      {
        BaseValue = BaseBitFieldValue;
      }

      // With Status false the device bits are cleared from the base (or from the default when the
      // base was zero).
      if (Status)
      {
        // Setting ORs the device bits into the base and leaves all other bits as they were.
        _new_value = BaseValue |= ((UInt32) Device);
      }
      else
      {
        _new_value = BaseValue & ~((UInt64)(UInt32) Device);
      }

      return _new_value;
    }

    /// <summary>
    /// Returns the fixed permission table for a bucket id, without regard to any profile. Ids
    /// without a case get the Bucket_Properties object as its constructor leaves it. Only
    /// RedemptionPoints, RankingLevelPoints and RankingLevelPoints_Discretional cannot be disabled.
    /// RankingLevelPoints and RankingLevelPoints_Generated allow no manual add, set or subtract.
    /// Only RankingLevelPoints_Discretional lets the cashier set a value.
    /// </summary>
    public static Bucket_Properties GetProperties (BucketId IdBucket)
    {
      Bucket_Properties _properties = new Bucket_Properties();

      switch (IdBucket)
      {
        // Redemption points allow every GUI adjustment, but the cashier may only add or subtract.
        // The promo cases below repeat this pattern, except that they can be disabled.
        case BucketId.RedemptionPoints:
          _properties.can_disable = false;

          _properties.gui_can_add = true;
          _properties.gui_can_set = true;
          _properties.gui_can_sub = true;

          _properties.cashier_can_add = true;
          _properties.cashier_can_set = false;
          _properties.cashier_can_sub = true;

          _properties.visible_sellevan_enabled = false;
          _properties.visible_promobox_enabled = false;

          _properties.gui_expiration_can_enabled = true;

          break;
        // Ranking level points are read-only here: no add, set or subtract from the GUI or the
        // cashier, no disabling and no expiration setting.
        case BucketId.RankingLevelPoints:
          _properties.can_disable = false;

          _properties.gui_can_add = false;
          _properties.gui_can_set = false;
          _properties.gui_can_sub = false;

          _properties.cashier_can_add = false;
          _properties.cashier_can_set = false;
          _properties.cashier_can_sub = false;

          _properties.visible_sellevan_enabled = false;
          _properties.visible_promobox_enabled = false;

          _properties.gui_expiration_can_enabled = false;

          break;
        case BucketId.PromoRedimible:
          _properties.can_disable = true;

          _properties.gui_can_add = true;
          _properties.gui_can_set = true;
          _properties.gui_can_sub = true;

          _properties.cashier_can_add = true;
          _properties.cashier_can_set = false;
          _properties.cashier_can_sub = true;

          _properties.visible_sellevan_enabled = false;
          _properties.visible_promobox_enabled = false;

          _properties.gui_expiration_can_enabled = true;

          break;
        case BucketId.PromoNoRedimible:
          _properties.can_disable = true;

          _properties.gui_can_add = true;
          _properties.gui_can_set = true;
          _properties.gui_can_sub = true;

          _properties.cashier_can_add = true;
          _properties.cashier_can_set = false;
          _properties.cashier_can_sub = true;

          _properties.visible_sellevan_enabled = false;
          _properties.visible_promobox_enabled = false;

          _properties.gui_expiration_can_enabled = true;

          break;
        case BucketId.CompPromoRedimible:
          _properties.can_disable = true;

          _properties.gui_can_add = true;
          _properties.gui_can_set = true;
          _properties.gui_can_sub = true;

          _properties.cashier_can_add = true;
          _properties.cashier_can_set = false;
          _properties.cashier_can_sub = true;

          _properties.visible_sellevan_enabled = false;
          _properties.visible_promobox_enabled = false;

          _properties.gui_expiration_can_enabled = true;

          break;
        case BucketId.CompPromoNoRedimible:
          _properties.can_disable = true;

          _properties.gui_can_add = true;
          _properties.gui_can_set = true;
          _properties.gui_can_sub = true;

          _properties.cashier_can_add = true;
          _properties.cashier_can_set = false;
          _properties.cashier_can_sub = true;

          _properties.visible_sellevan_enabled = false;
          _properties.visible_promobox_enabled = false;

          _properties.gui_expiration_can_enabled = true;

          break;
        case BucketId.CompPromoGenerated:
          _properties.can_disable = true;

          _properties.gui_can_add = true;
          _properties.gui_can_set = true;
          _properties.gui_can_sub = true;

          _properties.cashier_can_add = true;
          _properties.cashier_can_set = false;
          _properties.cashier_can_sub = true;

          _properties.visible_sellevan_enabled = false;
          _properties.visible_promobox_enabled = false;

          _properties.gui_expiration_can_enabled = true;

          break;
        // Discretional ranking points are the one bucket in this table whose value the cashier may
        // set directly.
        case BucketId.RankingLevelPoints_Discretional:
          _properties.can_disable = false;

          _properties.gui_can_add = true;
          _properties.gui_can_set = true;
          _properties.gui_can_sub = true;

          _properties.cashier_can_add = true;
          _properties.cashier_can_set = true;
          _properties.cashier_can_sub = true;

          _properties.visible_sellevan_enabled = false;
          _properties.visible_promobox_enabled = false;

          _properties.gui_expiration_can_enabled = true;

          break;
        // Generated ranking points can be disabled and given an expiration, but they are never
        // adjusted by hand.
        case BucketId.RankingLevelPoints_Generated:
          _properties.can_disable = true;

          _properties.gui_can_add = false;
          _properties.gui_can_set = false;
          _properties.gui_can_sub = false;

          _properties.cashier_can_add = false;
          _properties.cashier_can_set = false;
          _properties.cashier_can_sub = false;

          _properties.visible_sellevan_enabled = false;
          _properties.visible_promobox_enabled = false;

          _properties.gui_expiration_can_enabled = true;

          break;
      }

      return _properties;
    } // GetProperties

    /// <summary>
    /// Profile-aware variant. Add, set and subtract permissions come from the profile's
    /// BUCKET_LIMITS_PROFILE row and apply equally to GUI and cashier. The switch then forces the
    /// per-bucket rules that a profile cannot override. The profile record goes back in
    /// bucket_profile so callers can read its limits. Buckets not named in the switch keep
    /// can_disable and gui_expiration_can_enabled as the new object has them.
    /// </summary>
    public static Bucket_Properties GetProperties (BucketId IdBucket, Int64 ProfileId)
    {
      BucketProfile _bucket;
      Bucket_Properties _properties = new Bucket_Properties();

      // GetBucketByProfile queries all buckets for the profile on each call and never returns
      // null. For ids its list omits, it returns a newly built BucketProfile.
      _bucket = Buckets.GetBucketByProfile(IdBucket, ProfileId);

      _properties.gui_can_add = _bucket.PermissionAdd;
      _properties.gui_can_set = _bucket.PermissionSet;
      _properties.gui_can_sub = _bucket.PermissionSubtract;

      _properties.cashier_can_add = _bucket.PermissionAdd;
      _properties.cashier_can_set = _bucket.PermissionSet;
      _properties.cashier_can_sub = _bucket.PermissionSubtract;

      _properties.visible_sellevan_enabled = false;
      _properties.visible_promobox_enabled = false;

      _properties.bucket_profile = _bucket;

      switch (IdBucket)
      {
        case BucketId.RedemptionPoints:
        case BucketId.RankingLevelPoints_Discretional:
          _properties.can_disable = false;
          _properties.gui_expiration_can_enabled = true;
          break;

        // Generated ranking points ignore the profile: every manual operation copied from it above
        // is switched off here.
        case BucketId.RankingLevelPoints_Generated:
          _properties.gui_can_add = false;
          _properties.gui_can_set = false;
          _properties.gui_can_sub = false;

          _properties.cashier_can_add = false;
          _properties.cashier_can_set = false;
          _properties.cashier_can_sub = false;

          _properties.can_disable = true;
          _properties.gui_expiration_can_enabled = true;
          break;

        // RankingLevelPoints keeps the profile's add, set and subtract permissions; only disabling
        // and expiration are locked.
        case BucketId.RankingLevelPoints:
          _properties.can_disable = false;
          _properties.gui_expiration_can_enabled = false;
          break;
      }

      return _properties;
    }

    #region Expirate

    /// <summary>
    /// Deletes the empty customer buckets whose accounts have had no activity in the last 10 minutes, once per opening day
    /// </summary>
    /// <param name="mDailyBucketsEmpty"></param>
    /// <returns></returns>
    public static Boolean BucketsEmpty(ref DateTime mDailyBucketsEmpty)
    {
      StringBuilder _sb;
      DateTime _current_date;

      // The ref date works as a once-per-opening-day latch. When it is at or past today's opening,
      // the delete is skipped and true is returned without touching the database.
      _current_date = Misc.TodayOpening();
      if (mDailyBucketsEmpty >= _current_date)
      {
        return true;
      }
      _sb = new StringBuilder();

      // Removes zero or null balances unless the owning account's last activity is within the
      // last ten minutes. Rows with no matching account are removed as well.
      _sb.AppendLine("DELETE FROM CUSTOMER_BUCKET                                               ");
      _sb.AppendLine(" WHERE ISNULL(CBU_VALUE, 0) = 0                                           ");
      _sb.AppendLine("   AND NOT EXISTS (SELECT 1 FROM ACCOUNTS                                 ");
      _sb.AppendLine("                    WHERE AC_ACCOUNT_ID = CBU_CUSTOMER_ID                 ");
      _sb.AppendLine("                      AND AC_LAST_ACTIVITY >= DATEADD(MI, -10, GETDATE())) ");

      try
      {
        // The delete runs in its own transaction, which is committed before the latch moves.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction);

          _cmd.ExecuteNonQuery();

          _db_trx.Commit();
        }

        // The latch advances only after a successful commit, so any failure keeps the old date and
        // the next call retries the delete.
        mDailyBucketsEmpty = _current_date;

        return true;
      }
      catch (Exception)
      {
      }

      // Reached only when an exception was thrown; the exception is discarded without logging and
      // the latch is unchanged.
      return false;
    } // BucketsEmpty

    /// <summary>
    /// Buckets Setting to Zero, in batches of RECORDS_TO_EXPIRE.
    /// </summary>
    /// <returns></returns>
    public static Boolean BatchBucketsEmpty()
    {
      Int32 _records_to_expire;
      Int32 _sleep_time;
      StringBuilder _sb;

      // Each pass deletes at most 3500 zero or null balances in its own transaction. Unlike
      // BucketsEmpty, there is no account activity check and no once-per-day latch.
      _records_to_expire = 3500;
      _sleep_time = 2000;
      _sb = new StringBuilder();

      _sb.AppendLine("     DELETE TOP(" + _records_to_expire.ToString() + ") FROM CUSTOMER_BUCKET ");
      _sb.AppendLine("     WHERE ISNULL(CBU_VALUE, 0) = 0;                               ");

      try
      {
        Boolean _finalize;

        _finalize = true;

        // Loops until a pass deletes no rows. The two-second pause follows every pass, including
        // the final empty one, so even a table with nothing to delete takes at least two seconds.
        while (_finalize)
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _finalize = _cmd.ExecuteNonQuery() > 0;
              _db_trx.Commit();
            }
          }

          System.Threading.Thread.Sleep(_sleep_time);
        }

        return true;
      }
      catch (Exception)
      {
      }

      // An exception in any pass ends the loop with false and is not logged; passes already
      // committed stay deleted.
      return false;

    } // BatchBucketsEmpty

    /// <summary>
    /// Delete buckets set to 0. The only buckets that are at 0 with customer_id 0 must be removed
    /// WARNING: Do not use this function in ExpireAccount
    /// </summary>
    public static Boolean BucketsCustomerIdEmpty()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Deletes every row with customer id 0, whatever its CBU_VALUE, in a single committed
      // transaction.
      _sb.AppendLine("   DELETE  FROM CUSTOMER_BUCKET ");
      _sb.AppendLine("    WHERE  CBU_CUSTOMER_ID = 0  ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.ExecuteNonQuery();
          }

          _db_trx.Commit();
        }

        return true;
      }
      catch (Exception)
      {
      }

      // Exceptions are discarded without logging and reported as false.
      return false;
    } // BucketsCustomerIdEmpty

    /// <summary>
    /// Reads the expired inactivity days according the manual study period (or the classic one).
    /// </summary>
    /// <param name="DtCustomerBucketsToExpire"></param>
    /// <returns></returns>
    private static Boolean ReadBucketsToExpireManual(out DataTable DtCustomerBucketsToExpire)
    {
      // The out table is created before the query, so callers get an empty, non-null table even
      // when the query fails and false is returned.
      DtCustomerBucketsToExpire = new DataTable("CUSTOMER_BUCKET");

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        // Selects positive balances of buckets with a positive expiration setting whose last
        // update is more day boundaries old than that setting. Example: bu_expiration_days 30 with
        // cbu_updated 31 days ago gives DATEDIFF 31 > 30, so the row is selected; at exactly 30 it
        // is not. Bucket ids 2, 8 and 9 are excluded in this manual variant only. Ordering by
        // customer keeps each customer's rows adjacent, which lets ProcessBucketsToExpire share
        // one operation per customer.
        _sb.AppendFormat(" SELECT   TOP {0}  c.CBU_BUCKET_ID                  ", MAX_RECORDS_TO_EXPIRE);
        _sb.AppendLine("      ,   c.CBU_CUSTOMER_ID                                                   ");
        _sb.AppendLine("      ,   c.CBU_VALUE                                                         ");
        _sb.AppendLine("   FROM   CUSTOMER_BUCKET c                                                   ");
        _sb.AppendLine("   JOIN   BUCKETS b on b.bu_bucket_id = c.cbu_bucket_id                       ");
        _sb.AppendLine("  WHERE   (ISNULL(b.bu_expiration_days, 0) > 0)                               ");
        _sb.AppendLine("	  AND   (DATEDIFF(DAY, c.cbu_updated, GETDATE()) > b.bu_expiration_days)  ");
        _sb.AppendLine("	  AND   (ISNULL(c.cbu_value, 0) > 0)                                      ");
        _sb.AppendLine("	  AND   (c.cbu_bucket_id  NOT IN (2,8,9))                                 ");
        _sb.AppendLine(" ORDER BY c.CBU_CUSTOMER_ID, c.CBU_BUCKET_ID                                  ");

        // The transaction is used only to read and is disposed without Commit.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _sql_da.Fill(DtCustomerBucketsToExpire);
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
    } // ReadBucketsToExpireManual

    /// <summary>
    /// Reads the expired inactivity days according automatic loyalty period (or the classic one).
    /// </summary>
    /// <param name="DtCustomerBucketsToExpire"></param>
    /// <returns></returns>
    private static Boolean ReadBucketsToExpireAutomatic(out DataTable DtCustomerBucketsToExpire)
    {
      DtCustomerBucketsToExpire = new DataTable("CUSTOMER_BUCKET");

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        // Same as the manual query but with no bucket ids excluded, so every bucket with a
        // positive expiration setting is a candidate.
        _sb.AppendFormat(" SELECT   TOP {0}  c.CBU_BUCKET_ID                  ", MAX_RECORDS_TO_EXPIRE);
        _sb.AppendLine("      ,   c.CBU_CUSTOMER_ID                                                   ");
        _sb.AppendLine("      ,   c.CBU_VALUE                                                         ");
        _sb.AppendLine("   FROM   CUSTOMER_BUCKET c                                                   ");
        _sb.AppendLine("   JOIN   BUCKETS b on b.bu_bucket_id = c.cbu_bucket_id                       ");
        _sb.AppendLine("  WHERE   (ISNULL(b.bu_expiration_days, 0) > 0)                               ");
        _sb.AppendLine("	  AND   (DATEDIFF(DAY, c.cbu_updated, GETDATE()) > b.bu_expiration_days)    ");
        _sb.AppendLine("	  AND   (ISNULL(c.cbu_value, 0) > 0)                                        ");
        _sb.AppendLine(" ORDER BY c.CBU_CUSTOMER_ID, c.CBU_BUCKET_ID                                  ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (System.Data.SqlClient.SqlCommand _sql_cmd = new System.Data.SqlClient.SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (System.Data.SqlClient.SqlDataAdapter _sql_da = new System.Data.SqlClient.SqlDataAdapter(_sql_cmd))
            {
              _sql_da.Fill(DtCustomerBucketsToExpire);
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
    } // ReadBucketsToExpire

    /// <summary>
    /// Processes the expired buckets.
    /// </summary>
    /// <param name="DtCustomerBucketsToExpire"></param>
    /// <returns></returns>
    private static Boolean ProcessBucketsToExpire(DataTable DtCustomerBucketsToExpire)
    {
      // Every expiry in this method is recorded under the EXPIRED_BUCKET operation code.
      const OperationCode OPERATION_CODE = OperationCode.EXPIRED_BUCKET;

      BucketId _id_bucket;
      Int64 _id_customer;
      // _oper_id and _prev_id_customer carry state across rows. An operation is inserted only when
      // the customer changes, and later rows of the same customer attach their movements to it. -1
      // marks that no operation exists yet.
      Int64 _oper_id = -1;
      Int64 _prev_id_customer = -1;
      Decimal _bucket_value;
      Decimal _final_till_value;
      Decimal _final_system_value;
      OperationCode _operation_code;
      MovementType _movement_type;
      CASHIER_MOVEMENT _cashier_movement;

      // The description text and the BucketsForm instance are created once and reused for every
      // row's movements.
      String _description = Resource.String("STR_BUCKET_HAS_EXPIRED");
      BucketsForm _curform = new BucketsForm();

      try
      {
        Boolean _is_anonymous;

        foreach (DataRow _dr_bucket in DtCustomerBucketsToExpire.Rows)
        {
          // Each row gets its own transaction, so rows committed before a failure stay expired. A
          // failure returns false before Commit, and later rows are not processed.
          using (DB_TRX _db_trx = new DB_TRX())
          {
            // Rows whose account does not exist are skipped. The lookup also reports whether the
            // account is anonymous, which decides below whether movements are written.
            if (!Accounts.ExistsAccount((Int64)_dr_bucket["CBU_CUSTOMER_ID"], out _is_anonymous, _db_trx.SqlTransaction, false))
            {
              continue;
            }

            _bucket_value = (Decimal)_dr_bucket["CBU_VALUE"];
            // If zero, skip
            if (_bucket_value == 0)
            {
              continue;
            }

            _id_bucket = (BucketId)((Int64)_dr_bucket["CBU_BUCKET_ID"]);
            _id_customer = (Int64)_dr_bucket["CBU_CUSTOMER_ID"];
            _operation_code = OPERATION_CODE;
            // The movement type is offset from BUCKET_EXPIRED_CASHIER_1 by the bucket id, and the
            // cashier movement reuses the same numeric value. Example: bucket id 3 gives
            // BUCKET_EXPIRED_CASHIER_1 + 3.
            _movement_type = Common.MovementType.BUCKET_EXPIRED_CASHIER_1 + (Int32)_id_bucket;
            _cashier_movement = (CASHIER_MOVEMENT)_movement_type;
            _final_system_value = 0;

            // Update the Bucket with the new Balance = 0
            if (BucketsUpdate.UpdateCustomerBucket(_id_customer, _id_bucket, null, _bucket_value,
                                                   BucketOperation.EXPIRED, true, true,
                                                   out _final_system_value, out _final_till_value,
                                                   _db_trx.SqlTransaction) == false)
            {
              return false;
            }

            // Is center ?
            Boolean _is_center = GeneralParam.GetBoolean("MultiSite", "IsCenter", false);
            // Outside the center, movements are tied to the system cashier session. The general
            // parameter is read again for every row.
            if (!_is_center)
            {
              // Get Cash Session
              CashierSessionInfo _cashier_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
              if (_cashier_session_info == null)
              {
                return false;
              }

              // When the system value reported by the update differs from the balance read,
              // continue skips the row. Neither movements nor Commit follow for it, and
              // _prev_id_customer keeps its earlier value.
              if (_final_system_value != _bucket_value)
              {
                continue;
              }

              // Only anonymous accounts get an operation plus account and cashier movements here.
              // For other accounts the zeroed balance is committed with no movement written by
              // this method.
              if (_is_anonymous)
              {
                // Rows arrive ordered by customer, so this inserts one operation per run of rows
                // for the same customer.
                if (_id_customer != _prev_id_customer)
                {
                  if (!Operations.DB_InsertOperation(_operation_code, _id_customer, _cashier_session_info.CashierSessionId,
                                                    0, 0, 0, 0, 0, 0, 0, String.Empty, out _oper_id, _db_trx.SqlTransaction))
                  {
                    return false;
                  }
                }

                // Stops the whole pass when no operation id is available to attach the movements
                // to.
                if (_oper_id == -1)
                {
                  return false;
                }

                if (!_curform.CreateAccountMovements(_movement_type, _cashier_session_info, _oper_id, _bucket_value,
                                                      0, _bucket_value, 0, _id_customer, _description, _db_trx.SqlTransaction))
                {
                  return false;
                }

                if (!_curform.CreateCashierMovements(_cashier_movement, _cashier_session_info, _oper_id, _bucket_value,
                                                    0, String.Empty, _description, _db_trx.SqlTransaction))
                {
                  return false;
                }
              }
            }
            else
            {
              // On a center, no cashier session is looked up. An operation id of 0 is passed and
              // only an account movement is written, for anonymous and named accounts alike.
              _oper_id = 0;
              if (!_curform.CreateAccountMovements(_movement_type, _oper_id, _bucket_value,
                                                    0, _bucket_value, 0, _id_customer, _description, _db_trx.SqlTransaction))
              {
                return false;
              }
            }

            // The previous customer is recorded only for rows that reach Commit.
            _prev_id_customer = _id_customer;
            _db_trx.Commit();
          }
        } // foreach

        return true;

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ProcessBucketsToExpire

    /// <summary>
    /// Expire customers buckets based on inactivity days.
    /// </summary>
    /// <returns></returns>
    public static Boolean BucketsExpirationByInactivityDays()
    {
      DataTable _dt_customer_buckets_to_expire;
      LoyaltyProgramLevels _loyalty_program;

      _loyalty_program = new LoyaltyProgramLevels();

      try
      {
        // The loyalty study period mode chooses which query reads the candidates. Both return at
        // most MAX_RECORDS_TO_EXPIRE rows, so one call handles a single batch.
        if (_loyalty_program.IsStudyPeriodManual())
        {
          Misc.WriteLog("[LoyaltyPeriod] PeriodicJobThread > Buckets.BucketsExpirationByInactivityDays > ReadBucketsToExpireManual", Log.Type.Message);
          if (!ReadBucketsToExpireManual(out _dt_customer_buckets_to_expire))
          {
            Log.Error(" *** ReadBucketsToExpire failed.");

            return false;
          }
        }
        else
        {
          Misc.WriteLog("[LoyaltyPeriod] PeriodicJobThread > Buckets.BucketsExpirationByInactivityDays > ReadBucketsToExpireAutomatic", Log.Type.Message);
          if (!ReadBucketsToExpireAutomatic(out _dt_customer_buckets_to_expire))
          {
            Log.Error(" *** ReadBucketsToExpire failed.");

            return false;
          }
        }
        if (_dt_customer_buckets_to_expire == null)
        {
          return false;
        }
        // Having no candidates counts as success.
        if (_dt_customer_buckets_to_expire.Rows.Count == 0)
        {
          return true;
        }

        if (!ProcessBucketsToExpire(_dt_customer_buckets_to_expire))
        {
          Log.Error(" *** ProcessBucketsExpired failed.");

          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // BucketsExpirationByInactivityDays

    #endregion // Expirate

    /// <summary>
    /// Checks wheter a pair of buckets have the same configuration or not.
    /// </summary>
    /// <param name="BucketId1"></param>
    /// <param name="BucketId2"></param>
    public static Boolean BucketsHaveSameConfiguration(BucketId BucketId1, BucketId BucketId2, SqlTransaction SqlTrx)
    {
      Object _has_same_config;
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("                                                            ");
      _sb.AppendLine(" DECLARE @RESULT BIT                                        ");
      _sb.AppendLine(" SET @RESULT = 0                                            ");
      _sb.AppendLine("                                                            ");
      _sb.AppendLine("                                                            ");
      // The result starts at 0 and becomes 1 only when both bucket rows exist with equal K factors
      // and at least one level id present in both buckets has equal A and B factors. Example:
      // equal K factors plus a level 1 row in each bucket with the same A and B factors yields 1.
      _sb.AppendLine(" IF EXISTS (SELECT  1                                       ");
      _sb.AppendLine(" 		          FROM  BUCKETS BU1                             ");
      _sb.AppendLine(" 		              , BUCKETS BU2                             ");
      _sb.AppendLine(" 	           WHERE  BU1.BU_BUCKET_ID = @pBucket_id_1        ");
      _sb.AppendLine(" 	             AND  BU2.BU_BUCKET_ID = @pBucket_id_2        ");
      _sb.AppendLine(" 	             AND  BU1.BU_K_FACTOR = BU2.BU_K_FACTOR)      ");
      _sb.AppendLine(" BEGIN                                                      ");
      _sb.AppendLine(" 	      SELECT   @RESULT = 1                                ");
      _sb.AppendLine(" 	        FROM   BUCKET_LEVELS BL1                          ");
      _sb.AppendLine(" 	  INNER JOIN   BUCKET_LEVELS BL2                          ");
      _sb.AppendLine(" 	          ON   BL1.BUL_BUCKET_ID = @pBucket_id_1          ");
      _sb.AppendLine(" 	               AND BL2.BUL_BUCKET_ID = @pBucket_id_2      ");
      _sb.AppendLine(" 	               AND BL1.BUL_LEVEL_ID = BL2.BUL_LEVEL_ID    ");
      _sb.AppendLine(" 	       WHERE   BL1.BUL_A_FACTOR = BL2.BUL_A_FACTOR	      ");
      _sb.AppendLine(" 	               AND BL1.BUL_B_FACTOR = BL2.BUL_B_FACTOR	  ");
      _sb.AppendLine(" END                                                        ");
      _sb.AppendLine(" SELECT @RESULT                                             ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // The batch ends with SELECT @RESULT, so the scalar is a bit that maps to Boolean.
          // Errors are logged and reported as false, the same result as a mismatch.
          _sql_cmd.Parameters.Add("@pBucket_id_1", SqlDbType.BigInt).Value = (Int32)BucketId1;
          _sql_cmd.Parameters.Add("@pBucket_id_2", SqlDbType.BigInt).Value = (Int32)BucketId2;

          _has_same_config = _sql_cmd.ExecuteScalar();

          if (_has_same_config != null && _has_same_config != DBNull.Value)
          {
            return (Boolean)_has_same_config;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // BucketsHaveSameConfiguration

    /// <summary>
    /// Inserts a movement for a promotion whose credits are assigned to a bucket.
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="BucketCredit"></param>
    /// <param name="BucketId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean InsertPromotionToAccount(MultiPromos.AccountInfo AccountInfo, Decimal BucketCredit, Decimal BucketCredit_InitialValue, BucketId BucketId, Int32 TerminalId, String TerminalName, TerminalTypes TerminalType, SqlTransaction Trx)
    {
      PROMOTION_TYPE _promo_type;
      AccountPromotion _promotion_data;
      CashierSessionInfo _cash_session_info;
      CashierMovementsTable _cashier_movements;
      AccountMovementsTable _account_movements;
      Int64 _new_operation_id;
      GU_USER_TYPE _user_type;
      RechargeOutputParameters _output_data;

      // A zero or negative credit means nothing to do and counts as success.
      if (BucketCredit <= 0)
      {
        return true;
      }

      // The terminal type picks the system user whose cashier session records the promotion. SELF
      // uses the gaming table user when a note acceptor is enabled and the redemption user
      // otherwise. WXP uses the promobox user. Any other type fails.
      switch (TerminalType)
      {
        case TerminalTypes.SELF:
          _user_type = Misc.IsNoteAcceptorEnabled() ? GU_USER_TYPE.SYS_GAMING_TABLE : GU_USER_TYPE.SYS_REDEMPTION;

          break;

        case TerminalTypes.WXP:
          _user_type = Misc.GetUserTypePromobox();
          break;

        default:
          Log.Message("Buckets.InsertPromotionToAccount: Invalid TerminalType " + TerminalType + ", TerminalId " + TerminalId + ", TerminalName " + TerminalName);
          return false;
      }

      _cash_session_info = Cashier.GetSystemCashierSessionInfo(_user_type, Trx, TerminalName);
      if (_cash_session_info == null)
      {
        Log.Error("Buckets.InsertPromotionToAccount: GetSystemCashierSessionInfo failed.");

        return false;
      }

      // Only the two promo buckets map to a promotion type; any other bucket id fails before
      // anything is written.
      switch (BucketId)
      {
        case BucketId.PromoRedimible:
          _promo_type = PROMOTION_TYPE.MOBILE_BANK;
          break;

        case BucketId.PromoNoRedimible:
          _promo_type = PROMOTION_TYPE.MB_COMPANY_B;
          break;
        
        default:
          Log.Error("not Promotions defined: Bucket Id = " + BucketId);
          return false;
      }

      if (!Promotion.ReadPromotionData(Trx, _promo_type, out _promotion_data))
      {
        return false;
      }

      // Insert Promotion Operation
      if (!Operations.DB_InsertOperation(OperationCode.PROMOTION, AccountInfo.AccountId, _cash_session_info.CashierSessionId, 
                                                 0, 0, _promotion_data.Id, BucketCredit, 0, 0, 0, 0, String.Empty, 
                                                 out _new_operation_id, Trx))
      {
        return false;
      }

      // Both movement tables are bound to the same cashier session and terminal, and
      // DB_AddPromotion fills them while applying the promotion to the account.
      _account_movements = new AccountMovementsTable(_cash_session_info, TerminalId, TerminalName);
      _cashier_movements = new CashierMovementsTable(_cash_session_info, TerminalName);

      if (!Accounts.DB_AddPromotion(new RechargeInputParameters()
      {
          AccountId = AccountInfo.AccountId
        , AccountLevel = AccountInfo.HolderLevel
        , CardPaid     = true
        , CardPrice    = 0
        , GenerateVouchers = false
      },
      _new_operation_id, _account_movements, _cashier_movements, _promotion_data.Id, BucketCredit, 0, Trx, out _output_data))
      {
        Log.Error(string.Format("Buckets.InsertPromotionToAccount: Can't apply promotion. AccountId {0}, PromoId {1}.", AccountInfo.AccountId, _promotion_data.Id));

        return false;
      }

      // The bucket update with PROMO_GENERATED comes last. Every step runs in the caller's
      // transaction, so after a false return, committing or rolling back what was already written
      // is up to the caller.
      if (!BucketsUpdate.UpdateCustomerBucket(AccountInfo.AccountId, BucketId, BucketCredit_InitialValue, BucketCredit,
                                               BucketOperation.PROMO_GENERATED, true, true, Trx))
      {
        return false;
      }

      return true;

    } // InsertPromotionToAccount

    /// <summary>
    /// Returns the sum of all applicable bucket multipliers when gaming in session.
    /// Multiplies the number of hands played in session by K-Point value.
    /// </summary>
    /// <param name="BucketsInSessionInfo"></param>
    /// <returns></returns>
    public static Currency GetInSessionMultiplier(BucketsInSessionInfo BucketsInSessionInfo)
    {
      // Opens a transaction only for reading and disposes it without Commit.
      using (DB_TRX _trx = new DB_TRX())
      {
        return GetInSessionMultiplier(BucketsInSessionInfo, _trx.SqlTransaction);
      }
    } // GetInSessionMultiplier

    /// <summary>
    /// Gets the inter session multiplier.
    /// </summary>
    /// <param name="BucketsInSessionInfo">The buckets in session information.</param>
    /// <param name="SqlTrx">The SQL TRX.</param>
    /// <returns></returns>
    public static Currency GetInSessionMultiplier(BucketsInSessionInfo BucketsInSessionInfo, SqlTransaction SqlTrx)
    {
      Currency _in_session_multiplier = 0;
      DataRow[] _dr_buckets;
      Boolean _is_anonymous;

      try
      {
        // When the anonymous-or-virtual check itself fails, the account is treated as named and
        // its multiplier is still computed.
        if (!WELVOLIA.CommonA.MultiPromos.CheckAnonymousOrVirtualAccount(BucketsInSessionInfo.AccountId, out _is_anonymous, SqlTrx))
        {
          _is_anonymous = false;
        }

        // Anonymous or virtual accounts get a multiplier of 0.
        if (!_is_anonymous)
        {
          BucketsInSessionMultiplierParams _params;

          _params = new BucketsInSessionMultiplierParams(BucketsInSessionInfo, SqlTrx);

          // Only rows of the RedemptionPoints bucket contribute. Each level row adds its
          // calculated multiplier, with the K-factor flag passed as 1 or 0. Example: two rows
          // calculating 1.5 and 0.5 sum to 2.
          _dr_buckets = _params.BucketsTable.Select("BU_BUCKET_ID = " + (Int32)BucketId.RedemptionPoints);
          foreach (DataRow _dr in _dr_buckets)
          {
            _in_session_multiplier += _params.GetCalculatedMultiplier((BucketId)(Int64)_dr["BU_BUCKET_ID"], (Decimal)_dr["BUL_A_FACTOR"], (Decimal)_dr["BUL_B_FACTOR"], (Boolean)_dr["BU_K_FACTOR"] ? 1 : 0);
          }

          return _in_session_multiplier;
        }
      }

      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached for anonymous accounts and after any exception, which is logged.
      return 0;
    } // GetInSessionMultiplier

    /// <summary>
    /// Gets list of buckets for profile
    /// </summary>
    /// <param name="ProfileId"></param>
    /// <returns></returns>
    public static List<BucketProfile> GetBucketsByProfile(Int64 ProfileId)
    {
      StringBuilder _sql_sb;
      List<BucketProfile> _buckets;

      try
      {
        _buckets = new List<BucketProfile>();
        _sql_sb = new StringBuilder();
        // The LEFT JOIN keeps buckets with no row for this profile. For them every permission
        // defaults to 1, which means allowed, and both limits default to 0, which
        // IsBucketLimitExceeded reads as no limit. Results follow BU_ORDER_ON_REPORTS.
        _sql_sb.AppendLine("SELECT	BU_BUCKET_ID                                                                              ");
        _sql_sb.AppendLine("			,	BU_NAME                                                                                   ");
        _sql_sb.AppendLine("			, BU_BUCKET_TYPE                                                                            ");
        _sql_sb.AppendLine("			,	BU_ENABLED                                                                                ");
        _sql_sb.AppendLine("			, ISNULL(BLP_PERMISSION_ADD, 1) AS BLP_PERMISSION_ADD                                       ");
        _sql_sb.AppendLine("			,	ISNULL(BLP_PERMISSION_SET, 1) AS BLP_PERMISSION_SET                                       ");
        _sql_sb.AppendLine("			,	ISNULL(BLP_PERMISSION_SUBTRACT, 1) AS BLP_PERMISSION_SUBTRACT                             ");
        _sql_sb.AppendLine("			,	ISNULL(BLP_LIMIT_DAY, 0) AS BLP_LIMIT_DAY                                                 ");
        _sql_sb.AppendLine("			,	ISNULL(BLP_LIMIT_PLAYER, 0) AS BLP_LIMIT_PLAYER                                           ");
        _sql_sb.AppendLine("FROM BUCKETS                                                                                      ");
        _sql_sb.AppendLine("LEFT JOIN	BUCKET_LIMITS_PROFILE ON BLP_BUCKET_ID = BU_BUCKET_ID AND BLP_PROFILE_ID = @pProfileId  ");
        _sql_sb.AppendLine("ORDER BY BU_ORDER_ON_REPORTS                                                                      ");

        using (DB_TRX _sql_trx = new DB_TRX())
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pProfileId", SqlDbType.BigInt).Value = ProfileId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              // The two ranking level sub-buckets are left out, so GetBucketByProfile builds a
              // fresh BucketProfile for them.
              if ((Int64)_sql_reader[0] != (Int64)BucketId.RankingLevelPoints_Generated && (Int64)_sql_reader[0] != (Int64)BucketId.RankingLevelPoints_Discretional)
              {

                BucketProfile _bucket = new BucketProfile();
                _bucket.BucketId = (BucketId)(Int64)_sql_reader[0];
                _bucket.BucketName = _sql_reader[1].ToString();
                _bucket.BucketType = (BucketType)_sql_reader[2];
                _bucket.Enabled = (Boolean)_sql_reader[3];
                _bucket.PermissionAdd = (Boolean)_sql_reader[4];
                _bucket.PermissionSet = (Boolean)_sql_reader[5];
                _bucket.PermissionSubtract = (Boolean)_sql_reader[6];
                _bucket.LimitByDay = _sql_reader.IsDBNull(7) ? 0 : (Decimal)_sql_reader[7];
                _bucket.LimitByPlayer = _sql_reader.IsDBNull(8) ? 0 : (Decimal)_sql_reader[8];
                _bucket.ProfileId = ProfileId;

                _buckets.Add(_bucket);
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("Buckets -> GetBucketsByProfile() ");
        Log.Exception(_ex);
        // Any failure yields an empty list, not a partial one, after logging.
        _buckets = new List<BucketProfile>();
      }

      return _buckets;
    } // GetBucketsByProfile


    /// <summary>
    /// Gets one bucket's values for profile
    /// </summary>
    /// <param name="BucketId"></param>
    /// <param name="ProfileId"></param>
    /// <returns></returns>
    public static BucketProfile GetBucketByProfile(BucketId BucketId, Int64 ProfileId)
    {
      List<BucketProfile> _buckets;

      // Scans the full profile list and returns the first entry whose id matches.
      _buckets = Buckets.GetBucketsByProfile(ProfileId);

      foreach (BucketProfile _bucket in _buckets)
      {
        if (_bucket.BucketId == BucketId)
        {
          return _bucket;
        }
      }

      // Ids not in the list, including the two ranking level sub-buckets that GetBucketsByProfile
      // excludes, get a new BucketProfile built from the id and profile.
      return new BucketProfile(BucketId, ProfileId);

    } // GetBucketByProfile

    /// <summary>
    /// Updates the buckets' permissions and limits for profile
    /// </summary>
    /// <param name="ListBucketProfile"></param>
    /// <param name="ProfileId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean UpdateBucketByProfile(List<BucketProfile> ListBucketProfile, Int64 ProfileId, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_sb;

      _sql_sb = new StringBuilder();
      // One upsert per item: the profile row for the bucket is updated when it exists and inserted
      // otherwise, with BLP_DATETIME stamped from the server clock.
      _sql_sb.AppendLine("IF EXISTS(SELECT 1                                      ");
      _sql_sb.AppendLine("					FROM BUCKET_LIMITS_PROFILE                    ");
      _sql_sb.AppendLine("					WHERE BLP_BUCKET_ID = @pBucketId              ");
      _sql_sb.AppendLine("						AND BLP_PROFILE_ID = @pProfileId)           ");
      _sql_sb.AppendLine("	BEGIN                                                 ");
      _sql_sb.AppendLine("		UPDATE	BUCKET_LIMITS_PROFILE                       ");
      _sql_sb.AppendLine("		SET	BLP_PERMISSION_ADD = @pPermissionAdd            ");
      _sql_sb.AppendLine("			,	BLP_PERMISSION_SET = @pPermissionSet            ");
      _sql_sb.AppendLine("			,	BLP_PERMISSION_SUBTRACT = @pPermissionSubtract  ");
      _sql_sb.AppendLine("			,	BLP_LIMIT_DAY = @pLimitDay                      ");
      _sql_sb.AppendLine("			,	BLP_LIMIT_PLAYER = @pLimitPlayer                ");
      _sql_sb.AppendLine("			,	BLP_DATETIME = GETDATE()                        ");
      _sql_sb.AppendLine("		WHERE BLP_BUCKET_ID = @pBucketId                    ");
      _sql_sb.AppendLine("			AND BLP_PROFILE_ID = @pProfileId                  ");
      _sql_sb.AppendLine("	END                                                   ");
      _sql_sb.AppendLine("ELSE                                                    ");
      _sql_sb.AppendLine("	BEGIN                                                 ");
      _sql_sb.AppendLine("		INSERT INTO BUCKET_LIMITS_PROFILE                   ");
      _sql_sb.AppendLine("								(	BLP_BUCKET_ID                           ");
      _sql_sb.AppendLine("								,	BLP_PROFILE_ID                          ");
      _sql_sb.AppendLine("								,	BLP_PERMISSION_ADD                      ");
      _sql_sb.AppendLine("								,	BLP_PERMISSION_SET                      ");
      _sql_sb.AppendLine("								,	BLP_PERMISSION_SUBTRACT                 ");
      _sql_sb.AppendLine("								,	BLP_LIMIT_DAY                           ");
      _sql_sb.AppendLine("								,	BLP_LIMIT_PLAYER                        ");
      _sql_sb.AppendLine("								,	BLP_DATETIME                            ");
      _sql_sb.AppendLine("								)                                       ");
      _sql_sb.AppendLine("		VALUES	(	@pBucketId                                            ");
      _sql_sb.AppendLine("						,	@pProfileId	                                          ");
      _sql_sb.AppendLine("						,	@pPermissionAdd                                       ");
      _sql_sb.AppendLine("						,	@pPermissionSet                                       ");
      _sql_sb.AppendLine("						,	@pPermissionSubtract                                  ");
      _sql_sb.AppendLine("						,	@pLimitDay                                            ");
      _sql_sb.AppendLine("						,	@pLimitPlayer                                         ");
      _sql_sb.AppendLine("						,	GETDATE()                                             ");
      _sql_sb.AppendLine("						)                                                       ");
      _sql_sb.AppendLine("	END                                                   ");

      try
      {
        // All items run in the caller's transaction. An exception stops at the failing item, is
        // logged and returns false. Items executed before it stay pending in that transaction.
        foreach (BucketProfile bucketProfile in ListBucketProfile)
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = bucketProfile.BucketId;
            _sql_cmd.Parameters.Add("@pProfileId", SqlDbType.BigInt).Value = bucketProfile.ProfileId;
            _sql_cmd.Parameters.Add("@pPermissionAdd", SqlDbType.Bit).Value = bucketProfile.PermissionAdd;
            _sql_cmd.Parameters.Add("@pPermissionSet", SqlDbType.Bit).Value = bucketProfile.PermissionSet;
            _sql_cmd.Parameters.Add("@pPermissionSubtract", SqlDbType.Bit).Value = bucketProfile.PermissionSubtract;
            _sql_cmd.Parameters.Add("@pLimitDay", SqlDbType.Money).Value = bucketProfile.LimitByDay;
            _sql_cmd.Parameters.Add("@pLimitPlayer", SqlDbType.Money).Value = bucketProfile.LimitByPlayer;

            _sql_cmd.ExecuteNonQuery();
          }

        }
          return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // UpdateBucketByProfile

    /// <summary>
    /// It is checked if you can or can not to apply a change of state of Buckets.
    /// </summary>
    /// <param name="BucketId"></param>
    /// <param name="ProfileId"></param>
    /// <param name="AccountId"></param>
    /// <param name="UserId"></param>
    /// <param name="AmountToGrant"></param>
    /// <param name="Message"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean IsBucketLimitExceeded(BucketId BucketId, Int64 ProfileId, Int64 AccountId, Int64 UserId, Decimal AmountToGrant, out String Message, SqlTransaction SqlTrx)
    {
      // Returns true when the grant must be blocked, with Message holding the resource text to
      // show; false means the grant is allowed.
      Message = String.Empty;
      Decimal _amount_granted_day;
      Decimal _amount_granted_player;
      Decimal _limit_remaining_day;
      Decimal _limit_remaining_player;

      //Get limits
      BucketProfile _bucketProfile = GetBucketByProfile(BucketId, ProfileId);

      // A limit of 0 means no limit, so with both at 0 the grant is allowed without reading any
      // movements.
      if (_bucketProfile.LimitByDay == 0 && _bucketProfile.LimitByPlayer == 0)
      {
        return false;
      }

      //Current amount granted
      if (!GetCurrentAmountGranted(BucketId, AccountId, UserId, out _amount_granted_day, out _amount_granted_player, SqlTrx))
      {
        // When the granted amounts cannot be read, the grant is blocked with an empty message.
        Message = String.Empty;
        return true;
      }

      // Limits already reached come first: a day or player total at or above its limit blocks any
      // further grant.
      if (_bucketProfile.LimitByDay > 0 && _amount_granted_day >= _bucketProfile.LimitByDay)
      {
        Message = Resource.String("STR_BUCKET_LIMIT_EXCEEDED_DAY");
        return true;
      }

      if (_bucketProfile.LimitByPlayer > 0 && _amount_granted_player >= _bucketProfile.LimitByPlayer)
      {
        Message = Resource.String("STR_BUCKET_LIMIT_EXCEEDED_PLAYER");
        return true;
      }

      // Next, the remaining room, floored at 0, is compared with the new amount. Example:
      // LimitByDay 100 with 80 granted today and AmountToGrant 30 leaves room of 20, and 30 > 20
      // returns the would-exceed-day message; AmountToGrant 20 passes.
      if (_bucketProfile.LimitByDay > 0)
      {
        _limit_remaining_day = _bucketProfile.LimitByDay - _amount_granted_day;
        _limit_remaining_day = _limit_remaining_day < 0 ? 0 : _limit_remaining_day;
        if (AmountToGrant > _limit_remaining_day)
        {
          Message = Resource.String("STR_BUCKET_LIMIT_WOULD_EXCEED_DAY");
          return true;
        }
      }

      // The player check repeats these steps with the per-player total. The day check runs first,
      // so the day message wins when both limits would be exceeded.
      if (_bucketProfile.LimitByPlayer > 0)
      {
        _limit_remaining_player = _bucketProfile.LimitByPlayer - _amount_granted_player;
        _limit_remaining_player = _limit_remaining_player < 0 ? 0 : _limit_remaining_player;
        if (AmountToGrant > _limit_remaining_player)
        {
          Message = Resource.String("STR_BUCKET_LIMIT_WOULD_EXCEED_PLAYER");
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Gets the current amount granted for a bucket
    /// </summary>
    /// <param name="BucketId"></param>
    /// <param name="UserId"></param>
    /// <param name="AmountGrantedDay"></param>
    /// <param name="AmountGrantedPlayer"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean GetCurrentAmountGranted(BucketId BucketId, Int64 AccountId, Int64 UserId, out Decimal AmountGrantedDay, out Decimal AmountGrantedPlayer, SqlTransaction SqlTrx)
    {
      // Sums today's manual bucket adjustments made by the given user. AmountGrantedDay totals
      // them over every account and AmountGrantedPlayer only over AccountId; both stay 0 when
      // nothing matches.
      AmountGrantedDay = 0;
      AmountGrantedPlayer = 0;

      StringBuilder _sql_sb = new StringBuilder();
      // Each manual movement range holds one type per bucket, and the bucket id is the offset from
      // the range start: AM_TYPE = AddBuckets + k is an add to bucket k. Add rows count
      // AM_ADD_AMOUNT, subtract rows count AM_SUB_AMOUNT, and set rows count the absolute
      // difference, so a set row with add 0 and sub 20 counts 20.
      _sql_sb.AppendLine("SELECT	AM_ACCOUNT_ID AS BU_ACCOUNT_ID                                            ");
      _sql_sb.AppendLine("			,	CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN AM_TYPE - @pMovementTypeManualAdd       ");
      _sql_sb.AppendLine("						  WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN AM_TYPE - @pMovementTypeManualSub       ");
      _sql_sb.AppendLine("						  WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN AM_TYPE - @pMovementTypeManualSet       ");
      _sql_sb.AppendLine("						  END BU_BUCKET_ID                                                                                                                ");
      _sql_sb.AppendLine("			,	CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN 'ADD'                                   ");
      _sql_sb.AppendLine("						  WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN 'SUB'                                   ");
      _sql_sb.AppendLine("						  WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN 'SET'                                   ");
      _sql_sb.AppendLine("              END BU_OPERATION                                                                                                                ");
      _sql_sb.AppendLine("			,	SUM(CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN AM_ADD_AMOUNT                       ");
      _sql_sb.AppendLine("						      WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN AM_SUB_AMOUNT                       ");
      _sql_sb.AppendLine("						      WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN ABS(AM_ADD_AMOUNT - AM_SUB_AMOUNT)  ");
      _sql_sb.AppendLine("						      ELSE 0 END) BU_AMOUNT                                                                                                       ");
      _sql_sb.AppendLine("			, dbo.Opening(0, AM_DATETIME)	BU_DATETIME                                                                                               ");
      _sql_sb.AppendLine("FROM ACCOUNT_MOVEMENTS                                                                                                                        ");
      _sql_sb.AppendLine("LEFT JOIN ACCOUNT_OPERATIONS ON AO_OPERATION_ID = AM_OPERATION_ID	                                                                            ");
      // dbo.Opening maps a timestamp to its opening day, so only movements of the current opening
      // day count. Rows are kept only when their operation belongs to @pUserId, which makes the
      // day total per user, not per account.
      _sql_sb.AppendLine("WHERE  dbo.Opening(0, AM_DATETIME) = dbo.Opening(0, GETDATE())                                                                                ");
      _sql_sb.AppendLine("	AND AM_TYPE >= @pMovementTypeManualAdd                                                                                                      ");
      _sql_sb.AppendLine("	AND AM_TYPE <= @pMovementTypeManualSetLast                                                                                                  ");
      _sql_sb.AppendLine("	AND AO_USER_ID = @pUserId                                                                                                                   ");
      _sql_sb.AppendLine("	AND	CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN AM_TYPE - @pMovementTypeManualAdd         ");
      _sql_sb.AppendLine("						WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN AM_TYPE - @pMovementTypeManualSub         ");
      _sql_sb.AppendLine("						WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN AM_TYPE - @pMovementTypeManualSet         ");
      _sql_sb.AppendLine("						ELSE AM_TYPE END = @pBucketId                                                                                                     ");
      // Grouping by account, day and movement type gives one row per account and type, and the
      // loop below adds those rows up.
      _sql_sb.AppendLine("GROUP BY AM_ACCOUNT_ID, dbo.Opening(0, AM_DATETIME), AM_TYPE                                                                                  ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pMovementTypeManualAdd", SqlDbType.BigInt).Value = MovementType.AddBuckets;
          _sql_cmd.Parameters.Add("@pMovementTypeManualAddLast", SqlDbType.BigInt).Value = MovementType.AddBucket_99_Last;
          _sql_cmd.Parameters.Add("@pMovementTypeManualSub", SqlDbType.BigInt).Value = MovementType.SubBuckets;
          _sql_cmd.Parameters.Add("@pMovementTypeManualSubLast", SqlDbType.BigInt).Value = MovementType.SubBucket_99_Last;
          _sql_cmd.Parameters.Add("@pMovementTypeManualSet", SqlDbType.BigInt).Value = MovementType.SetBuckets;
          _sql_cmd.Parameters.Add("@pMovementTypeManualSetLast", SqlDbType.BigInt).Value = MovementType.SetBucket_99_Last;
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId;
          _sql_cmd.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = BucketId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              AmountGrantedDay += System.Convert.ToDecimal(_sql_reader["BU_AMOUNT"]);

              // Every row counts toward the day total; only rows of the given account count toward
              // the player total.
              AmountGrantedPlayer += ((Int64)_sql_reader["BU_ACCOUNT_ID"] == AccountId) ? System.Convert.ToDecimal(_sql_reader["BU_AMOUNT"]) :
                                                                                      0;
              
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("Error getting current amount granted => GetCurrentAmountGranted() ");
        Log.Exception(_ex);
        // On error, the outputs keep whatever was added before the exception, but the false return
        // makes IsBucketLimitExceeded block the grant.
        return false;
      }

      return true;
    }


    /// <summary>
    /// Gets the Bucket Info for the GUI.
    /// </summary>
    /// <param name="BucketId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean GetBucketInfo(BucketId BucketId, out string BucketName, out Boolean BucketEnabled, out BucketType BucketType, SqlTransaction SqlTrx)
    {
      // These defaults are returned when no BUCKETS row matches: empty name, disabled, and the
      // type cast from the id. The method still returns true in that case.
      BucketName = String.Empty;
      BucketEnabled = false;
      BucketType = (BucketType)BucketId;

      StringBuilder _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("SELECT	BU_NAME                   ");
      _sql_sb.AppendLine("			,	BU_ENABLED                ");
      _sql_sb.AppendLine("			, BU_BUCKET_TYPE            ");
      _sql_sb.AppendLine("FROM BUCKETS                      ");
      _sql_sb.AppendLine("WHERE BU_BUCKET_ID = @pBucketId   ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = BucketId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              // The name comes from the localized resource for the type cast from the bucket id,
              // not from BU_NAME; the type returned is the stored BU_BUCKET_TYPE.
              BucketName = Buckets.GetBucketNameByType((BucketType)(Int32)BucketId);
              BucketEnabled = (Boolean)_sql_reader["BU_ENABLED"];
              BucketType = (BucketType)_sql_reader["BU_BUCKET_TYPE"];
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged with the bucket id and reported as false. The outputs keep their
        // defaults or any values read before the failure.
        Log.Error("Error getting Info Bucket Id: " + BucketId.ToString() + " => GetBucketInfo() ");
        Log.Exception(_ex);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Maps a bucket type to its localized display name; None and any unlisted value get the
    /// unknown text.
    /// </summary>
    public static string GetBucketNameByType(BucketType type)
    {
      switch (type)
      {
        case BucketType.Redemption:
          return Resource.String("STR_BUCKETS_TYPE_REDEMPTIONPOINTS");

        case BucketType.RankingLevelPoints:
          return Resource.String("STR_BUCKETS_TYPE_RANKINGLEVELPOINTS");

        case BucketType.CreditNR:
          return Resource.String("STR_BUCKETS_TYPE_CREDIT_NR");

        case BucketType.CreditRE:
          return Resource.String("STR_BUCKETS_TYPE_CREDIT_RE");

        case BucketType.CompRedemption:
          return Resource.String("STR_BUCKETS_TYPE_COMP1_REDEMPTIONPOINTS");

        case BucketType.CompCreditNR:
          return Resource.String("STR_BUCKETS_TYPE_COMP2_CREDIT_NR");

        case BucketType.CompCreditRE:
          return Resource.String("STR_BUCKETS_TYPE_COMP3_CREDIT_RE");

        case BucketType.RankingLevelPoints_Discretional:
          return Resource.String("STR_BUCKETS_TYPE_RANKINGLEVELPOINTS_DISCRETIONAL");

        case BucketType.RankingLevelPoints_Generated:
          return Resource.String("STR_BUCKETS_TYPE_RANKINGLEVELPOINTS_GENERATED");

        case BucketType.None:
        default:
          return Resource.String("STR_BUCKETS_TYPE_UNKNOWN");
      }
    }

  } // Buckets
}

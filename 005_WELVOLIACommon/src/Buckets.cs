using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common.TITA;

namespace WELVOLIA.Common
{
  public static class Buckets
  {
    public const Int32 MAX_RECORDS_TO_EXPIRE = 500;

    public const UInt64 BaseBitFieldValue = 0xFFFFFFF8L;

    public enum BucketId
    {
      Unknown = 0,
      RedemptionPoints = 1,
      RankingLevelPoints = 2,
      Credit_NR = 3,
      Credit_RE = 4,
      Comp1_RedemptionPoints = 5,
      Comp2_Credit_NR = 6,
      Comp3_Credit_RE = 7,
      RankingLevelPoints_Generated = 8,
      RankingLevelPoints_Discretional = 9,
    }

    public enum BucketType
    {
      Unknown = 0,
      RedemptionPoints = 1,
      RankingLevelPoints = 2,
      Credit_NR = 3,
      Credit_RE = 4,
      Comp1_RedemptionPoints = 5,
      Comp2_Credit_NR = 6,
      Comp3_Credit_RE = 7,
      RankingLevelPoints_Generated = 8,
      RankingLevelPoints_Discretional = 9,
    }

    public enum BucketOperation
    {
      ADD_DISCRETIONAL = 1, // @CBU_BUCKET_ID, @CBU_BUCKET_ID_RELATED, @CBU_VALUE
      SUB_DISCRETIONAL = 2, // @CBU_BUCKET_ID, @CBU_BUCKET_ID_RELATED, @CBU_VALUE
      SET_DISCRETIONAL = 3, // @CBU_BUCKET_ID, @CBU_BUCKET_ID_RELATED, @CBU_VALUE
      EXPIRE = 4, // @CBU_BUCKET_ID, -1, @CBU_VALUE
      ADD_GENERATED = 5, // @CBU_BUCKET_ID, @CBU_BUCKET_ID_RELATED, @CBU_VALUE
      SUB_GENERATED = 6, // @CBU_BUCKET_ID, @CBU_BUCKET_ID_RELATED, @CBU_VALUE
      SET_GENERATED = 7, // @CBU_BUCKET_ID, @CBU_BUCKET_ID_RELATED, @CBU_VALUE
    }

    public enum BucketSystemType
    {
      System = 1,
      User = 2
    }

    /// <summary>
    /// Bucket visibility options
    /// </summary>
    public enum BucketVisibility
    {
      //--        First  Octet (8 last bits of the 32):
      //--|   |   |   |   |   |   |   |   |
      Cashier = 0x00000001, //--|   |   |   |   |   |   |   | X |   
      Promobox = 0x00000002, //--|   |   |   |   |   |   | X |   |   
      SELLEVAN = 0x00000004, //--|   |   |   |   |   | X |   |   |   
      //--|   |   |   |   |   |   |   |   |
      //--        Second Octet (8 next bits):
      Report_BucketsByClient = 0x00000100, //H  --|   |   |   |   |   | X |   |   |   |   |   |   |   |  
                                           //--|   |   |   |   |   |   |   |   |
    }

    /// <summary>
    /// Bucket units
    /// </summary>
    public enum BucketUnits
    {
      Money = 1,
      Points = 2
    }

    public static BucketUnits GetBucketUnits(BucketType Type)
    {
      switch (Type)
      {
        case BucketType.RedemptionPoints:
        case BucketType.RankingLevelPoints:
        case BucketType.RankingLevelPoints_Generated:
        case BucketType.RankingLevelPoints_Discretional:
          return BucketUnits.Points;

        case BucketType.Credit_NR:
        case BucketType.Credit_RE:
          return BucketUnits.Money;

        case BucketType.Comp1_RedemptionPoints:
          return BucketUnits.Points;

        case BucketType.Comp2_Credit_NR:
        case BucketType.Comp3_Credit_RE:
          return BucketUnits.Money;

        // Unknown and any other type are treated as money.
        default:
          return BucketUnits.Money;
      }
    }

    public static Boolean ReadDeviceVisibility(Int64 DatabaseValue, BucketVisibility Device)
    {
      // Visibility holds only when every bit of Device is set in the stored value.
      return ((DatabaseValue & (Int64)Device) == ((Int64)Device));
    }

    public static UInt64 SetDeviceVisibility(UInt64 BaseValue, BucketVisibility Device, Boolean Status)
    {
      UInt64 uRetVal = BaseValue;

      // A zero value means visibility was never stored, so it starts from BaseBitFieldValue before
      // the device bit is set.
      if (BaseValue == 0)
      {
        BaseValue = Buckets.BaseBitFieldValue;
      }

      // Passing false does not clear the device bit; it returns the base value unchanged.
      if (Status)
      {
        uRetVal = BaseValue | (UInt64)Device;
      }
      else
      {
        uRetVal = BaseValue;
      }

      return uRetVal;
    } // SetDeviceVisibility

    /// <summary>
    /// Return a Bucket_Properties object based on passed bucket ID.
    /// </summary>
    /// <param name="IdBucket"></param>
    /// <returns></returns>
    public static Bucket_Properties GetProperties(BucketId IdBucket)
    {
      Bucket_Properties Properties = new Bucket_Properties();

      // An id not listed here, such as Unknown, returns the object with its default values.
      switch (IdBucket)
      {
        case BucketId.RedemptionPoints:

          //  PROPERTIES:
          Properties.can_disable = false;                   //--- Is not possible disable the bucket
          Properties.gui_can_add = true;                    //--- In GUI add Amount is possible
          Properties.gui_can_set = true;                    //--- In GUI set amount is possible
          Properties.gui_can_sub = true;                    //--- In GUI subtract amount is possible
          Properties.cashier_can_add = true;                //--- In cashier add Amount is possible
          Properties.cashier_can_set = false;               //--- In cashier set amount is NOT possible
          Properties.cashier_can_sub = true;                //--- In cashier subtract amount is possible
          Properties.visible_sellevan_enabled = false;           //--- Visible for SELLEVAN
          Properties.visible_promobox_enabled = false;      //--- Visible for promobox
          Properties.gui_expiration_can_enabled = true;     //--- In GUI is possible set the expiration time
          break;

        case BucketId.RankingLevelPoints:

          //  PROPERTIES:
          Properties.can_disable = false;                     //--- Is not possible disable the bucket
          Properties.gui_can_add = false;                     //--- In GUI add amount is NOT possible
          Properties.gui_can_set = false;                     //--- In GUI set amount is NOT possible
          Properties.gui_can_sub = false;                     //--- In GUI subtract amount is NOT possible
          Properties.cashier_can_add = false;                 //--- In cashier add amount is NOT possible
          Properties.cashier_can_set = false;                 //--- In cashier set amount is NOT possible
          Properties.cashier_can_sub = false;                 //--- In cashier subtract amount is NOT possible
          Properties.visible_sellevan_enabled = false;             //--- Visible for SELLEVAN
          Properties.visible_promobox_enabled = false;        //--- Visible for promobox
          Properties.gui_expiration_can_enabled = false;      //--- In GUI is NOT possible set the expiration time
          break;

        case BucketId.Credit_NR:

          //  PROPERTIES:
          Properties.can_disable = true;                      //--- Is possible disable the bucket
          Properties.gui_can_add = true;                      //--- In GUI add Amount is possible
          Properties.gui_can_set = true;                      //--- In GUI set amount is possible
          Properties.gui_can_sub = true;                      //--- In GUI subtract amount is possible
          Properties.cashier_can_add = true;                  //--- In cashier add amount is possible
          Properties.cashier_can_set = false;                 //--- In cashier set amount is NOT possible
          Properties.cashier_can_sub = true;                  //--- In cashier subtract amount is possible
          Properties.visible_sellevan_enabled = false;             //--- Visible for SELLEVAN
          Properties.visible_promobox_enabled = false;        //--- Visible for promobox
          Properties.gui_expiration_can_enabled = true;       //--- In GUI is possible set the expiration time  
          break;

        case BucketId.Credit_RE:

          //  PROPERTIES:
          Properties.can_disable = true;                      //--- Is possible disable the bucket
          Properties.gui_can_add = true;                      //--- In GUI add Amount is possible
          Properties.gui_can_set = true;                      //--- In GUI set amount is possible
          Properties.gui_can_sub = true;                      //--- In GUI subtract amount is possible
          Properties.cashier_can_add = true;                  //--- In cashier add amount is possible
          Properties.cashier_can_set = false;                 //--- In cashier set amount is NOT possible
          Properties.cashier_can_sub = true;                  //--- In cashier subtract amount is possible
          Properties.visible_sellevan_enabled = false;             //--- Visible for SELLEVAN
          Properties.visible_promobox_enabled = false;        //--- Visible for promobox
          Properties.gui_expiration_can_enabled = true;       //--- In GUI is possible set the expiration time  
          break;

        case BucketId.Comp1_RedemptionPoints:

          //  PROPERTIES:
          Properties.can_disable = true;                      //--- Is possible disable the bucket
          Properties.gui_can_add = true;                      //--- In GUI add Amount is possible
          Properties.gui_can_set = true;                      //--- In GUI set amount is possible
          Properties.gui_can_sub = true;                      //--- In GUI subtract amount is possible
          Properties.cashier_can_add = true;                  //--- In cashier add amount is possible
          Properties.cashier_can_set = false;                 //--- In cashier set amount is NOT possible
          Properties.cashier_can_sub = true;                  //--- In cashier subtract amount is possible
          Properties.visible_sellevan_enabled = false;             //--- Visible for SELLEVAN
          Properties.visible_promobox_enabled = false;        //--- Visible for promobox
          Properties.gui_expiration_can_enabled = true;       //--- In GUI is possible set the expiration time
          break;

        case BucketId.Comp2_Credit_NR:

          //  PROPERTIES:
          Properties.can_disable = true;                      //--- Is possible disable the bucket
          Properties.gui_can_add = true;                      //--- In GUI add Amount is possible
          Properties.gui_can_set = true;                      //--- In GUI set amount is possible
          Properties.gui_can_sub = true;                      //--- In GUI subtract amount is possible
          Properties.cashier_can_add = true;                  //--- In cashier add amount is possible
          Properties.cashier_can_set = false;                 //--- In cashier set amount is NOT possible
          Properties.cashier_can_sub = true;                  //--- In cashier subtract amount is possible
          Properties.visible_sellevan_enabled = false;             //--- Visible for SELLEVAN
          Properties.visible_promobox_enabled = false;        //--- Visible for promobox
          Properties.gui_expiration_can_enabled = true;       //--- In GUI is possible set the expiration time
          break;

        case BucketId.Comp3_Credit_RE:

          //  PROPERTIES:
          Properties.can_disable = true;                      //--- Is possible disable the bucket
          Properties.gui_can_add = true;                      //--- In GUI add Amount is possible
          Properties.gui_can_set = true;                      //--- In GUI set amount is possible
          Properties.gui_can_sub = true;                      //--- In GUI subtract amount is possible
          Properties.cashier_can_add = true;                  //--- In cashier add amount is possible
          Properties.cashier_can_set = false;                 //--- In cashier set amount is NOT possible
          Properties.cashier_can_sub = true;                  //--- In cashier subtract amount is possible
          Properties.visible_sellevan_enabled = false;             //--- Visible for SELLEVAN
          Properties.visible_promobox_enabled = false;        //--- Visible for promobox
          Properties.gui_expiration_can_enabled = true;       //--- In GUI is possible set the expiration time
          break;

        case BucketId.RankingLevelPoints_Discretional:

          //  PROPERTIES:
          Properties.can_disable = false;                     //--- Is not possible disable the bucket
          Properties.gui_can_add = true;                      //--- In GUI add amount is possible
          Properties.gui_can_set = true;                      //--- In GUI set amount is possible
          Properties.gui_can_sub = true;                      //--- In GUI subtract amount is possible
          Properties.cashier_can_add = true;                  //--- In cashier add amount is possible
          Properties.cashier_can_set = true;                  //--- In cashier set amount is possible
          Properties.cashier_can_sub = true;                  //--- In cashier subtract amount is possible
          Properties.visible_sellevan_enabled = false;             //--- Visible for SELLEVAN
          Properties.visible_promobox_enabled = false;        //--- Visible for promobox
          Properties.gui_expiration_can_enabled = true;       //--- In GUI is possible set the expiration time
          break;

        case BucketId.RankingLevelPoints_Generated:

          //  PROPERTIES:
          Properties.can_disable = true;                      //--- Is possible disable the bucket
          Properties.gui_can_add = false;                     //--- In GUI add amount is NOT possible
          Properties.gui_can_set = false;                     //--- In GUI set amount is NOT possible
          Properties.gui_can_sub = false;                     //--- In GUI subtract amount is NOT possible
          Properties.cashier_can_add = false;                 //--- In cashier add amount is NOT possible
          Properties.cashier_can_set = false;                 //--- In cashier set amount is NOT possible
          Properties.cashier_can_sub = false;                 //--- In cashier subtract amount is NOT possible
          Properties.visible_sellevan_enabled = false;             //--- Visible for SELLEVAN
          Properties.visible_promobox_enabled = false;        //--- Visible for promobox
          Properties.gui_expiration_can_enabled = true;       //--- In GUI is possible set the expiration time
          break;
      } // case

      return Properties;
    } // GetProperties

    /// <summary>
    /// Return a Bucket_Properties object based on passed bucket ID and profile ID
    /// </summary>
    /// <param name="IdBucket"></param>
    /// <param name="ProfileId"></param>
    /// <returns></returns>
    public static Bucket_Properties GetProperties(BucketId IdBucket, Int64 ProfileId)
    {
      BucketProfile Bucket;
      Bucket_Properties Properties = new Bucket_Properties();

      // Add, set and subtract rights come from the profile and apply equally to GUI and cashier;
      // can_disable and expiration editing still depend only on the bucket id.
      Bucket = GetBucketByProfile(IdBucket, ProfileId);

      Properties.gui_can_add = Bucket.PermissionAdd;
      Properties.gui_can_set = Bucket.PermissionSet;
      Properties.gui_can_sub = Bucket.PermissionSubtract;
      Properties.cashier_can_add = Bucket.PermissionAdd;
      Properties.cashier_can_set = Bucket.PermissionSet;
      Properties.cashier_can_sub = Bucket.PermissionSubtract;
      Properties.visible_sellevan_enabled = false;
      Properties.visible_promobox_enabled = false;
      Properties.bucket_profile = Bucket;

      switch (IdBucket)
      {
        case BucketId.RedemptionPoints:
        case BucketId.RankingLevelPoints_Discretional:
          Properties.can_disable = false;
          Properties.gui_expiration_can_enabled = true;
          break;

        case BucketId.RankingLevelPoints:
          Properties.can_disable = false;
          Properties.gui_expiration_can_enabled = false;
          break;

        case BucketId.Credit_NR:
        case BucketId.Credit_RE:
        case BucketId.Comp1_RedemptionPoints:
        case BucketId.Comp2_Credit_NR:
        case BucketId.Comp3_Credit_RE:
        case BucketId.RankingLevelPoints_Generated:
          Properties.can_disable = true;
          Properties.gui_expiration_can_enabled = true;
          break;
      } // case

      return Properties;
    } // GetProperties

    /// <summary>
    /// Checks if buckets are empty, and there is rows with value 
    /// </summary>
    /// <returns></returns>
    public static Boolean BucketsEmpty()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // Despite the name this deletes every bucket row with zero or null value and returns true
      // when the delete commits, not whether buckets are empty.
      _sb.AppendLine("   DELETE FROM CUSTOMER_BUCKET     ");
      _sb.AppendLine("    WHERE ISNULL(CBU_VALUE, 0) = 0 ");

      try
      {
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_cmd.ExecuteNonQuery();
          }

          _sql_trx.Commit();
        }

        return true;
      }
      catch (Exception)
      {
        return false;
      }
    } // BucketsEmpty

    /// <summary>
    /// Checks if buckets has a empty customer id, and there is rows with empty customer id
    /// </summary>
    /// <returns></returns>
    public static Boolean BucketsCustomerIdEmpty()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // This deletes bucket rows whose customer id is 0 and returns true when the delete commits.
      _sb.AppendLine("   DELETE  FROM CUSTOMER_BUCKET ");
      _sb.AppendLine("    WHERE  CBU_CUSTOMER_ID = 0  ");

      try
      {
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_cmd.ExecuteNonQuery();
          }

          _sql_trx.Commit();
        }

        return true;
      }
      catch (Exception)
      {
        return false;
      }
    } // BucketsCustomerIdEmpty

    /// <summary>
    /// Reads from the database the buckets whose days of non-use has exceeded.
    /// Only buckets with value greater than zero are expired.
    /// </summary>
    /// <param name="DtCustomerBucketsToExpire"></param>
    /// <returns></returns>
    private static Boolean ReadBucketsToExpire(out DataTable DtCustomerBucketsToExpire)
    {
      StringBuilder _sb;

      DtCustomerBucketsToExpire = new DataTable("CUSTOMER_BUCKET");

      try
      {
        _sb = new StringBuilder();

        // At most MAX_RECORDS_TO_EXPIRE rows are read per call; remaining buckets are expired on
        // later runs of the expiration task.
        _sb.AppendFormat(" SELECT   TOP {0}  c.CBU_BUCKET_ID                  ", MAX_RECORDS_TO_EXPIRE);
        _sb.AppendLine("      ,   c.CBU_CUSTOMER_ID                                                   ");
        _sb.AppendLine("      ,   c.CBU_VALUE                                                         ");
        _sb.AppendLine("   FROM   CUSTOMER_BUCKET c                                                   ");
        _sb.AppendLine("   JOIN   BUCKETS b on b.bu_bucket_id = c.cbu_bucket_id                       ");
        // Buckets with zero or null expiration days never expire.
        _sb.AppendLine("  WHERE   (ISNULL(b.bu_expiration_days, 0) > 0)                               ");    //-- Expiration day greater than zero
        // Inactivity is counted in whole days since the bucket was last updated; with 30
        // expiration days, a bucket updated 31 days ago expires and one updated 30 days ago does
        // not.
        _sb.AppendLine(" 	  AND   (DATEDIFF(DAY, c.cbu_updated, GETDATE()) > b.bu_expiration_days)    ");    //-- Expiration date is past
        _sb.AppendLine(" 	  AND   (ISNULL(c.cbu_value, 0) > 0)                                        ");    //-- Value greater than zero
        _sb.AppendLine(" ORDER BY c.CBU_CUSTOMER_ID, c.CBU_BUCKET_ID                                  ");

        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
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
    } // ReadBucketsToExpire

    /// <summary>
    /// Expire buckets sets the bucket to zero value and generates the movement asociated, then generates a cashier movement.
    /// </summary>
    /// <param name="DtCustomerBucketsToExpire"></param>
    /// <returns></returns>
    private static Boolean ProcessBucketsToExpire(DataTable DtCustomerBucketsToExpire)
    {
      const OperationCode _op_code = OperationCode.MULTIPLE_BUCKETS_EXPIRED;

      Boolean _account_exist;
      BucketId _bucket_id;
      Int64 _customer_id = -1;
      Int64 _operation_id = -1;
      Int64 _last_processed_customer = -1;
      String _movement_note;
      decimal _bucket_level_value;
      decimal _bucket_level_value_expired;
      decimal _bucket_level_value_old;
      OperationCode _operation_code = _op_code;
      BucketsForm _buckets_module;
      CashierSessionInfo _cashier_session_info;
      MovementType _account_movement_type;
      CASHIER_MOVEMENT _cashier_movement_type;

      _movement_note = Resource.String("STR_BUCKET_HAS_EXPIRED");
      _buckets_module = new BucketsForm();

      try
      {
        foreach (DataRow _row in DtCustomerBucketsToExpire.Rows)
        {
          using (DB_TRX _sql_trx = new DB_TRX())
          {
            // Each row runs in its own transaction, so a failure on one bucket leaves buckets
            // already committed expired and stops the remaining rows.
            if (!Accounts.ExistsAccount((Int64)_row["CBU_CUSTOMER_ID"], out _account_exist, _sql_trx.SqlTransaction))
            {
              continue;
            }

            if ((Decimal)_row["CBU_VALUE"] != 0)
            {
              _bucket_id = (BucketId)((Int64)_row["CBU_BUCKET_ID"]);
              _customer_id = (Int64)_row["CBU_CUSTOMER_ID"];
              // Movements and Operations
              _operation_code = _op_code;

              // Each bucket has its own expiry movement type at MULTIPLE_BUCKETS_EXPIRED plus the
              // bucket id, so the bucket ids and both movement enums must stay aligned.
              _account_movement_type = (MovementType)((Int32)MovementType.MULTIPLE_BUCKETS_EXPIRED + _bucket_id);
              _cashier_movement_type = (CASHIER_MOVEMENT)((Int32)CASHIER_MOVEMENT.MULTIPLE_BUCKETS_EXPIRED + _bucket_id);

              _bucket_level_value = (Decimal)_row["CBU_VALUE"];
              _bucket_level_value_expired = _bucket_level_value;
              _bucket_level_value_old = 0;

              // The bucket is zeroed first; the old value it reports is then compared below, so
              // movements are written only when the balance read earlier is still the current one.
              if (!BucketsUpdate.UpdateCustomerBucket(_customer_id, _bucket_id, null, _bucket_level_value, BucketOperation.EXPIRE, true, true, out _bucket_level_value_old, out _bucket_level_value_expired, _sql_trx.SqlTransaction))
              {
                return false;
              }

              // The multisite center has no cashier sessions, so there only the account movement
              // is written, with operation id 0 and no cashier movement.
              if (!GeneralParam.GetBoolean("MultiSite", "IsCenter", false))
              {
                _cashier_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);

                if (_cashier_session_info == null)
                {
                  return false;
                }

                // If the balance changed after it was read, the row is skipped without commit, so
                // the expiry is rolled back when the transaction is disposed.
                if (_bucket_level_value_old != _bucket_level_value)
                {
                  continue;
                }

                if (_account_exist)
                {
                  // Rows are ordered by customer, so one operation is created per customer and
                  // shared by all of that customer's expired buckets in this batch.
                  if (_last_processed_customer != _customer_id)
                  {
                    // Create operations
                    // It will only be inserted one operation by customer,
                    // if there are many buckets with an expired value, _last_processed_customer will be used to know
                    // if the operations dont insert before for the current customer
                    if (!Operations.DB_InsertOperation(_operation_code, _customer_id,
                                                       _cashier_session_info.CashierSessionId, 0, 0, 0, 0, 0,
                                                       0, 0, string.Empty, out _operation_id, _sql_trx.SqlTransaction))
                    {
                      return false;
                    }
                  }

                  // This also stops a customer whose first row was skipped from reusing the
                  // previous customer's operation id only when no operation was ever created.
                  if (_operation_id == -1)
                  {
                    return false;
                  }

                  // Create account movements
                  if (!_buckets_module.CreateAccountMovements(_account_movement_type,
                                                              _cashier_session_info,
                                                              _operation_id,
                                                              _bucket_level_value,
                                                              0,
                                                              _bucket_level_value,
                                                              0,
                                                              _customer_id,
                                                              _movement_note,
                                                              _sql_trx.SqlTransaction))
                  {
                    return false;
                  }

                  // Create cashier movements
                  if (!_buckets_module.CreateCashierMovements(_cashier_movement_type,
                                                              _cashier_session_info,
                                                              _operation_id,
                                                              _bucket_level_value,
                                                              0,
                                                              string.Empty,
                                                              _movement_note,
                                                              _sql_trx.SqlTransaction))
                  {
                    return false;
                  }
                }
              }
              else
              {
                _operation_id = 0;

                // Create account movements
                if (!_buckets_module.CreateAccountMovements(_account_movement_type, 
                                                            _operation_id, 
                                                            _bucket_level_value, 
                                                            0, 
                                                            _bucket_level_value, 
                                                            0, 
                                                            _customer_id, 
                                                            _movement_note, 
                                                            _sql_trx.SqlTransaction))
                {
                  return false;
                }
              }

              _last_processed_customer = _customer_id;

              _sql_trx.Commit();

            }

          }  // DB_TRX

        } // foreachs

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ProcessBucketsToExpire

    /// <summary>
    /// This function calculates expired buckets and sets to cero and also generates operations, movements and cashier movements 
    /// this function is called by CashierExpirationTask
    /// </summary>
    /// <returns></returns>
    public static Boolean BucketsExpirationByInactivityDays()
    {
      DataTable _customer_buckets_to_expire;

      try
      {
        // 1.- Generate DataTable of customer buckets
        if (!ReadBucketsToExpire(out _customer_buckets_to_expire))
        {
          Log.Error(" *** ReadBucketsToExpire failed.");

          return false;
        }

        if (_customer_buckets_to_expire == null)
        {
          return false;
        }

        // No rows to expire is a success, not an error.
        if (_customer_buckets_to_expire.Rows.Count == 0)
        {
          return true;
        }

        // 2.- Proccess each Bucket
        if (!ProcessBucketsToExpire(_customer_buckets_to_expire))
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

    /// <summary>
    /// Check if two different buckets have the same configuration, comparing bucket levels.
    /// </summary>
    /// <param name="BucketId1"></param>
    /// <param name="BucketId2"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean BucketsHaveSameConfiguration(BucketId BucketId1, BucketId BucketId2, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Object _bucket_result;

      _sb = new StringBuilder();

      _sb.AppendLine("                                                            ");
      _sb.AppendLine(" DECLARE @RESULT BIT                                        ");
      _sb.AppendLine(" SET @RESULT = 0                                            ");
      _sb.AppendLine("                                                            ");
      _sb.AppendLine("                                                            ");
      // Buckets match only when they share level flags and K factor, and some level has equal A
      // and B factors in both; if no level matches, the result stays 0.
      _sb.AppendLine(" IF EXISTS (SELECT  1                                       ");
      _sb.AppendLine(" 		          FROM  BUCKETS BU1                             ");
      _sb.AppendLine(" 		              , BUCKETS BU2                             ");
      _sb.AppendLine(" 	           WHERE  BU1.BU_BUCKET_ID = @pBucket_id_1        ");
      _sb.AppendLine(" 	             AND  BU2.BU_BUCKET_ID = @pBucket_id_2        ");
      _sb.AppendLine(" 	             AND  BU1.BU_LEVEL_FLAGS = BU2.BU_LEVEL_FLAGS ");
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
          _sql_cmd.Parameters.Add("@pBucket_id_1", SqlDbType.BigInt).Value = (Int32)BucketId1;
          _sql_cmd.Parameters.Add("@pBucket_id_2", SqlDbType.BigInt).Value = (Int32)BucketId2;

          _bucket_result = _sql_cmd.ExecuteScalar();

          if (_bucket_result != null && _bucket_result != DBNull.Value)
          {
            // The query always returns one bit, so a false is returned also when either bucket id
            // does not exist.
            return (Boolean)_bucket_result;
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
    /// Insert operations/movements/cashier_movements associated to a bucket promotion. 
    /// </summary>
    /// <param name="AccountInfo"></param>
    /// <param name="BucketCredit"></param>
    /// <param name="BucketCredit_InitialValue"></param>
    /// <param name="BucketId"></param>
    /// <param name="TerminalId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean InsertPromotionToAccount(MultiPromos.AccountInfo AccountInfo,
                                                   decimal BucketCredit,
                                                   decimal BucketCredit_InitialValue,
                                                   Buckets.BucketId BucketId,
                                                   Int32 TerminalId,
                                                   String TerminalName,
                                                   TerminalTypes TerminalType,
                                                   SqlTransaction Trx)
    {
      // A zero or negative credit is treated as nothing to do and reported as success.
      if (BucketCredit <= 0)
      {
        return true;
      }

      CashierSessionInfo _cashier_session_Info;
      AccountMovementsTable _account_movements_table;
      CashierMovementsTable _cashier_movements_table;
      GU_USER_TYPE _system_type;

      // Get the System User.
      switch (TerminalType)
      {
        case TerminalTypes.SAS_HOST:
          // On a SAS host the system user depends on whether the note acceptor is enabled, and the
          // terminal id is recorded on account movements only for the acceptor user.
          _system_type = Misc.IsNoteAcceptorEnabled() ? GU_USER_TYPE.SYS_ACCEPTOR : GU_USER_TYPE.SYS_GAMING_TABLE;
          break;

        case TerminalTypes.PROMOBOX:
          _system_type = Misc.GetUserTypePromobox();
          break;

        default:
          Log.Message(String.Format("Buckets.InsertPromotionToAccount: Invalid TerminalType {0}, TerminalId {1}, TerminalName {2}",
                                    TerminalType, TerminalId, TerminalName));
          return false;
      }

      // Get the Session associated to the System User.
      _cashier_session_Info = Cashier.GetSystemCashierSessionInfo(_system_type, Trx, TerminalName);
      if (_cashier_session_Info == null)
      {
        Log.Error("Buckets.InsertPromotionToAccount: GetSystemCashierSessionInfo failed.");
        return false;
      }

      // Insert Operation.
      Int64 _operation_id;
      RechargeOutputParameters _recharge_output_parameters;
      AccountPromotion _promotion_object;
      Promotion.PROMOTION_TYPE _promotion_type;

      // Determine the promotion to use.
      switch (BucketId)
      {
        case BucketId.Credit_NR:
          _promotion_type = Promotion.PROMOTION_TYPE.AUTOMATIC_BUCKET_NR_CREDIT;
          break;

        case BucketId.Credit_RE:
          _promotion_type = Promotion.PROMOTION_TYPE.AUTOMATIC_BUCKET_RE_CREDIT;
          break;

        default:
          Log.Error("not Promotions defined: Bucket Id = " + BucketId);
          return false;
      }

      // Check if there is an active promotion for 'Bucket' expired business logic.
      if (!Promotion.ReadPromotionData(Trx, _promotion_type, out _promotion_object))
      {
        return false;
      }

      if (!Operations.DB_InsertOperation(OperationCode.NA_PROMOTION, AccountInfo.AccountId,
                                         _cashier_session_Info.CashierSessionId, 0, 0, _promotion_object.Id, (Currency)BucketCredit, 0, 0,
                                         0, 0, String.Empty, out _operation_id, Trx))
      {
        return false;
      }

      int _terminal_id = _system_type == GU_USER_TYPE.SYS_ACCEPTOR ? TerminalId : 0;
      _account_movements_table = new AccountMovementsTable(_cashier_session_Info, _terminal_id, TerminalName);
      _cashier_movements_table = new CashierMovementsTable(_cashier_session_Info, TerminalName);

      if (!Accounts.DB_AddPromotion(new RechargeInputParameters()
                                     {
                                       AccountId = AccountInfo.AccountId,
                                       AccountLevel = AccountInfo.HolderLevel,
                                       CardPaid = true,
                                       CardPrice = 0,
                                       GenerateVouchers = false
                                     },
                                    _operation_id,
                                    _account_movements_table,
                                    _cashier_movements_table,
                                    _promotion_object.Id,
                                    (Currency)BucketCredit,
                                    0,
                                    Trx,
                                    out _recharge_output_parameters))
      {
        Log.Error(String.Format("Buckets.InsertPromotionToAccount: Can't apply promotion. AccountId {0}, PromoId {1}.", AccountInfo.AccountId, _promotion_object.Id));
        return false;
      }

      // The bucket is subtracted only after the promotion is added, in the caller's transaction,
      // so the caller must roll back if this returns false to avoid a promotion without a matching
      // debit.
      if (!BucketsUpdate.UpdateCustomerBucket(AccountInfo.AccountId, BucketId, BucketCredit_InitialValue, BucketCredit, BucketOperation.SUB_GENERATED, true, true, Trx))
      {
        return false;
      }

      return true;
    } // InsertPromotionToAccount

    //------------------------------------------------------------------------------
    // PURPOSE: Get the multiplier value by base in the in the mobile bank information
    //
    //  PARAMS:
    //      - INPUT:
    //          - BucketsInSessionInfo
    //
    //      - OUTPUT:
    //          - Currency
    //
    // RETURNS:
    //
    // NOTES:
    //

    public static Currency GetInSessionMultiplier(BucketsInSessionInfo BucketsInSessionInfo)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetInSessionMultiplier(BucketsInSessionInfo, _db_trx.SqlTransaction);
      }
    } // GetInSessionMultiplier

    //------------------------------------------------------------------------------
    // PURPOSE: Get the multiplier value by base in the in the mobile bank information
    //
    //  PARAMS:
    //      - INPUT:
    //          - BucketsInSessionInfo
    //          - Trx
    //
    //      - OUTPUT:
    //          - Currency
    //
    // RETURNS:
    //
    // NOTES:
    //
    public static Currency GetInSessionMultiplier(BucketsInSessionInfo BucketsInSessionInfo, SqlTransaction SqlTrx)
    {
      const Int64 _REDEEMABLE = 1;
      Currency _total_multiplier = 0;
      Boolean _is_anonymous = false;

      try
      {
        /// see if it is an anonymous or virtual account, if it is one of those, will return 0
        if (!MultiPromos.CheckAnonymousOrVirtualAccount(BucketsInSessionInfo.AccountId, out _is_anonymous, SqlTrx))
        {
          _is_anonymous = false;
        }

        // Anonymous or virtual accounts and any exception give a multiplier of 0.
        if (!_is_anonymous)
        {
          BucketsInSessionMultiplierParams _multiplier_params = new BucketsInSessionMultiplierParams(BucketsInSessionInfo, SqlTrx);

          // Only the redeemable bucket, id 1, contributes to the multiplier.
          foreach (DataRow _item_row in _multiplier_params.BucketsTable.Select("BU_BUCKET_ID = " + _REDEEMABLE))
          {
            _total_multiplier += (Currency)(_multiplier_params.GetCalculatedMultiplier((Buckets.BucketId)((Int64)_item_row["BU_BUCKET_ID"]),
                                                                                       (Decimal)_item_row["BUL_A_FACTOR"],
                                                                                       (Decimal)_item_row["BUL_B_FACTOR"],
                                                                                       (Boolean)_item_row["BU_K_FACTOR"] ? 1 : 0));
          }

          return _total_multiplier;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      // if was not possible, or it is an anonymous account, it will return 0
      return (Currency)0;
    } // GetInSessionMultiplier

    /// <summary>
    /// Gets a list of the Buckets with its profile configuration, if a Bucket does not
    /// have a profile config, it uses the default configuration.
    /// </summary>
    /// <param name="ProfileId"></param>
    /// <returns></returns>
    public static List<BucketProfile> GetBucketsByProfile(Int64 ProfileId)
    {
      BucketProfile _bucket;
      StringBuilder _sb;
      List<BucketProfile> _list_buckets_profile;

      try
      {
        _list_buckets_profile = new List<BucketProfile>();
        _sb = new StringBuilder();

        _sb.AppendLine("SELECT	BU_BUCKET_ID                                                                              ");
        _sb.AppendLine("			,	BU_NAME                                                                                   ");
        _sb.AppendLine("			, BU_BUCKET_TYPE                                                                            ");
        _sb.AppendLine("			,	BU_ENABLED                                                                                ");
        // A missing profile row yields permission true for add, set and subtract and limits of
        // zero, which means no limit.
        _sb.AppendLine("			, ISNULL(BLP_PERMISSION_ADD, 1) AS BLP_PERMISSION_ADD                                       ");
        _sb.AppendLine("			,	ISNULL(BLP_PERMISSION_SET, 1) AS BLP_PERMISSION_SET                                       ");
        _sb.AppendLine("			,	ISNULL(BLP_PERMISSION_SUBTRACT, 1) AS BLP_PERMISSION_SUBTRACT                             ");
        _sb.AppendLine("			,	ISNULL(BLP_LIMIT_DAY, 0) AS BLP_LIMIT_DAY                                                 ");
        _sb.AppendLine("			,	ISNULL(BLP_LIMIT_PLAYER, 0) AS BLP_LIMIT_PLAYER                                           ");
        _sb.AppendLine("FROM BUCKETS                                                                                      ");
        _sb.AppendLine("LEFT JOIN	BUCKET_LIMITS_PROFILE ON BLP_BUCKET_ID = BU_BUCKET_ID AND BLP_PROFILE_ID = @pProfileId  ");
        _sb.AppendLine("ORDER BY BU_ORDER_ON_REPORTS                                                                      ");

        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pProfileId", SqlDbType.BigInt).Value = ProfileId;

            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                // The two ranking-level buckets are left out; GetBucketByProfile falls back to a
                // default BucketProfile for them.
                if((Int64)_sql_reader[0] != (Int64)Buckets.BucketId.RankingLevelPoints_Generated && (Int64)_sql_reader[0] != (Int64)Buckets.BucketId.RankingLevelPoints_Discretional)
                {
                  _bucket = new BucketProfile();

                  _bucket.BucketId = (Buckets.BucketId)(Int64)_sql_reader[0];
                  _bucket.BucketName = _sql_reader[1].ToString();
                  _bucket.BucketType = (Buckets.BucketType)_sql_reader[2];
                  _bucket.Enabled = (Boolean)_sql_reader[3];
                  _bucket.PermissionAdd = (Boolean)_sql_reader[4];
                  _bucket.PermissionSet = (Boolean)_sql_reader[5];
                  _bucket.PermissionSubtract = (Boolean)_sql_reader[6];
                  _bucket.LimitByDay = _sql_reader.IsDBNull(7) ? 0 : (Decimal)_sql_reader[7];
                  _bucket.LimitByPlayer = _sql_reader.IsDBNull(8) ? 0 : (Decimal)_sql_reader[8];
                  _bucket.ProfileId = ProfileId;

                  _list_buckets_profile.Add(_bucket);
                }
              }
            }
          }
        }
      }
      catch(Exception ex)
      {
        Log.Error("Buckets -> GetBucketsByProfile() ");
        Log.Exception(ex);
        // On failure an empty list is returned instead of null, so callers can always iterate the
        // result.
        _list_buckets_profile = new List<BucketProfile>();

        return _list_buckets_profile;
      }

      return _list_buckets_profile;
    } // GetBucketsByProfile

    /// <summary>
    /// Retrieves the list of all buckets with a specified bucket ID
    /// If Bucket Id is not found then a new default BucketProfile based on bucket ID will be returned
    /// </summary>
    public static BucketProfile GetBucketByProfile(Buckets.BucketId BucketId, Int64 ProfileId)
    {
      foreach (BucketProfile _bucket in GetBucketsByProfile(ProfileId))
      {
        if (_bucket.BucketId == BucketId)
        {
          return _bucket;
        }
      }

      // When the profile has no matching row, a BucketProfile built from the bucket id and profile
      // id is returned, so callers never receive null.
      return new BucketProfile(BucketId, ProfileId);
    } // GetBucketByProfile

    /// <summary>
    /// Updates the data from a list of BucketProfile with a specified Profile ID.
    /// </summary>
    /// <param name="ListBucketProfile"></param>
    /// <param name="ProfileId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean UpdateBucketByProfile(List<BucketProfile> ListBucketProfile, Int64 ProfileId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("IF EXISTS(SELECT 1                                      ");
      _sb.AppendLine("					FROM BUCKET_LIMITS_PROFILE                    ");
      _sb.AppendLine("					WHERE BLP_BUCKET_ID = @pBucketId              ");
      _sb.AppendLine("						AND BLP_PROFILE_ID = @pProfileId)           ");
      _sb.AppendLine("	BEGIN                                                 ");
      _sb.AppendLine("		UPDATE	BUCKET_LIMITS_PROFILE                       ");
      _sb.AppendLine("		SET	BLP_PERMISSION_ADD = @pPermissionAdd            ");
      _sb.AppendLine("			,	BLP_PERMISSION_SET = @pPermissionSet            ");
      _sb.AppendLine("			,	BLP_PERMISSION_SUBTRACT = @pPermissionSubtract  ");
      _sb.AppendLine("			,	BLP_LIMIT_DAY = @pLimitDay                      ");
      _sb.AppendLine("			,	BLP_LIMIT_PLAYER = @pLimitPlayer                ");
      _sb.AppendLine("			,	BLP_DATETIME = GETDATE()                        ");
      _sb.AppendLine("		WHERE BLP_BUCKET_ID = @pBucketId                    ");
      _sb.AppendLine("			AND BLP_PROFILE_ID = @pProfileId                  ");
      _sb.AppendLine("	END                                                   ");
      _sb.AppendLine("ELSE                                                    ");
      _sb.AppendLine("	BEGIN                                                 ");
      _sb.AppendLine("		INSERT INTO BUCKET_LIMITS_PROFILE                   ");
      _sb.AppendLine("								(	BLP_BUCKET_ID                         ");
      _sb.AppendLine("								,	BLP_PROFILE_ID                        ");
      _sb.AppendLine("								,	BLP_PERMISSION_ADD                    ");
      _sb.AppendLine("								,	BLP_PERMISSION_SET                    ");
      _sb.AppendLine("								,	BLP_PERMISSION_SUBTRACT               ");
      _sb.AppendLine("								,	BLP_LIMIT_DAY                         ");
      _sb.AppendLine("								,	BLP_LIMIT_PLAYER                      ");
      _sb.AppendLine("								,	BLP_DATETIME                          ");
      _sb.AppendLine("								)                                       ");
      _sb.AppendLine("		VALUES	(	@pBucketId                                ");
      _sb.AppendLine("						,	@pProfileId	                              ");
      _sb.AppendLine("						,	@pPermissionAdd                           ");
      _sb.AppendLine("						,	@pPermissionSet                           ");
      _sb.AppendLine("						,	@pPermissionSubtract                      ");
      _sb.AppendLine("						,	@pLimitDay                                ");
      _sb.AppendLine("						,	@pLimitPlayer                             ");
      _sb.AppendLine("						, GETDATE()                                 ");
      _sb.AppendLine("						)                                           ");
      _sb.AppendLine("	END                                                   ");

      try
      {
        // All profiles are written through the caller's transaction; a failure part way returns
        // false, and undoing the rows already written is left to the caller.
        foreach (BucketProfile _bucket_profile in ListBucketProfile)
        {
          // The SQL is an update-or-insert keyed on bucket id and profile id, so saving the same
          // profile twice leaves one row per bucket.
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = _bucket_profile.BucketId;
            _sql_cmd.Parameters.Add("@pProfileId", SqlDbType.BigInt).Value = _bucket_profile.ProfileId;
            _sql_cmd.Parameters.Add("@pPermissionAdd", SqlDbType.Bit).Value = _bucket_profile.PermissionAdd;
            _sql_cmd.Parameters.Add("@pPermissionSet", SqlDbType.Bit).Value = _bucket_profile.PermissionSet;
            _sql_cmd.Parameters.Add("@pPermissionSubtract", SqlDbType.Bit).Value = _bucket_profile.PermissionSubtract;
            _sql_cmd.Parameters.Add("@pLimitDay", SqlDbType.Money).Value = _bucket_profile.LimitByDay;
            _sql_cmd.Parameters.Add("@pLimitPlayer", SqlDbType.Money).Value = _bucket_profile.LimitByPlayer;

            _sql_cmd.ExecuteNonQuery();
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    }

    /// <summary>
    /// Check if the current added amount is greater than the permitted
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="AmountToGrant"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean IsBucketLimitExceeded(Buckets.BucketId BucketId, Int64 ProfileId, Int64 AccountId, Int64 UserId, Decimal AmountToGrant, out String Message, SqlTransaction SqlTrx)
    {
      Message = String.Empty;

      Decimal _amount_granted_day;
      Decimal _amount_granted_Player;
      Decimal _remaining_by_day;
      Decimal _remaining_by_player;

      BucketProfile _bucket_profile = Buckets.GetBucketByProfile(BucketId, ProfileId);

      // A limit of zero means no limit, so with both limits at zero no database read is made and
      // the grant is always allowed.
      if (_bucket_profile.LimitByDay == 0 && _bucket_profile.LimitByPlayer == 0)
      {
        return false;
      }

      // If the granted amounts cannot be read, the limit is treated as exceeded with an empty
      // message, so a read failure blocks the grant.
      if (!Buckets.GetCurrentAmountGranted(BucketId, AccountId, UserId, out _amount_granted_day, out _amount_granted_Player, SqlTrx))
      {
        Message = String.Empty;
        return true;
      }

      // Once the amount already granted reaches the limit, any further grant is refused, even one
      // of zero.
      if (_bucket_profile.LimitByDay > 0 && _amount_granted_day >= _bucket_profile.LimitByDay)
      {
        Message = Resource.String("STR_BUCKET_LIMIT_EXCEEDED_DAY");
        return true;
      }

      if (_bucket_profile.LimitByPlayer > 0 && _amount_granted_Player >= _bucket_profile.LimitByPlayer)
      {
        Message = Resource.String("STR_BUCKET_LIMIT_EXCEEDED_PLAYER");
        return true;
      }

      if (_bucket_profile.LimitByDay > 0)
      {
        // The remaining allowance is floored at zero; with a day limit of 500 and 420 already
        // granted, at most 80 more may be granted, and 81 is refused.
        _remaining_by_day = _bucket_profile.LimitByDay - _amount_granted_day;
        _remaining_by_day = (_remaining_by_day < 0 ? 0 : _remaining_by_day) ;

        if (AmountToGrant > _remaining_by_day)
        {
          Message = Resource.String("STR_BUCKET_LIMIT_WOULD_EXCEED_DAY");
          return true;
        }
      }

      if (_bucket_profile.LimitByPlayer > 0)
      {
        _remaining_by_player = _bucket_profile.LimitByPlayer - _amount_granted_Player;
        _remaining_by_player = (_remaining_by_player < 0 ? 0 : _remaining_by_player);

        if (AmountToGrant > _remaining_by_player)
        {
          Message = Resource.String("STR_BUCKET_LIMIT_WOULD_EXCEED_PLAYER");
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Returns the current amount granted each by day and player
    /// </summary>
    public static Boolean GetCurrentAmountGranted(Buckets.BucketId BucketId, Int64 AccountId, Int64 UserId, out Decimal AmountGrantedDay, out Decimal AmountGrantedPlayer, SqlTransaction SqlTrx)
    {
      AmountGrantedDay = 0;
      AmountGrantedPlayer = 0;

      StringBuilder _sql_query;

      _sql_query = new StringBuilder();
      _sql_query.AppendLine("SELECT	AM_ACCOUNT_ID AS BU_ACCOUNT_ID                                            ");
      _sql_query.AppendLine("			,	CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN AM_TYPE - @pMovementTypeManualAdd       ");
      _sql_query.AppendLine("						  WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN AM_TYPE - @pMovementTypeManualSub       ");
      _sql_query.AppendLine("						  WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN AM_TYPE - @pMovementTypeManualSet       ");
      _sql_query.AppendLine("						  END BU_BUCKET_ID                                                                                                                ");
      _sql_query.AppendLine("			,	CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN 'ADD'                                   ");
      _sql_query.AppendLine("						  WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN 'SUB'                                   ");
      _sql_query.AppendLine("						  WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN 'SET'                                   ");
      _sql_query.AppendLine("              END BU_OPERATION                                                                                                                ");
      _sql_query.AppendLine("			,	SUM(CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN AM_ADD_AMOUNT                       ");
      _sql_query.AppendLine("						      WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN AM_SUB_AMOUNT                       ");
      // A manual set is counted by the size of the change it made, so setting a balance from 100
      // to 40 adds 60 to the amount granted, as does setting it from 40 to 100.
      _sql_query.AppendLine("						      WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN ABS(AM_ADD_AMOUNT - AM_SUB_AMOUNT)  ");
      _sql_query.AppendLine("						      ELSE 0 END) BU_AMOUNT                                                                                                       ");
      _sql_query.AppendLine("			, dbo.Opening(0, AM_DATETIME)	BU_DATETIME                                                                                               ");
      _sql_query.AppendLine("FROM ACCOUNT_MOVEMENTS                                                                                                                        ");
      _sql_query.AppendLine("LEFT JOIN ACCOUNT_OPERATIONS ON AO_OPERATION_ID = AM_OPERATION_ID	                                                                            ");
      // Only movements whose gaming day (dbo.Opening of the movement time) equals today's gaming
      // day are counted, so the daily limit resets at the opening hour rather than at midnight.
      _sql_query.AppendLine("WHERE  dbo.Opening(0, AM_DATETIME) = dbo.Opening(0, GETDATE())                                                                                ");
      _sql_query.AppendLine("	AND AM_TYPE >= @pMovementTypeManualAdd                                                                                                      ");
      _sql_query.AppendLine("	AND AM_TYPE <= @pMovementTypeManualSetLast                                                                                                  ");
      // Only movements whose operation was made by this user are summed, so both limits apply to
      // what one user granted today, not to what all users granted.
      _sql_query.AppendLine("	AND AO_USER_ID = @pUserId                                                                                                                   ");
      // The bucket id is recovered from the movement type as an offset from the start of its
      // manual add, subtract or set range; a movement of type MULTIPLE_BUCKETS_Manual_Add + 3
      // counts toward bucket 3.
      _sql_query.AppendLine("	AND	CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN AM_TYPE - @pMovementTypeManualAdd         ");
      _sql_query.AppendLine("						WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN AM_TYPE - @pMovementTypeManualSub         ");
      _sql_query.AppendLine("						WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN AM_TYPE - @pMovementTypeManualSet         ");
      _sql_query.AppendLine("						ELSE AM_TYPE END = @pBucketId                                                                                                     ");
      _sql_query.AppendLine("GROUP BY AM_ACCOUNT_ID, dbo.Opening(0, AM_DATETIME), AM_TYPE                                                                                  ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_query.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pMovementTypeManualAdd", SqlDbType.BigInt).Value = MovementType.MULTIPLE_BUCKETS_Manual_Add;
          _sql_cmd.Parameters.Add("@pMovementTypeManualAddLast", SqlDbType.BigInt).Value = MovementType.MULTIPLE_BUCKETS_Manual_Add_Last;
          _sql_cmd.Parameters.Add("@pMovementTypeManualSub", SqlDbType.BigInt).Value = MovementType.MULTIPLE_BUCKETS_Manual_Sub;
          _sql_cmd.Parameters.Add("@pMovementTypeManualSubLast", SqlDbType.BigInt).Value = MovementType.MULTIPLE_BUCKETS_Manual_Sub_Last;
          _sql_cmd.Parameters.Add("@pMovementTypeManualSet", SqlDbType.BigInt).Value = MovementType.MULTIPLE_BUCKETS_Manual_Set;
          _sql_cmd.Parameters.Add("@pMovementTypeManualSetLast", SqlDbType.BigInt).Value = MovementType.MULTIPLE_BUCKETS_Manual_Set_Last;
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId;
          _sql_cmd.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = BucketId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              AmountGrantedDay = AmountGrantedDay + (Convert.ToDecimal(_sql_reader["BU_AMOUNT"]));
              // The day total sums every account this user touched today, while the player total
              // keeps only rows for AccountId; with 30 given to account A and 20 to account B,
              // asking for A gives day 50 and player 30.
              AmountGrantedPlayer = ((Int64)_sql_reader["BU_ACCOUNT_ID"] == AccountId ? AmountGrantedPlayer + (Convert.ToDecimal(_sql_reader["BU_AMOUNT"])) : AmountGrantedPlayer + 0);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("Error getting current amount granted => GetCurrentAmountGranted() ");
        Log.Exception(ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns the name of the bucket
    /// </summary>
    /// <param name="BucketId"></param>
    /// <param name="BucketName"></param>
    /// <returns></returns>
    public static Boolean GetBucketInfo(Buckets.BucketId BucketId, out String BucketName, out Boolean BucketEnabled, out Buckets.BucketType BucketType, SqlTransaction SqlTrx)
    {
      BucketName = String.Empty;
      BucketEnabled = false;
      // Until the row is read the type defaults to the value with the same number as the bucket
      // id; if no row exists the method still returns true with an empty name and disabled.
      BucketType = (BucketType)BucketId;
      StringBuilder _sql_query;

      _sql_query = new StringBuilder();
      _sql_query.AppendLine("SELECT	BU_NAME                   ");
      _sql_query.AppendLine("			,	BU_ENABLED                ");
      _sql_query.AppendLine("			, BU_BUCKET_TYPE            ");
      _sql_query.AppendLine("FROM BUCKETS                      ");
      _sql_query.AppendLine("WHERE BU_BUCKET_ID = @pBucketId   ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_query.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = BucketId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              BucketName = _sql_reader["BU_NAME"].ToString();
              BucketEnabled = (Boolean)_sql_reader["BU_ENABLED"];
              BucketType = (Buckets.BucketType)_sql_reader["BU_BUCKET_TYPE"];
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("Error getting Info Bucket Id: " + BucketId.ToString() + " => GetBucketInfo() ");
        Log.Exception(ex);

        return false;
      }
      return true;
    }
  }
}

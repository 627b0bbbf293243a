using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Counters;
using WELVOLIA.Common.TITO;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class BucketsForm
  {
    #region Public Methods

    /// <summary>
    /// Returns the bucket ids ordered by BU_ORDER_ON_REPORTS. By default id 8 is left out and
    /// disabled buckets are kept. Returns false if the query fails, with the exception logged and
    /// BucketsID left empty or partly filled.
    /// </summary>
    public Boolean GetBucketsID(out List<long> BucketsID, Boolean OnlyEnabledBuckets = false, Boolean IncludeBucketSubsetLevel = false)
    {
      StringBuilder _sb;

      BucketsID = new List<Int64>();

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("SELECT BU_BUCKET_ID                                           ");
        _sb.AppendLine("  FROM BUCKETS                                                ");

        // A WHERE is needed whenever at least one filter follows. With OnlyEnabledBuckets false
        // and IncludeBucketSubsetLevel true there is no filter, so every row is returned.
        if (OnlyEnabledBuckets || !IncludeBucketSubsetLevel)
        {
          _sb.AppendLine("  WHERE                                                     ");
        }

        if (OnlyEnabledBuckets)
        {
          _sb.AppendLine("  BU_ENABLED = 1                                            ");
          // An AND is needed only when the id 8 filter comes after the enabled filter. Changing
          // the order of these two blocks would produce invalid SQL.
          if (!IncludeBucketSubsetLevel)
          {
            _sb.AppendLine("  AND                                                     ");
          }
        }

        // First level buckets (BU_BUCKET_ID => 8) is excluded for selecting all the levels.
        if (!IncludeBucketSubsetLevel)
        {
          _sb.AppendLine("  (BU_BUCKET_ID <> 8)                                       ");
        }

        _sb.AppendLine("  ORDER BY BU_ORDER_ON_REPORTS                                ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                // The cast assumes BU_BUCKET_ID is a bigint column. Any other column type throws,
                // the exception is logged, and the method returns false.
                BucketsID.Add((Int64)_sql_reader["BU_BUCKET_ID"]);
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
    } // GetBucketsID

    /// <summary>
    /// Lists the enabled buckets visible to the Terminal flags. It uses a LEFT JOIN, so a customer
    /// with no row for a bucket still gets it with VALUE 0. Names come from
    /// Buckets.GetBucketNameByType rather than BU_NAME.
    /// </summary>
    public Boolean GetBucketsByUser(Int64 AccountId, BucketVisibility Terminal, out DataTable DtBuckets)
    {
      StringBuilder _sb;
      DtBuckets = new DataTable();

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("SELECT BU_NAME                               ");
        _sb.AppendLine("     , ISNULL(CBU_VALUE,0) AS VALUE          ");
        _sb.AppendLine("     , BU_BUCKET_ID                          ");
        // STR_VALUE is a one-space placeholder. It makes the filled table contain a string column
        // that the loop below overwrites with the formatted value.
        _sb.AppendLine("     , ' ' AS STR_VALUE                      ");
        _sb.AppendLine("     , BU_BUCKET_TYPE                        ");
        _sb.AppendLine("  FROM BUCKETS                               ");
        _sb.AppendLine("LEFT JOIN CUSTOMER_BUCKET                    ");
        _sb.AppendLine("       ON BU_BUCKET_ID = CBU_BUCKET_ID       ");
        _sb.AppendLine("      AND CBU_CUSTOMER_ID = @pAccountId      ");
        _sb.AppendLine("    WHERE BU_ENABLED = 1                     ");
        // This is a bitwise match. A bucket is listed when it shares at least one flag with
        // Terminal. With Terminal equal to 0, no rows are returned.
        _sb.AppendLine("    AND   BU_VISIBLE_FLAGS & @pTerminal != 0 ");
        _sb.AppendLine("  ORDER BY BU_ORDER_ON_REPORTS               ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pTerminal", SqlDbType.Int).Value = Terminal;

            using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_cmd))
            {
              _sql_adap.Fill(DtBuckets);

              foreach (DataRow _dr in DtBuckets.Rows)
              {
                // The bucket id is cast straight to BucketType to look up the name. The stored
                // BU_NAME is replaced.
                _dr["BU_NAME"] = Buckets.GetBucketNameByType((BucketType)(Int64)_dr["BU_BUCKET_ID"]);
                _dr["STR_VALUE"] = SetCurrencyValue((Decimal)_dr["VALUE"], (BucketType)_dr["BU_BUCKET_TYPE"]);
              }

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
    } // GetBucketsByUser
    
    // PURPOSE: Build the SQL string to get the Bucket Name
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS: string
    //
    private String GetBucketNameSQL()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("SELECT  ISNULL(BU_NAME, 'BUCKET ' + CONVERT(NVARCHAR, BU_BUCKET_ID)) AS BU_NAME   ");
      _sb.AppendLine("  FROM  BUCKETS                                                                   ");
      _sb.AppendLine(" WHERE  BU_BUCKET_ID = @pBucketId                                                 ");

      return _sb.ToString();
    }

    // PURPOSE: Build the SQL string to get the Bucket Type
    //          
    //  PARAMS:
    //      - INPUT:
    //          
    //      - OUTPUT:
    //              
    // RETURNS: string
    //
    private String GetBucketTypeSQL()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("SELECT  BU_BUCKET_TYPE                                  ");
      _sb.AppendLine("  FROM  BUCKETS                                         ");
      _sb.AppendLine(" WHERE  BU_BUCKET_ID = @pBucketId                       ");

      return _sb.ToString();
    }

    // PURPOSE: Convert MovementType to BuckedId
    //
    //  PARAMS:
    //      - INPUT: MovementType
    //               
    //      - OUTPUT:
    //                   
    // RETURNS:  int
    //
    private int GetBucketId(int Movement)
    {
      // Integer division drops the remainder, so this keeps only the last two decimal digits of
      // the movement code. For example, 1305 gives 1305 - 1300 = 5.
      int _subMovCode = Movement / 100;
      _subMovCode *= 100;

      return Movement - _subMovCode;
    }

    // PURPOSE: Convert MovementType to BuckedId
    //
    //  PARAMS:
    //      - INPUT: MovementType
    //
    //      - OUTPUT:
    //
    // RETURNS: BucketId
    //
    private BucketId GetBucketId(MovementType AccountMovement)
    {
      return (BucketId)GetBucketId((int)AccountMovement);
    }

    // PURPOSE: Convert MovementType to BuckedId
    //
    //  PARAMS:
    //      - INPUT: CASHIER_MOVEMENT
    //          
    //      - OUTPUT:
    //                  
    // RETURNS: BucketId
    //
    private BucketId GetBucketId(CASHIER_MOVEMENT AccountMovement)
    {
      return (BucketId)GetBucketId((int)AccountMovement);
    }

    // PURPOSE: Obtain the BucketName from a CashierMovement
    //                  
    //  PARAMS:
    //      - INPUT: CASHIER_MOVEMENT 
    //          
    //      - OUTPUT: String
    //                  
    // RETURNS:
    //     - TRUE: Bucket name obtained
    //     - FALSE: Bucket name not obtained
    //
    public Boolean GetBucketName(CASHIER_MOVEMENT CashierMovement, out String BucketName)
    {
      return GetBucketName(GetBucketId(CashierMovement), out BucketName);
    }

    // PURPOSE: Obtain the BucketName from a movement
    //          
    //  PARAMS:
    //      - INPUT: MovementType
    //          
    //      - OUTPUT: String
    //
    // RETURNS: 
    //     - TRUE: Bucket name obtained
    //     - FALSE: Bucket name not obtained
    //
    public Boolean GetBucketName(MovementType AccountMovement, out String BucketName)
    {
      return GetBucketName(GetBucketId(AccountMovement), out BucketName);
    }

    // PURPOSE: Obtain the BucketName from a BucketId
    //                  
    //  PARAMS:
    //      - INPUT: BucketId
    //          
    //      - OUTPUT: String
    //                       
    // RETURNS: 
    //     - TRUE: Bucket name obtained
    //     - FALSE: Bucket name not obtained
    //
    public Boolean GetBucketName(BucketId BucketId, out String BucketName)
    {
      BucketName = String.Empty;

      try
      {
        String _str_sql = GetBucketNameSQL();

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_str_sql, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pBucketId", SqlDbType.Int).Value = BucketId;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              // The query only checks that the bucket row exists. The returned name comes from
              // Buckets.GetBucketNameByType, not from the SQL result.
              if (!_reader.Read())
              {
                return false;
              }

              BucketName = Buckets.GetBucketNameByType(BucketId);

              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message("Error: BucketsFrom.GetBucketName");
        Log.Exception(_ex);

        return false;
      }
    } // GetBucketName

    // PURPOSE: Obtain the BucketType from a MovementType
    //                  
    //  PARAMS:
    //      - INPUT: MovementType
    //
    //      - OUTPUT: BucketType
    //                       
    // RETURNS: 
    //     - TRUE: Bucket type obtained
    //     - FALSE: Bucket type not obtained
    //
    public Boolean GetBucketType(MovementType Account_Movement, out BucketType BucketType)
    {
      return GetBucketType(GetBucketId(Account_Movement), out BucketType);
    }

    // PURPOSE: Obtain the BucketType from a movement
    //                  
    //  PARAMS:
    //      - INPUT: CASHIER_MOVEMENT
    //
    //      - OUTPUT: BucketType
    //                       
    // RETURNS: 
    //     - TRUE: Bucket type obtained
    //     - FALSE: Bucket type not obtained
    //
    public Boolean GetBucketType(CASHIER_MOVEMENT CashierMovement, out BucketType BucketType)
    {
      return GetBucketType(GetBucketId(CashierMovement), out BucketType);
    }

    // PURPOSE: Obtain the BucketType from a BucketId
    //                  
    //  PARAMS:
    //      - INPUT: BucketId
    //                  
    //      - OUTPUT: BucketType
    //
    // RETURNS:
    //     - TRUE: Bucket type obtained
    //     - FALSE: Bucket type not obtained
    //
    public Boolean GetBucketType(BucketId BucketId, out BucketType BucketType)
    {
      BucketType = default(BucketType);

      try
      {
        String _str_sql = GetBucketTypeSQL();

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_str_sql, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pBucketId", SqlDbType.Int).Value = BucketId;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              // If no row matches, the method returns false and BucketType stays at its default
              // value.
              if (_reader.Read())
              {
                BucketType = (BucketType)_reader["BU_BUCKET_TYPE"];
              }
              else
              {
                return false;
              }
            }

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message("Error: BucketsFrom.GetBucketType");
        Log.Exception(_ex);

        return false;
      }
    } // GetBucketType

    // PURPOSE: Apply the corret string format to a BucketType valut
    //                                  
    //  PARAMS:
    //      - INPUT: 
    //          
    //      - OUTPUT:
    //                              
    // RETURNS:
    //
    public String SetCurrencyValue(Decimal Value, Bralavia.Constants.Legacy.Buckets.BucketType Type)
    {
      string _val = string.Empty;
      Currency _valCur = 0;

      // Currency values are truncated to 2 decimals and points to whole numbers, for example
      // 12.349 becomes 12.34 and 7.9 points becomes 7. Any other unit yields an empty string.
      switch (Buckets.GetBucketUnits(Type))
      {
        case BucketUnits.Currency:
          // if a value has more than 2 decimals is truncated,
          // if not in grid will be showed for example: MN$ 1.1234567 will be showed and end user does not understand
          _valCur = Math.Truncate(Value * 100) / 100;
          _val = _valCur.ToString();
          break;
        case BucketUnits.Points:
          _val = Math.Truncate(Value).ToString();
          break;
        default:
          _val = string.Empty;
          break;
      }

      return (String)_val;
    } // SetCurrencyValue    
    
    
    /// <summary>
    /// Create a CashierMovement
    /// </summary>
    /// <param name="CashierMovement"></param>
    /// <param name="CashierSession"></param>
    /// <param name="Operation_id"></param>
    /// <param name="Amount"></param>
    /// <param name="AccountId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean CreateCashierMovements(CASHIER_MOVEMENT CashierMovement, CashierSessionInfo CashierSession, Int64 Operation_id, Decimal Amount, Int64 AccountId, String TrackData, String Reason, SqlTransaction SqlTrx)
    {
      CashierMovementsTable _cashier_movements;

      _cashier_movements = new CashierMovementsTable(CashierSession);
      _cashier_movements.Add(Operation_id, CashierMovement, Amount, AccountId, TrackData, Reason);

      if (!_cashier_movements.Save(SqlTrx)) { return false; }

      return true;
    } // CreateCashierMovements

    /// <summary>
    /// Create an AccountMovement
    /// </summary>
    /// <param name="Movement_Type"></param>
    /// <param name="CashierSession"></param>
    /// <param name="Operation_id"></param>
    /// <param name="InitBalance"></param>
    /// <param name="AddAmount"></param>
    /// <param name="SubAmount"></param>
    /// <param name="FinalBalance"></param>
    /// <param name="AccountId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean CreateAccountMovements(MovementType Movement_Type, CashierSessionInfo CashierSession, Int64 Operation_id, Decimal InitBalance, Decimal AddAmount, Decimal SubAmount, Decimal FinalBalance, Int64 AccountId, String Reason, SqlTransaction SqlTrx)
    {
      AccountMovementsTable _account_movements;

      _account_movements = new AccountMovementsTable(CashierSession);

      _account_movements.Add(Operation_id, AccountId, Movement_Type, InitBalance, SubAmount, AddAmount, FinalBalance, Reason);

      if (!_account_movements.Save(SqlTrx)) { return false; }

      return true;
    } // CreateAccountMovements

    /// <summary>
    /// Create an AccountMovement
    /// </summary>
    /// <param name="Movement_Type"></param>
    /// <param name="Operation_id"></param>
    /// <param name="InitBalance"></param>
    /// <param name="AddAmount"></param>
    /// <param name="SubAmount"></param>
    /// <param name="FinalBalance"></param>
    /// <param name="AccountId"></param>
    /// <param name="ReasonDescription"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean CreateAccountMovements(MovementType Movement_Type, Int64 Operation_id,
        Decimal InitBalance, Decimal AddAmount, Decimal SubAmount, Decimal FinalBalance, 
        Int64 AccountId, BucketsUpdateReason? BucketUpdateReason, String ReasonDescription, SqlTransaction SqlTrx)
    {
      AccountMovementsTable _account_movements;

      _account_movements = new AccountMovementsTable(0, "",0,"");

      _account_movements.Add(Operation_id, AccountId, Movement_Type, InitBalance, SubAmount, AddAmount, FinalBalance, ReasonDescription, BucketUpdateReason);

      if (!_account_movements.Save(SqlTrx)) { return false; }

      return true;
    } // CreateAccountMovements

    /// <summary>
    /// Create an AccountMovement
    /// </summary>
    /// <param name="Movement_Type"></param>
    /// <param name="Operation_id"></param>
    /// <param name="InitBalance"></param>
    /// <param name="AddAmount"></param>
    /// <param name="SubAmount"></param>
    /// <param name="FinalBalance"></param>
    /// <param name="AccountId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean CreateAccountMovements(MovementType Movement_Type, Int64 Operation_id, Decimal InitBalance, Decimal AddAmount, Decimal SubAmount, Decimal FinalBalance, Int64 AccountId, String Reason, SqlTransaction SqlTrx)
    {
      AccountMovementsTable _account_movements;

      _account_movements = new AccountMovementsTable(0, "", 0, "");

      _account_movements.Add(Operation_id, AccountId, Movement_Type, InitBalance, SubAmount, AddAmount, FinalBalance, Reason);

      if (!_account_movements.Save(SqlTrx)) { return false; }

      return true;
    } // CreateAccountMovements

    #endregion

    #region Public

    /// <summary>
    /// Check if there are enabled bucket
    /// </summary>
    /// <returns></returns>
    public Boolean HasBucketsEnabled()
    {
      List<Int64> _list_enabled_buckets;

      if (!GetBucketsID(out _list_enabled_buckets, true, false))
      {
        return false;
      }

      if (_list_enabled_buckets == null)
      {
        return false;
      }

      return _list_enabled_buckets.Count > 0;
    } // HasBucketsEnabled
    #endregion
  }
}

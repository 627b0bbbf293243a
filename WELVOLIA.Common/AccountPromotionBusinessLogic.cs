/*
 * Handles account promotions: it filters candidate accounts, assigns accounts to a promotion
 * within its global monthly limit, and links a pending promotion to a terminal draw operation. It
 * also reads promo game values and expiration dates, updates promotion statuses, and runs the
 * bonus spin expiration and daily insert once per opening day. Public wrappers open a DB_TRX of
 * their own and pass its transaction to a private overload. Overloads that take a caller's
 * SqlTransaction leave the commit to that caller. Most database helpers catch exceptions, log
 * them, and return false, a default value or an untouched result instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion
  {
    /// <summary>
    /// Finds the gift instance whose GIN_DATA_01 holds the account promotion id. ExecuteScalar
    /// takes the first column of the first row, and there is no ORDER BY, so one of several matches
    /// is returned without a set order. No row, a NULL value or an exception all give false with
    /// the out value left at 0.
    /// </summary>
    private static Boolean GetGiftInstanceId(Int64 AccountPromotionId, out Int64 GiftInstanceId, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;
      // The out value must be set before any return, and 0 is what every failing path hands back.
      GiftInstanceId = 0;

      try
      {
        _sql_txt = new StringBuilder();     
        _sql_txt.AppendLine("SELECT   GIN_GIFT_INSTANCE_ID");
        _sql_txt.AppendLine("  FROM   GIFT_INSTANCES      ");
        _sql_txt.AppendLine(" WHERE   GIN_DATA_01 = @pAccountPromotionId");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountPromotionId", SqlDbType.BigInt).Value = AccountPromotionId;

          object _obj = _cmd.ExecuteScalar();
          if (_obj != null && _obj != DBNull.Value)
          {
            // This is an unboxing cast, so the column has to come back as bigint. Any other type
            // throws, is logged, and the method returns false.
            GiftInstanceId = (Int64)_obj;
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetGiftInstanceId

    /// <summary>
    /// Returns an Object of mixed kinds. It gives the GI_PYRAMIDAL_DIST value when one is stored,
    /// an empty string when there is no gift row or the value is NULL, and the Boolean false when
    /// the query throws. Callers have to check which type came back.
    /// </summary>
    private static Object ReadPlayPointPyramization(string GiftId, SqlTransaction SqlTrx)
    {
      Object _alone_field;
      StringBuilder _sql_txt;

      try
      {
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("  SELECT   GI_PYRAMIDAL_DIST ");
        _sql_txt.AppendLine("    FROM   GIFTS ");
        _sql_txt.AppendLine("   WHERE   GI_GIFT_ID   = @pGiftId ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // The id arrives as a string but is bound as BigInt, so it is converted when the command
          // executes. Text that is not an integer makes execution throw, which lands in the empty
          // catch.
          _cmd.Parameters.Add("@pGiftId", SqlDbType.BigInt).Value = GiftId;

          _alone_field = _cmd.ExecuteScalar();

          if (_alone_field == null)
          {
            return string.Empty;
          }
          if (_alone_field == DBNull.Value)
          {
            return string.Empty;
          }
          return _alone_field;
        }
      }
      catch
      {
      }
      return false;
    }

    /// <summary>
    /// Uses the instance's level_filter, type and nationality_list. Each row is read by position: 0
    /// is the account id, 1 the level as Int32, 2 the birth date, and 3 the nationality as Int32.
    /// Rows that pass keep their original order.
    /// </summary>
    public DataRow[] FilterAccounts(DataTable Accounts, DataTable PreviouslyAwarded)
    {
      Int32 _level;
      DateTime _today;
      DataRow[] _filtered_accounts;
      Int32 _idx;

      // The opening day is taken once, so every account in the loop is checked against the same
      // day.
      _today = WELVOLIA.CommonA.Misc.TodayOpening();
      _idx = 0;

      // Filtering loop:
      _filtered_accounts = new DataRow[Accounts.Rows.Count];
      foreach (DataRow _account in Accounts.Rows)
      {
        // level_filter is a bit mask in which bit n admits level n. For example, 6 (binary 110)
        // lets levels 1 and 2 through and rejects levels 0 and 3.
        _level = (Int32)_account[1];

        // Check if level is included
        if ((level_filter & (1 << _level)) == 0)
        {
          // Doesn't pass level filter
          continue;
        }

        // Only birthday promotions apply the birthday and already-awarded checks. A NULL birth
        // date excludes the account. PreviouslyAwarded is searched with a DataTable.Select
        // expression on ACP_ACCOUNT_ID, so it needs that column. For other promotion types it is
        // never read.
        if (type == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.BIRTHDAY)
        {
          // Check if account celebrates birthday
          if (_account.IsNull(2) || !WELVOLIA.CommonA.Misc.IsClientBirthday(_today, (DateTime)_account[2]))
          {
            // Doesn't pass birthday filter
            continue;
          }

          // Check prize was already awarded to account
          if (PreviouslyAwarded.Select("ACP_ACCOUNT_ID = " + _account[0]).Length != 0)
          {
            // Already awarded: next account
            continue;
          }
        }

        // Check for nationality condition
        if (((ItemList)nationality_list).ListType != ItemList.ItemListType.NOT_EVALUATE)
        {
          // Nationality not defined (professional users) or nationality not in list
          if (_account.IsNull(3) || !Promotion.CheckNationality(nationality_list, (Int32)_account[3]))
          {
            continue;
          }
        }

        // Account passed filters -> include in list
        _filtered_accounts[_idx] = _account;
        _idx++;
      }

      // The array is trimmed to the kept rows. An empty table, or one where no row passes, gives a
      // zero-length array rather than null.
      Array.Resize(ref _filtered_accounts, _idx);

      return _filtered_accounts;
    } // FilterAccounts

    /// <summary>
    /// Read-only lookup in a DB_TRX opened here; the transaction is disposed with no commit.
    /// </summary>
    public DateTime GetExpirationDateFromAccountPromotion(Int64 PromotionId, Int64 AccountId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return this.GetExpirationDateFromAccountPromotion(_db_trx.SqlTransaction, PromotionId, AccountId);
      }
    } // GetExpirationDateFromAccountPromotion

    /// <summary>
    /// Returns the account promotion's own ACP_EXPIRATION, or the promotion's PM_DATE_FINISH when
    /// that is NULL; the LEFT JOIN keeps the row even with no promotion. WGDB.MinDate comes back
    /// when nothing is found, the value is NULL, or the query fails. With AccountId 0 or less, the
    /// first row of any account in that promotion is used, in no set order.
    /// </summary>
    private DateTime GetExpirationDateFromAccountPromotion(SqlTransaction Trx, Int64 PromotionId, Int64 AccountId = 0)
    {
      StringBuilder _sql_txt;
      DateTime _expiration_date;

      _expiration_date = WGDB.MinDate;

      try
      {
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("    SELECT   ISNULL(ACP_EXPIRATION, PM_DATE_FINISH) AS EXPIRATION_DATE                   ");
        _sql_txt.AppendLine("      FROM   ACCOUNT_PROMOTIONS                                                          ");
        _sql_txt.AppendLine(" LEFT JOIN   PROMOTIONS ON ACP_PROMO_ID = PM_PROMOTION_ID                                ");
        _sql_txt.AppendLine("     WHERE   ACP_PROMO_ID = @pPromotionId                                                ");
        // The account and status filters are added together. The status filter keeps only pending
        // player, bought and pending draw rows.
        if (AccountId > 0)
        {
          _sql_txt.AppendLine("       AND   ACP_ACCOUNT_ID = @pAccountId                                                ");
          _sql_txt.AppendLine("       AND   ACP_STATUS IN (@pStatusPendingPlayer, @pStatusBought, @pStatusPendingDraw)  ");
        }
      

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = PromotionId;
          // Parameters are added under the same test as the SQL text, so every name the text uses
          // is bound.
          if (AccountId > 0)
          {
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _cmd.Parameters.Add("@pStatusPendingPlayer", SqlDbType.BigInt).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
            _cmd.Parameters.Add("@pStatusBought", SqlDbType.BigInt).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.BOUGHT;
            _cmd.Parameters.Add("@pStatusPendingDraw", SqlDbType.BigInt).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_DRAW;
          }
        

          object _obj = _cmd.ExecuteScalar();
          if (_obj != null && _obj != DBNull.Value)
          {
            _expiration_date = (DateTime)_obj;
            return _expiration_date;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _expiration_date;
    } // GetExpirationDateFromAccountPromotion

    /// <summary>
    /// Runs inside the caller's transaction, so the status change stays uncommitted until the
    /// caller commits.
    /// </summary>
    public bool RelateAccountPromotionWithTerminalDraw(Int64 AccountId, Int64 PromotionId, Int64 OperationId, SqlTransaction SqlTrx, out Int64 UniqueId)
    {
      return DB_RelateAccountPromotionWithTerminalDraw(AccountId, PromotionId, OperationId, SqlTrx, out UniqueId);
    } // RelateAccountPromotionWithTerminalDraw

    /// <summary>
    /// Uses a DB_TRX of its own; Promogame keeps its earlier values when no row matches.
    /// </summary>
    public void GetPromoGameValuesByUniqueId(Int64 UniqueId, ref PromoGame Promogame)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        this.GetPromoGameValuesByUniqueId(_db_trx.SqlTransaction, UniqueId, ref Promogame);
      }
    } // GetPromoGameValuesByUniqueId

    private Boolean DB_RelateAccountPromotionWithTerminalDraw(Int64 AccountId, Int64 PromotionId, Int64 OperationId, SqlTransaction SqlTrx, out Int64 UniqueId)
    {
      UniqueId = 0;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(DB_RelatedPromotionWithTerminalDraw_Query(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = PromotionId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.BigInt).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          _sql_cmd.Parameters.Add("@pNewStatus", SqlDbType.BigInt).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_DRAW;
          _sql_cmd.Parameters.Add("@pStatusPreAsigned", SqlDbType.BigInt).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PREASSIGNED;
          // This test must agree with the one inside DB_RelatedPromotionWithTerminalDraw_Query,
          // which adds @pManual to the IN list under the same condition. The query text was built
          // before this point, so both have to see the same setting.
          if (!Promotion.ExecutePlayCashAutomatically())
          {
            _sql_cmd.Parameters.Add("@pStatusPendingDraw", SqlDbType.BigInt).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_DRAW;
            _sql_cmd.Parameters.Add("@pManual ", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.MANUAL;
          }
          _sql_cmd.Parameters.Add("@pPeriodicBirthday", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.BIRTHDAY;
          _sql_cmd.Parameters.Add("@pPeriodicLevel", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.LEVEL;
          _sql_cmd.Parameters.Add("@pPeriodicLevelAndMinPlayed", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.LEVEL_AND_MIN_PLAYED;
          _sql_cmd.Parameters.Add("@pPreassigned", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PREASSIGNED;
          _sql_cmd.Parameters.Add("@pMSPreassigned", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.MOBILE_BANK_PREASSIGNED;
          _sql_cmd.Parameters.Add("@pBonusSpinCashback", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.BONUS_SPIN_CASHBACK;
          _sql_cmd.Parameters.Add("@pBonusSpinPlay", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.BONUS_SPIN_PLAY;
          _sql_cmd.Parameters.Add("@pBonusSpinReward", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.BONUS_SPIN_REWARD;

          // Output parameter: the SELECT writes the chosen ACP_UNIQUE_ID into it, the UPDATE in
          // the same batch reads it, and the caller gets it back.
          SqlParameter _param_unique_id = new SqlParameter("@pUniqueId", SqlDbType.BigInt);
          _param_unique_id.Direction = ParameterDirection.Output;

          _sql_cmd.Parameters.Add(_param_unique_id);

          if (_sql_cmd.ExecuteNonQuery() > 0)
          {
            UniqueId = (Int64) _param_unique_id.Value;
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("Error on DB_RelateAccountPromotionWithTerminalDraw().");
        Log.Exception(_ex);
      }

      return false;
    } // DB_RelateAccountPromotionWithTerminalDraw
 
    /// <summary>
    /// The net prize is the total prize minus draw price × return percentage / 100, with NULLs
    /// counted as 0. For example, total 500, draw price 100 and 20 percent give a return price of
    /// 20 and a net prize of 480.
    /// </summary>
    private void GetPromoGameValuesByUniqueId(SqlTransaction Trx, Int64 UniqueID, ref PromoGame Promogame)
    {

      try
      {
        StringBuilder _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("      SELECT (TOTAL_PRIZE - RETURN_PRICE) AS NET_PRIZE                                                              ");
        _sql_txt.AppendLine("            , ACP_TOTAL_PRIZE                                                                                       ");
        _sql_txt.AppendLine("            , ACP_DRAW_PRICE                                                                                        ");
        _sql_txt.AppendLine("            , ACP_PROMOGAME_RETURN_PRICE_PCT                                                                        ");
        _sql_txt.AppendLine("            , ACP_PYRAMID_PRIZE                                                                                     ");
        _sql_txt.AppendLine("    FROM   (                                                                                                        ");
        _sql_txt.AppendLine("            SELECT   ISNULL(ACP_TOTAL_PRIZE, 0) AS TOTAL_PRIZE                                                      ");
        _sql_txt.AppendLine("                 , ((ISNULL(ACP_DRAW_PRICE, 0) * ISNULL(ACP_PROMOGAME_RETURN_PRICE_PCT, 0)) / 100) AS RETURN_PRICE  ");
        _sql_txt.AppendLine("                 , ACP_TOTAL_PRIZE                                                                                  ");
        _sql_txt.AppendLine("                 , ACP_DRAW_PRICE                                                                                   ");
        _sql_txt.AppendLine("                 , ACP_PROMOGAME_RETURN_PRICE_PCT                                                                   ");
        _sql_txt.AppendLine("                 , ACP_PYRAMID_PRIZE                                                                                ");
        _sql_txt.AppendLine("            FROM   ACCOUNT_PROMOTIONS                                                                               ");
        _sql_txt.AppendLine("            WHERE ACP_UNIQUE_ID = @pUniqueId                                                                        ");
        _sql_txt.AppendLine("           ) AS PROMOTION_DATA                                                                                      ");
        
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = UniqueID;
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // Only the first row is read. Columns 2 to 4 have no ISNULL, so a NULL in one of them
            // makes GetDecimal throw. The exception is logged, and the fields already assigned
            // keep their new values.
            if (_reader.Read())
            {
              Promogame.NetPrize   = _reader.GetDecimal(0);
              Promogame.Price     = _reader.GetDecimal(2);
              Promogame.PercentatgeCostReturn   = _reader.GetDecimal(3);
              Promogame.PyramidPrize = _reader.GetDecimal(4);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // GetPromoGameValuesByUniqueId

    /// <summary>
    /// Each row is read by position: 0 is the account id, 1 the reward, 2 the level, 5 the origin
    /// and 9 the permanent flag. The method returns true whenever it returns. A failure inside
    /// AddNewAccountToPromotion, such as an unreadable promotion, comes out as an exception
    /// instead.
    /// </summary>
    public static Boolean SaveAssignedAccountPromotions(DataTable AccountAssigned, Int64 PromotionId, SqlTransaction SqlTrx, Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE PromoType)
    {
      Int64 _account_id;
      DataTable _insert;
      Decimal _reward;
      Int32 _level;
      Int32 _account_type;
      String _account_origin;
      Int64 _permanent;

      _account_id = 0;
      _insert = new DataTable();
      _reward = 0;
      _level = 0;
      _account_type = 0;
      _account_origin = "";
      _permanent = 0;

      foreach (DataRow _account in AccountAssigned.Rows)
      {
        _account_id = (Int64)_account[0];
        _reward = (Decimal)_account[1];
        _level = (Int32)_account[2];
        _account_type = (Int32)_account[4];
        _permanent = (Int64)_account[9];
        _account_origin = (String)_account[5];
        Boolean _is_account_origin = false;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          // The existence check runs in a short DB_TRX opened for each row, separate from SqlTrx.
          // The continue leaves the using block, which disposes that transaction first.
          Accounts.ExistsAccount(_account_id, out _is_account_origin, _db_trx.SqlTransaction);

          // If Account origin does not exist, do not save account into AccountPromotions
          if (!_is_account_origin)
          {
            continue;
          }
        }

        // Only rows with a zero permanent flag are assigned. Each assignment is made in SqlTrx,
        // so a failure part way, or the caller's rollback, undoes the earlier accounts too.
        if (_permanent == 0)
        {
          // Origin "A" sets IsAutomaticInsert to true; any other origin sets it to false.
          // AssignedAmount is 0 in both calls, so the total assigned so far is queried again for
          // every account.
          if (_account_origin.Equals("A"))
            AccountPromotion.AddNewAccountToPromotion(_account_id, PromotionId, _reward, _level, PromoType, 0, true, false, SqlTrx);
          else
            AccountPromotion.AddNewAccountToPromotion(_account_id, PromotionId, _reward, _level, PromoType, 0, false, false, SqlTrx);
        }    
      }

      return true;
    } // SaveAssignedAccountPromotions

    /// <summary>
    /// Reads the promotion into a fresh instance and works out how much of its global monthly limit
    /// is left. It then decides whether the prize counts as awarded, possibly capping the reward.
    /// Finally it builds the row with AddPromotionBonusSpinToAccount and inserts it. If the
    /// promotion cannot be read, it throws instead of returning.
    /// </summary>
    public static void AddNewAccountToPromotion(Int64 AccountId, Int64 PromotionId, Decimal Reward, Int32 AccountLevel, Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE PromoType, Decimal AssignedAmount = 0, Boolean IsAutomaticInsert = false, Boolean IsDailyInsertProcess = false, SqlTransaction SqlTrx = null)
    {
      AccountPromotion _account_promotion;
      DataTable _dt_account_promotion;
      Boolean _this_prize_awarded;
      Decimal _assigned_amount;
      Decimal _pending_to_assign;
      Decimal _reward;

      _account_promotion = new AccountPromotion();
      _reward = Reward;

      // With SqlTrx the work is the caller's to commit; with none, its own transaction is opened
      // and committed here.
      using (DB_TRX _db_trx = (SqlTrx == null) ? new DB_TRX() : null)
      {
        // A using statement accepts a null resource and skips Dispose, so a caller's transaction
        // is never disposed here.
        SqlTransaction _sql_trx = SqlTrx ?? _db_trx.SqlTransaction;

        if (!Promotion.ReadPromotionData(_sql_trx, PromotionId, _account_promotion))
        {
          throw new Exception("AddNewAccountToPromotion. Error to read a promotion");
        }

        // A nonzero AssignedAmount is trusted as the total already assigned; 0 means the total is
        // queried.
        if (AssignedAmount == 0)
        {
          _assigned_amount = AccountPromotion.GetTotalAssignedPromotion(_account_promotion.Id, _sql_trx);
        }
        else
        {
          _assigned_amount = AssignedAmount;
        }

        // The monthly limit is checked against the total already assigned, and the reward is
        // compared with what remains. Example: limit 1000, already assigned 800, reward 250 gives
        // 200 pending. The reward is then cut to 200 and still awarded.
        _pending_to_assign = (Decimal)_account_promotion.global_monthly_limit - _assigned_amount;

        // A reward below the pending amount is awarded. A reward equal to it is awarded only when
        // AutomaticSelectionAccount is true. For example, limit 1000 with 1000 already assigned
        // and a reward of 50 gives 0 pending, so the prize is not awarded and the reward is not
        // cut.
        _this_prize_awarded = Promotion.AutomaticSelectionAccount() || (Reward < _pending_to_assign);
        if (Reward > _pending_to_assign)
        {
          _this_prize_awarded = false;
          if (_pending_to_assign > 0)
          {
            _reward = _pending_to_assign;
            _this_prize_awarded = true;
          }
        }

        // The daily insert without automatic account selection always records the prize as not
        // awarded, overriding the checks above.
        if (IsDailyInsertProcess && !Promotion.AutomaticSelectionAccount())
        {
          _this_prize_awarded = false;
        }

        _dt_account_promotion = CreateAccountPromotionTable();

        // The helper decides whether a row goes into the fresh table. An insert happens only when
        // it returns true, and the row carries the awarded flag and the possibly capped reward.
        if (AccountPromotion.AddPromotionBonusSpinToAccount(AccountId, AccountLevel, _reward, _account_promotion, _dt_account_promotion, _this_prize_awarded))
        {
          AccountPromotion.InsertAccountPromotions(_dt_account_promotion, false, _sql_trx, IsAutomaticInsert);
        }

        // Its own transaction is committed even when nothing was inserted, so the promotion read
        // and the limit query leave no open work behind.
        if (SqlTrx == null)
        {
          _db_trx.Commit();
        }
      }
    } // AddNewAccountToPromotion

    /// <summary>
    /// Sets one row to pending player when RowStatus is true and to not granted otherwise. The row
    /// must match the unique id, account and promotion, and its status must be not granted, pending
    /// player or cancelled by player. With the default UniqueId of 0, only a row whose
    /// ACP_UNIQUE_ID is 0 can match.
    /// </summary>
    public static Boolean UpdateStatusForAssignedAccounts(Int64 AccountId, Int64 PromotionId, Boolean RowStatus,
                                                            SqlTransaction SqlTransaction, String AccountOrigin = "", Int64 UniqueId = 0)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(DB_UpdateStatusForAssignedPromotions_Query(AccountOrigin), SqlTransaction.Connection, SqlTransaction))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // New status
          if (RowStatus)
          {
            _cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          }
          else
          {
            _cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.NOT_GRANTED;
          }
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = PromotionId;

          // QueryStatus
          _cmd.Parameters.Add("@pNotGranted", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.NOT_GRANTED;
          _cmd.Parameters.Add("@pPlayerPending", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          _cmd.Parameters.Add("@pCancelledbyPlayer", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;
          _cmd.Parameters.Add("@pUniqueID", SqlDbType.Int).Value = UniqueId;

          // @pOpeningDate is bound only when the query text has the date condition, which it gets
          // for any non-empty origin.
          if (!String.IsNullOrEmpty(AccountOrigin))
          {
            _cmd.Parameters.Add("@pOpeningDate", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();
          }

          // Any count other than exactly one, including zero, returns false. The update still
          // stays in the caller's transaction.
          if (_cmd.ExecuteNonQuery() == 1)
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
    } // UpdateStatusForAssignedAccounts

    /// <summary>
    /// Runs at most once per opening day, tracked by the BonusSpin.LastRun parameter in yyyyMMdd
    /// form. The default "---" never equals a formatted day, so the first run always goes ahead.
    /// LastExecute is only written, and only on success.
    /// </summary>
    public static Boolean BonusSpinExpiration(ref String LastExecute)
    {
      String _str_today;
      String _str_last_execute;
      DateTime _today;

      _today = WELVOLIA.CommonA.Misc.TodayOpening();
      _str_today = _today.ToString("yyyyMMdd");

      _str_last_execute = GeneralParam.GetString("BonusSpin", "LastRun", "---");

      try
      {
        if (_str_last_execute == _str_today)
        {
          return true;
        }

        // The results of the two void steps are not checked, so a failed void still lets the daily
        // insert run.
        if (GeneralParam.GetBoolean("BonusSpin", "Void.Today", false))
        {
          BonusSpinPromotionExpirationToday();
        }

        if (GeneralParam.GetBoolean("BonusSpin", "Void.Previous", false))
        {
          BonusSpinPromotionExpirationPrevious();
        }

        // On failure, LastRun is not recorded, so the next call repeats every step, including the
        // voids.
        if (!BonusSpinPromotionAutomaticDailyInsert())
        {
          return false;
        }

        LastExecute = _str_today;
        using (DB_TRX _db_trx = new DB_TRX())
        {
          Bralavia.CommonExtended.GeneralParamService.GenerateGeneralParam("BonusSpin", "LastRun", _str_today, _db_trx.SqlTransaction, ParametersTypeForSite.ALL);
          _db_trx.Commit();
          // The in-memory dictionary is updated only after the commit, so it never shows a day the
          // database has not stored.
          GeneralParamService.UpdateParameterInDictionary(@"BonusSpin.LastRun", _str_today);
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    } // BonusSpinExpiration

    /// <summary>
    /// Opens a DB_TRX of its own and hands its transaction to the overload of the same name.
    /// </summary>
    public static Boolean BonusSpinPromotionExpirationPrevious()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return BonusSpinPromotionExpirationPrevious(_db_trx.SqlTransaction);
      }
    } // BonusSpinPromotionExpirationPrevious

    /// <summary>
    /// Opens a DB_TRX of its own and hands its transaction to the overload of the same name.
    /// </summary>
    public static Boolean BonusSpinPromotionExpirationToday()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return BonusSpinPromotionExpirationToday(_db_trx.SqlTransaction);
      }
    } // BonusSpinPromotionExpirationToday

    /// <summary>
    /// Asks GetApplicablePromotionList about this one promotion and account; that call fills
    /// DtBlockedPromotion with the promotions that are blocked. Any row makes the answer false, and
    /// each reason is logged from column 3. The table must not be null after the call, because its
    /// Rows are read. The int AccountId is widened to Int64.
    /// </summary>
    public static Boolean IsAvailablePromotionForAccount(int AccountId, Int64 PromotionId, ref DataTable DtBlockedPromotion)
    {
      Promotion.PROMOTION_STATUS _status;
      WELVOLIA.CommonA.Misc.PromotionKind _promotion_kind;
      Boolean _is_account_available_promotions;

      _promotion_kind = WELVOLIA.CommonA.Misc.PromotionKind.Any;
      _is_account_available_promotions = true;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        Promotion.GetApplicablePromotionList((Int64)AccountId
          , Resource.String("STR_FRM_AMOUNT_INPUT_002")
          , _promotion_kind
          , out _status
          , _db_trx.SqlTransaction
          , ref DtBlockedPromotion
          , true
          , PromotionId); // include promotions with free spin and get the blocked promotions
      }

      if (DtBlockedPromotion.Rows.Count > 0)
      {
        Log.Warning("IsAvailablePromotionForAccount - Cannot insert to the promotion, Account: " + AccountId.ToString() + " ,PromotionId: " + PromotionId.ToString());
        foreach (DataRow _row in DtBlockedPromotion.Rows)
        {
          Log.Warning("Reason: " + _row[3].ToString());
        }

        _is_account_available_promotions = false;
      }

      return _is_account_available_promotions;
    } // IsAvailablePromotionForAccount

    /// <summary>
    /// When AutomaticProcess is false, nothing runs and true is returned. BonusSpinExpiration
    /// treats that as success and records the day as done.
    /// </summary>
    public static Boolean BonusSpinPromotionAutomaticDailyInsert()
    {
      if (Promotion.AutomaticProcess())
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // On failure, the DB_TRX is disposed without Commit. Commit is reached only after a
          // successful insert.
          if (!BonusSpinPromotionAutomaticDailyInsert(_db_trx.SqlTransaction))
          {
            return false;
          }

          _db_trx.Commit();

          return true;
        }
      }
      else
      {
        return true;
      }
    } // BonusSpinPromotionAutomaticDailyInsert
    /// <summary>
    /// Updates every row of the promotion that is pending player, preassigned or expired, but only
    /// while the promotion is inside its start and finish window. It sets the status and copies the
    /// promo game's draw price and return percentage. It returns true whenever the update runs,
    /// even if no row changed, and false only on an exception.
    /// </summary>
    public static bool UpdateStatusForPreAssignedWithPromoGame(Int64 PromotionId, Boolean HasPromoGame, Int64 PromoGameId,
                                                            SqlTransaction SqlTransaction)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(DB_UpdateStatusForPreAssignedWithPromoGame_Query(), SqlTransaction.Connection, SqlTransaction))
        {

          // New status
          if (HasPromoGame)
          {
            _cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          }
          else
          {
            _cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PREASSIGNED;
          }

          _cmd.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = PromotionId;

          // QueryStatus
          _cmd.Parameters.Add("@pPlayerPending", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          _cmd.Parameters.Add("@pPreAssigned", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PREASSIGNED; 
          _cmd.Parameters.Add("@pExpired", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.EXPIRED;

          PromoGame _promogame = new PromoGame();
          // The promo game is loaded even when HasPromoGame is false, so its price and return
          // percentage are written in both cases.
          _promogame.GetPromoGameById(PromoGameId);

          _cmd.Parameters.Add("@pDrawPrice", SqlDbType.Decimal).Value = _promogame.Price;
          _cmd.Parameters.Add("@pReturnPrice", SqlDbType.Int).Value = _promogame.PercentatgeCostReturn;

          _cmd.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
    #region Query

    private String DB_RelatedPromotionWithTerminalDraw_Query()
    {
      StringBuilder _sql_txt;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("    SELECT  TOP (1) @pUniqueId = ACP_UNIQUE_ID                                                                   ");
      _sql_txt.AppendLine("      FROM  ACCOUNT_PROMOTIONS                                                                                   ");
      _sql_txt.AppendLine("     WHERE  ACP_PROMO_TYPE IN (@pPeriodicBirthday, @pPeriodicLevel, @pPeriodicLevelAndMinPlayed, @pPreassigned, @pMSPreassigned  ");
      if (!Promotion.ExecutePlayCashAutomatically())
        _sql_txt.AppendLine("                            ,@pManual                                                                          ");
      _sql_txt.AppendLine("                               ,@pBonusSpinCashback,@pBonusSpinPlay,@pBonusSpinReward)                           ");
      _sql_txt.AppendLine("       AND  ACP_ACCOUNT_ID = @pAccountId                                                                         ");
      _sql_txt.AppendLine("       AND  ACP_PROMO_ID   = @pPromotionId                                                                       ");
      _sql_txt.AppendLine("       AND  (ACP_STATUS    = @pStatus                                                                            ");
      _sql_txt.AppendLine("        OR  ACP_STATUS     = @pStatusPreAsigned)                                                                 ");
      _sql_txt.AppendLine("  ORDER BY  ACP_UNIQUE_ID DESC                                                                                   ");

      _sql_txt.AppendLine("  UPDATE    ACCOUNT_PROMOTIONS                                                                                   ");
      _sql_txt.AppendLine("     SET    ACP_OPERATION_ID  = @pOperationId                                                                    ");
      _sql_txt.AppendLine("          , ACP_STATUS        = @pNewStatus                                                                      ");
      _sql_txt.AppendLine("   WHERE    ACP_UNIQUE_ID     = @pUniqueId                                                                       ");

      return _sql_txt.ToString();
    } // DB_RelatedPromotionWithTerminalDraw_Query

    /// <summary>
    /// A non-empty origin adds a date condition. "A" requires ACP_CREATED to equal the opening
    /// instant exactly; any other origin requires a creation time strictly after it. An empty
    /// origin adds no date condition.
    /// </summary>
    private static string DB_UpdateStatusForAssignedPromotions_Query(String AccountOrigin)
    {
      StringBuilder _sb_sql;

      _sb_sql = new StringBuilder();

      _sb_sql.AppendLine("  UPDATE    ACCOUNT_PROMOTIONS                                                         ");
      _sb_sql.AppendLine("     SET    ACP_STATUS        = @pNewStatus                                            ");
      _sb_sql.AppendLine("   WHERE    ACP_ACCOUNT_ID    = @pAccountId                                            ");
      _sb_sql.AppendLine("     AND    ACP_PROMO_ID      = @pPromotionId                                          ");
      _sb_sql.AppendLine("     AND    ACP_STATUS        IN (@pNotGranted, @pPlayerPending,@pCancelledbyPlayer)   ");
      _sb_sql.AppendLine("     AND    ACP_UNIQUE_ID     = @pUniqueId                                             ");
      if (!String.IsNullOrEmpty(AccountOrigin))
      {
        if (AccountOrigin.Equals("A"))
        {
          _sb_sql.AppendLine("     AND    ACP_CREATED     =  @pOpeningDate    ");
        }
        else
        {
          _sb_sql.AppendLine("     AND    ACP_CREATED     >  @pOpeningDate    ");
        }
      }

      return _sb_sql.ToString();

    } // DB_UpdateStatusForAssignedPromotions_Query

    private static string DB_UpdateStatusForPreAssignedWithPromoGame_Query()
    {
      StringBuilder _sb_sql;

      _sb_sql = new StringBuilder();
      _sb_sql.AppendLine("  DECLARE @Now AS DATETIME                                                                       ");
      _sb_sql.AppendLine("  SET @Now = GETDATE()                                                                           ");
      _sb_sql.AppendLine(
                        "  UPDATE    ACP                                                                                  ");
      _sb_sql.AppendLine("     SET    ACP_STATUS                            = @pNewStatus ,                                ");
      _sb_sql.AppendLine("            ACP_DRAW_PRICE                        = @pDrawPrice ,                                ");
      _sb_sql.AppendLine("            ACP_PROMOGAME_RETURN_PRICE_PCT        = @pReturnPrice                                ");
      _sb_sql.AppendLine("   FROM ACCOUNT_PROMOTIONS ACP                                                                   ");
      _sb_sql.AppendLine("   INNER JOIN PROMOTIONS PM                                                                      ");
      _sb_sql.AppendLine("      ON ACP.ACP_PROMO_ID = PM.PM_PROMOTION_ID                                                   ");
      _sb_sql.AppendLine("   WHERE    ACP_PROMO_ID                          = @pPromotionId                                ");
      _sb_sql.AppendLine("     AND    ACP_STATUS                            IN (@pPlayerPending,@pPreAssigned,@pExpired)   ");
      _sb_sql.AppendLine("     AND    ( PM_DATE_START <= @Now AND @Now  < PM_DATE_FINISH )                                 ");

      return _sb_sql.ToString();

    } // DB_UpdateStatusForPreAssignedWithPromoGame_Query


    #endregion

  }
}

/*
 * Assigns accounts to promotions, changes the status of their ACCOUNT_PROMOTIONS rows, and runs
 * the daily expiry and re-insertion of bonus spin promotions. SaveAssignedAccountPromotions and
 * the private BonusSpinPromotionAutomaticDailyInsert both pass rows to AddNewAccountToPromotion.
 * That method reads the promotion, caps the reward against the promotion's global monthly limit,
 * and inserts through InsertAccountPromotions. BonusSpinExpiration runs the expiry update first
 * and the automatic daily insert second, and records through its ref argument the opening-based
 * time it last ran for. Database methods either use a caller's SqlTransaction or open a DB_TRX of
 * their own, and several of them log exceptions and return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  //------------------------------------------------------------------------------
  // PURPOSE: Extends Promotion type.
  //
  public partial class AccountPromotion : Promotion.TYPE_PROMOTION_DATA
  {
    //------------------------------------------------------------------------------
    // PURPOSE : Get PromoGame values from an Unique ID.
    //
    //  PARAMS:
    //      - INPUT:
    //            - UniqueId
    //            - Promogame values:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    public void GetPromoGameValuesByUniqueId(Int64 UniqueId, ref PromoGame Promogame)
    {
      // This transaction is only read through, since the private overload runs a single SELECT, so
      // no Commit is called before it is disposed.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // If no row matches UniqueId, or the query throws, Promogame keeps the values it came in
        // with, because the private overload assigns fields only after a successful Read and logs
        // any exception.
        GetPromoGameValuesByUniqueId(_db_trx.SqlTransaction, UniqueId, ref Promogame);
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Save a list of accounts that have been assigned to a Promotion
    //
    //  PARAMS:
    //      - INPUT:
    //            - AccountAssigned: Account List.
    //            - PromotionId: Promotion ID.
    //
    //      - OUTPUT: None.
    //
    // RETURNS:
    //      - Bolean: if the process of Insertion has been successfully done.
    //
    public static Boolean SaveAssignedAccountPromotions(DataTable AccountAssigned, Int64 PromotionId, SqlTransaction SqlTrx, Promotion.PROMOTION_TYPE PromoType)
    {
      Int64 _account_id;
      DataTable _assigned_promotions;
      _assigned_promotions = new DataTable();
      Decimal _reward;
      _reward = 0;
      Int32 _account_level;
      _account_level = 0;
      String _origin;
      _origin = "";
      Int64 _operation_id = 0;
      int _status = 0;

      //Insertion of new Assigned Promotions.
      foreach (DataRow _row in AccountAssigned.Rows)
      {
        // Columns are read by position with direct casts, so the table must hold Int64, Decimal
        // and Int32 in columns 0 to 2, Int32 in column 4, Int64 in column 5 and String in column
        // 6. A DBNull or another type in any of them throws InvalidCastException and ends the loop
        // with the exception.
        _account_id = (Int64)_row[0];
        _reward = (Decimal)_row[1];
        _account_level = (Int32)_row[2];
        _status = (Int32)_row[4];
        _operation_id = (Int64)_row[5];
        _origin = (String)_row[6];

        // Only rows whose operation id is 0 are inserted; rows that already carry an operation are
        // skipped.
        if (_operation_id == 0)
        {
          // Origin "A" is the only value that flags the insertion as automatic. Both branches pass
          // AssignedAmount 0 and IsDailyInsertProcess false, so AddNewAccountToPromotion reads the
          // promotion's already assigned total from the database again for every row.
          if (_origin.Equals("A"))
          {
            // Each account is inserted in SqlTrx, so a later one that throws, or the caller's
            // rollback, undoes the earlier ones too.
            AddNewAccountToPromotion(_account_id, PromotionId, _reward, _account_level, PromoType, 0, true, false, SqlTrx);
          }
          else
          {
            AddNewAccountToPromotion(_account_id, PromotionId, _reward, _account_level, PromoType, 0, false, false, SqlTrx);
          }
        }

      }

      // The result is true whenever the loop finishes. Failures reach the caller as exceptions
      // from the casts or from AddNewAccountToPromotion, not as false.
      return true;
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Insert every account that apply to a promotion.
    //
    //  PARAMS:
    //   - INPUT:
    //      - AccountId
    //      - PromotionId
    //      - Reward
    //      - AccountLevel
    //      - PromoType
    //      - AssignedAmount
    //      - IsAutomaticInsert
    //      - IsDailyInsertProcess
    //      - SqlTrx: the caller's transaction, which the caller commits; with none, its own is
    //        opened and committed here.
    //
    //   - OUTPUT:
    //
    // RETURNS:
    //
    public static void AddNewAccountToPromotion(Int64 AccountId, Int64 PromotionId, Decimal Reward, Int32 AccountLevel, Promotion.PROMOTION_TYPE PromoType, Decimal AssignedAmount = 0, Boolean IsAutomaticInsert = false, Boolean IsDailyInsertProcess = false, SqlTransaction SqlTrx = null)
    {
      DataTable _promo_account;
      Boolean _automatic_selection;
      Decimal _monthlyCash;
      Decimal _reward;
      _reward = Reward;
      // ReadPromotionData fills this object, and it is then handed to
      // AddPromotionBonusSpinToAccount as the promotion that the new row belongs to.
      AccountPromotion _account_promotion  = new AccountPromotion();

      // A DB_TRX is created only when no caller transaction is given. With a caller transaction
      // the using variable is null, which a using statement accepts by skipping disposal, and the
      // caller keeps ownership of its transaction.
      using (DB_TRX _db_trx = (SqlTrx == null) ? new DB_TRX() : null)
      {
        SqlTransaction _sql_trx = SqlTrx ?? _db_trx.SqlTransaction;

        //Read promotion data
        if (!Promotion.ReadPromotionData(_sql_trx, PromotionId, _account_promotion))
        {
          // With a caller transaction, nothing has been written yet by this method when it throws.
          // With the local DB_TRX, nothing has been committed.
          throw new Exception("AddNewAccountToPromotion. Error to read a promotion");
        }

        // An AssignedAmount of 0 means no running total was supplied, so the total already
        // assigned for the promotion is read from the database. The daily insert passes its own
        // running total instead. A caller whose real running total is 0 also triggers the database
        // read.
        if (AssignedAmount == 0)
        {
          // Gets the current limit
          _monthlyCash = AccountPromotion.GetTotalAssignedPromotion(_account_promotion.Id, _sql_trx);
        }
        else
        {
          _monthlyCash = AssignedAmount;
        }

        // Example: a limit of 1000 with 950 assigned leaves 50.
        Decimal _remaining = _account_promotion.global_monthly_limit - _monthlyCash;

        //check remaining limit
        _automatic_selection = Promotion.AutomaticSelectionAccount() || (Reward < _remaining);

        // Example with 50 remaining: a reward of 80 is cut to 50 and selected even when
        // AutomaticSelectionAccount is off. With 0 or less remaining, the flag ends false. A
        // reward exactly equal to the remaining amount skips this block, so the flag is true only
        // if AutomaticSelectionAccount is true, since Reward < _remaining is false.
        if (Reward > _remaining)
        {
          // Is not available to assign at least 1
          _automatic_selection = false;

          if (_remaining > 0)
          {
            // There is still limit to emit points, we assign that amount
            _reward = _remaining;

            // This allow the insertion of this promotion
            _automatic_selection = true;
          }
        }

        // This check overrides everything above. Rows from the daily process are never selected
        // automatically unless AutomaticSelectionAccount is on, even when their reward was trimmed
        // to fit the limit.
        if (IsDailyInsertProcess && !Promotion.AutomaticSelectionAccount())
        {
          _automatic_selection = false;
        }

        //Create a table of Account_Promotions
        _promo_account = AccountPromotion.CreateAccountPromotionTable();

        //Add values to Account_Promotions
        if (AccountPromotion.AddPromotionBonusSpinToAccount(AccountId, AccountLevel, (Currency)_reward, _account_promotion, _promo_account, _automatic_selection))
        {
          //Insert values in the respective tables.(Account Promotion- Terminal draws - operations);
          AccountPromotion.InsertAccountPromotions(_promo_account, false, _sql_trx, IsAutomaticInsert);
        }

        // Only the locally opened transaction is committed here, and the commit runs even when
        // AddPromotionBonusSpinToAccount returned false and nothing was inserted. With a caller
        // transaction, this method neither commits nor rolls back.
        if (SqlTrx == null)
        {
          _db_trx.Commit();
        }
      }

    }

    //------------------------------------------------------------------------------
    // PURPOSE : Update the Status of a list of accounts that have a determinate Promotion which has an 
    //           AccountPromotion with a PromoType like these: Pre-asignated; Multi Site Pre-asignated; Manual; 
    //           Birthday; Level.
    //
    //  PARAMS:
    //      - INPUT:
    //            - AccountId: ID of the account.
    //            - PromotionId: ID of the promotion.
    //            - RowStatus: is true when the row have a PromoGame relationated else is false.
    //            - SqlTransaction: SQLTransation.
    //            - AccountOrigin: Origin of the account.
    //            - UniqueId: Unique Identifier of the Account Promotion.
    //
    //      - OUTPUT: 
    //        
    // RETURNS:
    //      - Bolean: if the update was successfully done. 
    //
    public static Boolean UpdateStatusForAssignedAccounts(Int64 AccountId, Int64 PromotionId, Boolean RowStatus, SqlTransaction SqlTransaction, String AccountOrigin = "", Int64 UniqueId = 0)
    {
      try
      {
        // The query text depends on AccountOrigin, so @pOpeningDate must be added exactly when the
        // query was built with the extra ACP_CREATED condition. Both places test
        // String.IsNullOrEmpty so that they stay paired.
        using (SqlCommand _cmd = new SqlCommand(DB_UpdateStatusForAssignedPromotions_Query(AccountOrigin), SqlTransaction.Connection, SqlTransaction))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.Int).Value = AccountId;

          // RowStatus true sets the row to PENDING_PLAYER and false sets it to NOT_GRANTED. The
          // WHERE clause touches only rows already in NOT_GRANTED, PENDING_PLAYER or
          // CANCELLED_BY_PLAYER, so rows in any other status stay unchanged.
          if (RowStatus)
          {
            _cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          }
          else
          {
            _cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.NOT_GRANTED;
          }

          _cmd.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = PromotionId;
          _cmd.Parameters.Add("@pNotGranted", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.NOT_GRANTED;
          _cmd.Parameters.Add("@pPlayerPending", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          _cmd.Parameters.Add("@pCancelledbyPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;
          // SQL Server matches parameter names without regard to case, so @pUniqueID binds to
          // @pUniqueId in the query. Because the query filters on ACP_UNIQUE_ID, the default
          // UniqueId of 0 matches only a row stored with that id.
          _cmd.Parameters.Add("@pUniqueID", SqlDbType.Int).Value = UniqueId;
          
          if (!String.IsNullOrEmpty(AccountOrigin))
          {
            _cmd.Parameters.Add("@pOpeningDate", SqlDbType.DateTime).Value = Misc.TodayOpening();
          }

          // Success means exactly one row changed. No match returns false, and a logged exception
          // also returns false, so callers cannot tell the two cases apart.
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
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Search Bonus Spin promotions that have expired. (Granted, last play past 30 minutes or without last play). 
    //           Referring to the date of the last update and the Opening hour. 
    //
    //  PARAMS:
    //      - INPUT: 
    //              - LastExecute : De TimeStamp de la última ejecución 
    //
    //      - OUTPUT:
    //            
    // RETURNS:
    //      - Boolean 
    //
    public static Boolean BonusSpinExpiration(ref DateTime LastExecute)
    { 
      // The value comes from Misc.TodayOpening, so it changes only when that opening value
      // changes. Comparing it with LastExecute keeps both processes from running twice for the
      // same opening.
      DateTime _now = Misc.TodayOpening().AddMinutes(10);

      try
      {
        // A match means both processes already ran for this opening, so true is returned without
        // touching the database.
        if (LastExecute == _now)
        {
          return true;
        }

        // Expiry runs before the daily insert, so old rows are expired before new ones are
        // created. The boolean results of both calls are ignored, and LastExecute advances even
        // when either one reports false.
        BonusSpinPromotionExpiration();
        BonusSpinPromotionAutomaticDailyInsert();

        // LastExecute is written back through ref only after both calls return. An exception that
        // escapes them leaves the old value in place, so the next call retries.
        LastExecute = _now;
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    } //BonusSpinExpiration

    //------------------------------------------------------------------------------
    // PURPOSE : Search Bonus Spin promotions that have expired. (Granted, last play past 30 minutes or without last play). 
    //           Referring to the date of the last update and the Opening hour. 
    //
    //  PARAMS:
    //      - INPUT: 
    //              
    //      - OUTPUT:
    //            
    // RETURNS:
    //      - Boolean 
    //
    public static Boolean BonusSpinPromotionExpiration()
    {
      // BonusSpinPromotionExpirationUpdate commits this transaction itself, and only when its
      // statements changed at least one row. Otherwise nothing in this method commits.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return BonusSpinPromotionExpirationUpdate(_db_trx.SqlTransaction);
      }
    }//BonusSpinPromotionExpiration

    /// <summary>
    /// Check if the Promotion is available for the account with internal checks
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="PromotionId"></param>
    /// <returns></returns>
    public static Boolean IsAvailablePromotionForAccount(Int32 AccountId, Int64 PromotionId, ref DataTable DtBlockedPromotion)
    {
      Boolean _flag;

      Misc.PromotionKind _promo_kind;
      Promotion.PROMOTION_STATUS _promo_status;
      _promo_kind = Misc.PromotionKind.Any;

      _flag = true;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        Promotion.GetApplicablePromotionList((Int64)AccountId, Resource.String("STR_FRM_AMOUNT_INPUT_002"), _promo_kind, out _promo_status, _db_trx.SqlTransaction, ref DtBlockedPromotion, true, PromotionId);
      }

      // Any row left in DtBlockedPromotion after the lookup makes the promotion unavailable. Each
      // row's column 3 is logged as a reason before false is returned.
      if (DtBlockedPromotion.Rows.Count > 0)
      {
        Log.Warning("IsAvailablePromotionForAccount - Cannot insert to the promotion, Account: " + AccountId.ToString() + " ,PromotionId: " + PromotionId.ToString());

        foreach (DataRow _promo_row in DtBlockedPromotion.Rows)
        {
          Log.Warning("Reason: " + _promo_row[3].ToString());
        }

        _flag = false;
      }

      return _flag;

    }

    //------------------------------------------------------------------------------
    // PURPOSE : Search Bonus Spin promotions set to be able to repeat and set the automatic assignment.
    //
    // PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS: True if the function is successfully executed
    //
    public static Boolean BonusSpinPromotionAutomaticDailyInsert()
    {
      Boolean _result = false;

      // When Promotion.AutomaticProcess is off, nothing runs and true is returned, so callers see
      // the same result for a skipped run and a successful one.
      if (Promotion.AutomaticProcess())
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _result = BonusSpinPromotionAutomaticDailyInsert(_db_trx.SqlTransaction);

          // This Commit covers only the work done in this transaction. The accounts inserted by
          // the inner overload are committed one by one in their own DB_TRX.
          _db_trx.Commit();
        }

        return _result;
      }

      return true;
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Update the Status of the AccountPromotions of a Promotion that are pending player or
    //           pre-assigned, setting the draw price and return percentage of its PromoGame.
    //
    //  PARAMS:
    //      - INPUT:
    //            - PromotionId: ID of the promotion.
    //            - HasPromoGame: is true when the promotion has a PromoGame related.
    //            - PromoGameId: ID of the PromoGame.
    //            - SqlTransaction: SQLTransation.
    //
    //      - OUTPUT: 
    //        
    // RETURNS:
    //      - Bolean: if the update was successfully done. 
    //
    public static Boolean UpdateStatusForPreAssignedWithPromoGame(Int64 PromotionId, Boolean HasPromoGame, Int64 PromoGameId, SqlTransaction SqlTransaction)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(DB_UpdateStatusForPreAssignedWithPromoGame_Query(), SqlTransaction.Connection, SqlTransaction))
        {
          // HasPromoGame true moves every PENDING_PLAYER or PREASSIGNED row of the promotion to
          // PENDING_PLAYER, and false moves them to PREASSIGNED. The update covers all matching
          // rows of the promotion, not a single account.
          if (HasPromoGame)
          {
            _cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          }
          else
          {
            _cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PREASSIGNED;
          }

          _cmd.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = PromotionId;
          _cmd.Parameters.Add("@pPlayerPending", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          _cmd.Parameters.Add("@pPreAssigned", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PREASSIGNED;

          // The PromoGame is loaded by id alone, without SqlTransaction. Its Price and
          // PercentatgeCostReturn are written to every updated row whether HasPromoGame is true or
          // false.
          PromoGame _promo_game = new PromoGame();
          _promo_game.GetPromoGameById(PromoGameId);
          _cmd.Parameters.Add("@pDrawPrice", SqlDbType.Decimal).Value = _promo_game.Price;
          _cmd.Parameters.Add("@pReturnPrice", SqlDbType.Int).Value = _promo_game.PercentatgeCostReturn;

          // Any count of changed rows above zero counts as success. Zero rows, or a logged
          // exception, return false.
          if (_cmd.ExecuteNonQuery() > 0)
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

    //------------------------------------------------------------------------------
    // PURPOSE : Obtin Expiration Date from the AccountPromotion row selected 
    //
    //  PARAMS:
    //      - INPUT:
    //            - Trx: Transaction
    //            - AccountId: Account Id
    //            - PromotionId: Promotion Id in AccountPromotion
    //            
    //      - OUTPUT:
    //           - DateTime: ExpirationDate
    //        
    // RETURNS:
    //      - DateTime 
    //
    private DateTime GetExpirationDateFromAccountPromotion(SqlTransaction Trx, Int64 PromotionId, Int64 AccountId = 0)
    {
      StringBuilder _sb;
      // WGDB.MinDate is returned when no row matches, when the selected value is NULL, or when the
      // query throws.
      DateTime _expiration_date = WGDB.MinDate;

      try
      {
        _sb = new StringBuilder();

        // ISNULL falls back to the promotion's PM_DATE_FINISH when the account row has no
        // ACP_EXPIRATION. Because of the LEFT JOIN, a missing promotion row leaves both NULL, and
        // the MinDate default is kept.
        _sb.AppendLine("    SELECT   ISNULL(ACP_EXPIRATION, PM_DATE_FINISH) AS EXPIRATION_DATE                   ");
        _sb.AppendLine("      FROM   ACCOUNT_PROMOTIONS                                                          ");
        _sb.AppendLine(" LEFT JOIN   PROMOTIONS ON ACP_PROMO_ID = PM_PROMOTION_ID                                ");
        _sb.AppendLine("     WHERE   ACP_PROMO_ID = @pPromotionId                                                ");

        // With an AccountId of 0 or less, the query matches any account's row for the promotion
        // and ignores status. ExecuteScalar then returns the first column of the first row, and
        // the query sets no order.
        if (AccountId > 0)
        {
          _sb.AppendLine("       AND   ACP_ACCOUNT_ID = @pAccountId                                                ");
          _sb.AppendLine("       AND   ACP_STATUS IN (@pStatusPendingPlayer, @pStatusBought, @pStatusPendingDraw)  ");
        }

        using (var _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = PromotionId;
          // Parameters are added under the same condition as the SQL text, so the command always
          // has a value for every parameter the text names.
          if (AccountId > 0)
          {
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _cmd.Parameters.Add("@pStatusPendingPlayer", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
            _cmd.Parameters.Add("@pStatusBought", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.BOUGHT;
            _cmd.Parameters.Add("@pStatusPendingDraw", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.PENDING_DRAW;
          }

          Object _result = _cmd.ExecuteScalar();
          if (_result != null && _result != DBNull.Value)
          {
            _expiration_date = (DateTime)_result;
            return _expiration_date;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _expiration_date;
    }
    //------------------------------------------------------------------------------
    // PURPOSE: Saves an AccountPromotion-TerminalDraw-Operation relationship in the database.
    //
    //  PARAMS:
    //      - INPUT:
    //            - AccountId: ID of the account.
    //            - PromotionId: ID of the promotion.
    //            - OperationId: ID of the associated operation.
    //            - SqlTransaction: SQLTransation.
    //
    //      - OUTPUT:
    //            - UniqueId : "Unique" ID of the just inserted AccountPromotion-TerminalDraw-Operation relationship. 
    //
    // RETURNS: True if the function is successfully executed.
    //
    private Boolean DB_RelateAccountPromotionWithTerminalDraw(Int64 AccountId, Int64 PromotionId, Int64 OperationId, SqlTransaction SqlTrx, out Int64 UniqueId)
    {
      SqlParameter _param;
      // UniqueId is set to 0 first because an out parameter must be assigned on every path,
      // including the path where the failure is logged.
      UniqueId = 0;

      try
      {
        using (SqlCommand _cmd = new SqlCommand(DB_RelatedPromotionWithTerminalDraw_Query(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = PromotionId;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          _cmd.Parameters.Add("@pNewStatus", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.PENDING_DRAW;
          _cmd.Parameters.Add("@pStatusPreAsigned", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.PREASSIGNED;
          // @pManual is added under the same condition that
          // DB_RelatedPromotionWithTerminalDraw_Query uses to list it. The setting must therefore
          // not change between building the text and adding the parameters.
          if (!Promotion.ExecutePlayCashAutomatically())
          {
            _cmd.Parameters.Add("@pStatusPendingDraw", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.PENDING_DRAW;
            _cmd.Parameters.Add("@pManual ", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.MANUAL;
          }
          _cmd.Parameters.Add("@pPeriodicBirthday", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.PERIODIC_PER_BIRTHDAY;
          _cmd.Parameters.Add("@pPeriodicLevel", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.PERIODIC_PER_LEVEL;
          _cmd.Parameters.Add("@pPeriodicLevelAndMinPlayed", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.PERIODIC_PER_LEVEL_AND_MIN_PLAYED;
          _cmd.Parameters.Add("@pPreassigned", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.PREASSIGNED;
          _cmd.Parameters.Add("@pMSPreassigned", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION;
          _cmd.Parameters.Add("@pBonusSpinCashback", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_CASHBACK;
          _cmd.Parameters.Add("@pBonusSpinPlay", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_PLAY;
          _cmd.Parameters.Add("@pBonusSpinReward", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_REWARD;

          // The batch's SELECT assigns @pUniqueId, and SQL Server returns that output value to
          // _param once the batch has run.
          _param = new SqlParameter("@pUniqueId", SqlDbType.BigInt);
          _param.Direction = ParameterDirection.Output;
          _cmd.Parameters.Add(_param);

          // When the SELECT finds no row, @pUniqueId stays NULL and the UPDATE matches nothing.
          // ExecuteNonQuery then reports 0, and false is returned with UniqueId left at 0.
          if (_cmd.ExecuteNonQuery() > 0)
          {
            UniqueId = (Int64)_param.Value;

            return true;
          }
        }
      }
      catch (Exception _e)
      {
        Log.Error("Error on DB_RelateAccountPromotionWithTerminalDraw().");
        Log.Exception(_e);
      }

      return false;
    } // DB_RelateAccountPromotionWithTerminalDraw

    /// <summary>
    /// Builds a single batch in two steps. A SELECT stores one matching ACP_UNIQUE_ID in the output
    /// parameter, and an UPDATE then links that row to the operation and sets its new status.
    /// </summary>
    private String DB_RelatedPromotionWithTerminalDraw_Query()
    {
      StringBuilder _sb;
      _sb = new StringBuilder();
      // TOP (1) with ORDER BY ACP_UNIQUE_ID DESC picks the highest unique id. When an account
      // holds several pending or pre-assigned rows for the promotion, only that newest row is
      // linked.
      _sb.AppendLine("    SELECT  TOP (1) @pUniqueId = ACP_UNIQUE_ID                                                                   ");
      _sb.AppendLine("      FROM  ACCOUNT_PROMOTIONS                                                                                   ");
      _sb.AppendLine("     WHERE  ACP_PROMO_TYPE IN (@pPeriodicBirthday, @pPeriodicLevel, @pPeriodicLevelAndMinPlayed, @pPreassigned, @pMSPreassigned  ");
      // The optional @pManual fragment comes before the line that closes the IN list, and each
      // fragment starts with its own comma, so the list stays valid with or without it.
      if (!Promotion.ExecutePlayCashAutomatically())
      {
        _sb.AppendLine("                            ,@pManual                                                                          ");
      }
      _sb.AppendLine("                               ,@pBonusSpinCashback,@pBonusSpinPlay,@pBonusSpinReward)                           ");
      _sb.AppendLine("       AND  ACP_ACCOUNT_ID = @pAccountId                                                                         ");
      _sb.AppendLine("       AND  ACP_PROMO_ID   = @pPromotionId                                                                       ");
      _sb.AppendLine("       AND  (ACP_STATUS    = @pStatus                                                                            ");
      _sb.AppendLine("        OR  ACP_STATUS     = @pStatusPreAsigned)                                                                 ");
      _sb.AppendLine("  ORDER BY  ACP_UNIQUE_ID DESC                                                                                   ");

      // The UPDATE uses the @pUniqueId that the SELECT set rather than searching again, so both
      // statements act on the same row.
      _sb.AppendLine("  UPDATE    ACCOUNT_PROMOTIONS                                                                                   ");
      _sb.AppendLine("     SET    ACP_OPERATION_ID  = @pOperationId                                                                    ");
      _sb.AppendLine("          , ACP_STATUS        = @pNewStatus                                                                      ");
      _sb.AppendLine("   WHERE    ACP_UNIQUE_ID     = @pUniqueId                                                                       ");

      return _sb.ToString();
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Get promotion values froma an Unique ID.
    //
    //  PARAMS:
    //      - INPUT:
    //            - UniqueId
    //            - Promogame values:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    private void GetPromoGameValuesByUniqueId(SqlTransaction Trx, Int64 UniqueID, ref PromoGame Promogame)
    {
      try
      {
        StringBuilder _promo_games_close_sb = new StringBuilder();

        // NET_PRIZE is the total prize minus the returned share of the draw price, with NULLs read
        // as 0. Example: a prize of 100, a draw price of 20 and a return of 25 percent give 20 *
        // 25 / 100 = 5, and a net prize of 95.
        _promo_games_close_sb.AppendLine("      SELECT (TOTAL_PRIZE - RETURN_PRICE) AS NET_PRIZE                                                              ");
        _promo_games_close_sb.AppendLine("            , ACP_TOTAL_PRIZE                                                                                       ");
        _promo_games_close_sb.AppendLine("            , ACP_DRAW_PRICE                                                                                        ");
        _promo_games_close_sb.AppendLine("            , ACP_PROMOGAME_RETURN_PRICE_PCT                                                                        ");
        _promo_games_close_sb.AppendLine("            , ACP_PYRAMID_PRIZE                                                                                     ");
        _promo_games_close_sb.AppendLine("    FROM   (                                                                                                        ");
        _promo_games_close_sb.AppendLine("            SELECT   ISNULL(ACP_TOTAL_PRIZE, 0) AS TOTAL_PRIZE                                                      ");
        _promo_games_close_sb.AppendLine("                 , ((ISNULL(ACP_DRAW_PRICE, 0) * ISNULL(ACP_PROMOGAME_RETURN_PRICE_PCT, 0)) / 100) AS RETURN_PRICE  ");
        _promo_games_close_sb.AppendLine("                 , ACP_TOTAL_PRIZE                                                                                  ");
        _promo_games_close_sb.AppendLine("                 , ACP_DRAW_PRICE                                                                                   ");
        _promo_games_close_sb.AppendLine("                 , ACP_PROMOGAME_RETURN_PRICE_PCT                                                                   ");
        _promo_games_close_sb.AppendLine("                 , ACP_PYRAMID_PRIZE                                                                                ");
        _promo_games_close_sb.AppendLine("            FROM   ACCOUNT_PROMOTIONS                                                                               ");
        _promo_games_close_sb.AppendLine("            WHERE ACP_UNIQUE_ID = @pUniqueId                                                                        ");
        _promo_games_close_sb.AppendLine("           ) AS PROMOTION_DATA                                                                                      ");


        using (SqlCommand _sql_command = new SqlCommand(_promo_games_close_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = UniqueID;

          using (SqlDataReader _reader = _sql_command.ExecuteReader())
          {
            // Only the first row is read. Columns 2 to 4 are not wrapped in ISNULL, so a NULL
            // there makes GetDecimal throw, and the catch logs it. Any fields assigned before the
            // failing one keep their new values.
            if (_reader.Read())
            {
              Promogame.NetPrize = _reader.GetDecimal(0);
              Promogame.Price = _reader.GetDecimal(2);
              Promogame.PercentatgeCostReturn = _reader.GetDecimal(3);
              Promogame.PyramidPrize = _reader.GetDecimal(4);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE : DB_UpdateStatusForAssignedPromotions_Query: SQL string.
    //
    //  PARAMS:
    //      - INPUT:
    // 
    //      - OUTPUT:
    // 
    // RETURNS: String Query
    //
    private static String DB_UpdateStatusForAssignedPromotions_Query(String AccountOrigin)
    {
      StringBuilder _sb;
      String _account_origin;
      _sb = new StringBuilder();
      _sb.AppendLine("  UPDATE    ACCOUNT_PROMOTIONS                                                         ");
      _sb.AppendLine("     SET    ACP_STATUS        = @pNewStatus                                            ");
      _sb.AppendLine("   WHERE    ACP_ACCOUNT_ID    = @pAccountId                                            ");
      _sb.AppendLine("     AND    ACP_PROMO_ID      = @pPromotionId                                          ");
      _sb.AppendLine("     AND    ACP_STATUS        IN (@pNotGranted, @pPlayerPending,@pCancelledbyPlayer)   ");
      _sb.AppendLine("     AND    ACP_UNIQUE_ID     = @pUniqueId                                             ");

      if (!String.IsNullOrEmpty(AccountOrigin))
      {
        // "A" requires ACP_CREATED to equal the opening date, and any other non-empty origin
        // requires it to be later. Only the operator is concatenated into the text; the date
        // itself stays a parameter.
        _account_origin = AccountOrigin.Equals("A") ? "= " : "> ";

        _sb.AppendLine("     AND    ACP_CREATED     " + _account_origin + " @pOpeningDate    ");
      }

      return _sb.ToString();
    }

    //------------------------------------------------------------------------------
    // PURPOSE : DB_UpdateStatusForPreAssignedWithPromoGame_Query: SQL string.
    //
    //  PARAMS:
    //      - INPUT:
    // 
    //      - OUTPUT:
    // 
    // RETURNS: String Query
    //
    private static String DB_UpdateStatusForPreAssignedWithPromoGame_Query()
    {
      StringBuilder _sb;
      _sb = new StringBuilder();
      _sb.AppendLine("  UPDATE    ACCOUNT_PROMOTIONS                                                         ");
      _sb.AppendLine("     SET    ACP_STATUS                            = @pNewStatus ,                      ");
      _sb.AppendLine("            ACP_DRAW_PRICE                        = @pDrawPrice ,                      ");
      _sb.AppendLine("            ACP_PROMOGAME_RETURN_PRICE_PCT        = @pReturnPrice                      ");
      _sb.AppendLine("   WHERE    ACP_PROMO_ID                          = @pPromotionId                      ");
      _sb.AppendLine("     AND    ACP_STATUS                            IN (@pPlayerPending,@pPreAssigned)   ");

      return _sb.ToString();
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Inserts the Accounts into the Expiration Process using the Database
    //
    //  PARAMS:
    //      - INPUT:
    //            - SqlTransaction: Database session
    //      
    //      - OUTPUT:
    //
    // RETURNS:
    //      - Boolean : Updates done
    //
    private static Boolean BonusSpinPromotionExpirationUpdate(SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;
        
        _sb = new StringBuilder();
        
        _sb.AppendLine("Declare @pDaysLastActive as int                                                      ");
        // Converting to TIME keeps only the time of day of the opening. The first UPDATE therefore
        // matches rows by the clock time they were created at, whatever their date.
        _sb.AppendLine("Declare @pOpeningHour AS time = CONVERT(TIME, @pOpeningDate)                         ");
        _sb.AppendLine("Declare @pOpeningHourPromo AS time                                                   ");

        // Both UPDATEs map only PENDING_PLAYER to GRANTED_EXPIRED and NOT_GRANTED to
        // NOT_GRANTED_EXPIRED. Any other status not excluded by the NOT IN list is rewritten with
        // itself, but ACP_UPDATED is still set to the opening date.
        _sb.AppendLine("UPDATE ACCOUNT_PROMOTIONS                                                            ");
        _sb.AppendLine("   SET ACP_STATUS = (CASE WHEN ACP_STATUS = @pPendingPlayer THEN @pGrantedExpiration ");
        _sb.AppendLine("                          WHEN ACP_STATUS = @pNotGranted    THEN @pNotGrantedExpired ");
        _sb.AppendLine("                          ELSE ACP_STATUS                                            ");
        _sb.AppendLine("                     END),                                                           ");
        _sb.AppendLine("       ACP_UPDATED =  @pOpeningDate                                                  ");
        _sb.AppendLine(" WHERE ACP_PROMO_TYPE IN (  @pBonusSpinCashback                                      ");
        _sb.AppendLine("                         ,  @pBonusSpinPlay                                          ");
        _sb.AppendLine("                         ,  @pBonusSpinReward)                                       ");
        _sb.AppendLine("   AND ACP_STATUS NOT IN (  @pRedeemed                                               ");
        _sb.AppendLine("                         ,  @pActive                                                 ");
        _sb.AppendLine("                         ,  @pExpired                                                ");
        _sb.AppendLine("                         ,  @pCancelledByPlayer                                      ");
        _sb.AppendLine("                         ,  @pGrantedExpiration                                      ");
        _sb.AppendLine("                         ,  @pNotGrantedExpired    )                                 ");
        // Example with an opening at 08:00 today: a row created at 08:00 on any date, today
        // included, expires here. A row created today at 09:00 is kept. A row created yesterday at
        // 15:00 expires in the second UPDATE, which needs a different time of day and a creation
        // before the opening date.
        _sb.AppendLine("   AND CONVERT(TIME, acp_created)  = @pOpeningHour                                   ");
        _sb.AppendLine("                                                                                     ");
        _sb.AppendLine("UPDATE ACCOUNT_PROMOTIONS                                                            ");
        _sb.AppendLine("   SET ACP_STATUS = (CASE WHEN ACP_STATUS = @pPendingPlayer THEN @pGrantedExpiration ");
        _sb.AppendLine("                          WHEN ACP_STATUS = @pNotGranted    THEN @pNotGrantedExpired ");
        _sb.AppendLine("                          ELSE ACP_STATUS                                            ");
        _sb.AppendLine("                     END),                                                           ");
        _sb.AppendLine("        ACP_UPDATED =  @pOpeningDate                                                 ");
        _sb.AppendLine(" WHERE ACP_PROMO_TYPE IN (  @pBonusSpinCashback                                      ");
        _sb.AppendLine("                         ,  @pBonusSpinPlay                                          ");
        _sb.AppendLine("                         ,  @pBonusSpinReward)                                       ");
        _sb.AppendLine("   AND ACP_STATUS NOT IN (  @pRedeemed                                               ");
        _sb.AppendLine("                         ,  @pActive                                                 ");
        _sb.AppendLine("                         ,  @pExpired                                                ");
        _sb.AppendLine("                         ,  @pCancelledByPlayer                                      ");
        _sb.AppendLine("                         ,  @pGrantedExpiration                                      ");
        _sb.AppendLine("                         ,  @pNotGrantedExpired    )                                 ");
        _sb.AppendLine("   AND CONVERT(TIME, acp_created) != @pOpeningHour                                   ");
        _sb.AppendLine("   AND ACP_CREATED < @pOpeningDate                                                   ");
        _sb.AppendLine("                                                                                     ");
        // The DELETE removes TERMINAL_DRAWS_RECHARGES rows whose operation belongs to any account
        // promotion in NOT_GRANTED_EXPIRED. This includes rows just set to that status by the
        // UPDATEs above, so the DELETE must stay after them.
        _sb.AppendLine("DELETE  FROM  TERMINAL_DRAWS_RECHARGES                                               ");
        _sb.AppendLine("        WHERE TDR_OPERATION_ID IN(SELECT   TDR_OPERATION_ID                          ");
        _sb.AppendLine("                                    FROM   TERMINAL_DRAWS_RECHARGES                  ");
        _sb.AppendLine("                                    JOIN   ACCOUNT_PROMOTIONS                        ");
        _sb.AppendLine("                                      ON   ACP_OPERATION_ID = TDR_OPERATION_ID       ");
        _sb.AppendLine("                                   WHERE   ACP_STATUS = @pNotGrantedExpired)         ");
        _sb.AppendLine("                                                                                     ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pNotGrantedExpired", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.NOT_GRANTED_EXPIRED;
          _cmd.Parameters.Add("@pOpeningDate", SqlDbType.DateTime).Value = Misc.TodayOpening();
          _cmd.Parameters.Add("@pBonusSpinCashback", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_CASHBACK;
          _cmd.Parameters.Add("@pBonusSpinPlay", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_PLAY;
          _cmd.Parameters.Add("@pBonusSpinReward", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_REWARD;
          _cmd.Parameters.Add("@pRedeemed", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.REDEEMED;
          _cmd.Parameters.Add("@pActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
          _cmd.Parameters.Add("@pGrantedExpiration", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.GRANTED_EXPIRED;
          _cmd.Parameters.Add("@pNotGranted", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.NOT_GRANTED;
          _cmd.Parameters.Add("@pPendingPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          _cmd.Parameters.Add("@pExpired", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.EXPIRED;
          _cmd.Parameters.Add("@pCancelledByPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;

          // ExecuteNonQuery sums the rows changed by all three statements. The commit happens only
          // when that sum is above zero, so a run with nothing to expire commits nothing and
          // returns false.
          if (_cmd.ExecuteNonQuery() > 0)
          {
            Trx.Commit();

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }//BonusSpinPromotionExpirationUpdate

    //------------------------------------------------------------------------------
    // PURPOSE: Called by method BonusSpinPromotionAutomaticDailyInsert 
    //
    //  PARAMS:
    //      - INPUT:
    //            -SqlTransaction
    // 
    //      - OUTPUT:
    // 
    // RETURNS:
    //      - Boolean: If the method is successfully executed.
    //
    private static Boolean BonusSpinPromotionAutomaticDailyInsert(SqlTransaction SqlTrx)
    {
      DataTable _dt;
      List<AccountPromotion> _account_promotions;
      Int32 _account_id;
      Int32 _account_level;
      Int32 _last_promo_id;
      Int32 _promo_id;
      Decimal _assigned;
      Decimal _reward;
      _assigned = 0;
      _last_promo_id = 0;
      _promo_id = 0;

      // Load days needed to evaluate NetWin.
      Int32 _days_for_actives = Promotion.NumDaysForNetWinEvaluate() + 2;

      _dt = new DataTable();

      try
      {
        //Read active account on promotion creation.
        if (!Accounts.ReadActiveAccounts(SqlTrx, out _dt, _days_for_actives))
        {
          // A failed read of the active accounts, or of the promotions below, rolls back the
          // transaction and returns false before any account is inserted.
          SqlTrx.Rollback();

          return false;
        }

        //Read Bonus Spin promotions to try to assigned.
        if (!GetAvailableBonusSpinPromotions(SqlTrx, out _account_promotions))
        {
          SqlTrx.Rollback();

          return false;
        }

        Log.Message("" + " BonusSpinPromotionAutomaticDailyInsert - list to Promotions: " + _account_promotions.Count);
        Log.Message("" + " BonusSpinPromotionAutomaticDailyInsert - list to Active Accounts " + _dt.Rows.Count);

        DataTable _result;
        // The _result rows hold account id, promotion id, reward and level in columns 0 to 3,
        // which is how the loop below reads them.
        InsertAutomaticDailyAccounts(_account_promotions, _dt, SqlTrx, out _result);

        Log.Message("" + " BonusSpinPromotionAutomaticDailyInsert - list to insert: " + _result.Rows.Count);
        foreach (DataRow _dr in _result.Rows)
        {
          // Each value goes through ToString and Convert. An id outside Int32 range, or text that
          // does not parse, throws, and the catch logs it and returns false. Accounts inserted
          // earlier in the loop stay, because each one was committed by its own transaction.
          _promo_id = Convert.ToInt32(_dr[1].ToString());
          _account_id = Convert.ToInt32(_dr[0].ToString());
          _reward = Convert.ToDecimal(_dr[2].ToString());
          _account_level = Convert.ToInt32(_dr[3].ToString());

          // This keeps a running assigned amount for each promotion, and it resets whenever the
          // promotion id changes. A promotion's rows therefore accumulate only while they arrive
          // one after another. Example, with rewards 10, 20 and 30 for one promotion: the first
          // call passes 0, the second passes 10 and the third passes 30, the rewards of the rows
          // before it.
          if (_promo_id != _last_promo_id)
          {
            // A value of 0 also makes AddNewAccountToPromotion read the stored total from the
            // database. The first row of each promotion is therefore checked against the stored
            // total, and later rows against this run's running total alone.
            _assigned = 0;
          }

          _last_promo_id = _promo_id;
          
          // No transaction is passed, so each call opens and commits its own DB_TRX outside
          // SqlTrx. IsDailyInsertProcess true makes AddNewAccountToPromotion turn off automatic
          // selection whenever AutomaticSelectionAccount is off.
          AccountPromotion.AddNewAccountToPromotion(_account_id, _last_promo_id, _reward, _account_level, Promotion.PROMOTION_TYPE.BONUS_SPIN_REWARD, _assigned, true, true);

          // The row's reward joins the total only after its call, so the next row is checked
          // against the rewards before it.
          _assigned += _reward;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }//BonusSpinPromotionAutomaticDailyInsert
  }
}

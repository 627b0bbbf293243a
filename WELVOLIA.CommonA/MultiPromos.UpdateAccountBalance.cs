/*
 * Applies signed deltas to one account's three credit balances, custody provision, reserved amount
 * and points bucket in a single SQL batch, then fills an AccountInfo from the updated row. The
 * account is found by id, or by track data when the id is 0. The batch writes the points bucket
 * row before updating ACCOUNTS, because that update inner-joins the bucket row. A loyalty bucket
 * update and, during a play session, a session refresh follow on the same transaction. Smaller
 * helpers stamp last activity, lower the initial cash-in without going below zero, and block an
 * account, each on the caller's transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Operations.Application.Controllers.Interfaces;
using AccountBalance = WELVOLIA.Common.MultiPromos.AccountBalance;
using AccountInfo = WELVOLIA.Common.MultiPromos.AccountInfo;
using LocalPaymentSystem = Bralavia.CommonExtended.LocalPaymentSystem;
using Log = Bralavia.Logger.Log;

#pragma warning disable SA1310 

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    #region " Constants "

    //
    // Payment method related constants
    //
    // DB_ACP_EXPIRATION to DB_ACP_CREDIT_TYPE (10 to 16) are declared in multipromos.cs.

    #endregion

    /// <summary>
    /// Adds the given balances, reserved amount, custody provision and points to the account and returns the resulting account info.
    /// </summary>
    public static Boolean Trx_UpdateAccountBalance(Int64 AccountId,
                                                   String ExternalTrackData,
                                                   AccountBalance ToAdd,
                                                   Decimal PointsToAdd,
                                                   Boolean AllowNegativePoints,
                                                   Boolean AllowNegativeCredits,
                                                   FlagBucketId IncludeBucket,
                                                   out AccountInfo AccountInfo,
                                                   SqlTransaction Trx)
    {
      StringBuilder _sql_sb;
      String _new_card_track_data;
      Boolean _external_pad_enable;
      Int32 _external_pad_lenght;
      Int32 _value;
      // Bucket ids bound to @pBucketId_PT, @pBucketId_NR and @pBucketId_RE; PT is also passed,
      // cast, to the bucket controller below.
      const Int32 BUCKET_PT = 1;
      const Int32 BUCKET_NR = 3;
      const Int32 BUCKET_RE = 4;
      Boolean _include_bucket_nr;
      Boolean _include_bucket_re;
      Boolean _multisite_is_center;
      Int32 _is_center;
      Boolean _chips_rounding_enabled;
      // A new controller is built on each call and used only to read the fun-credit total below.
      Bralavia.Promotions.Application.Controllers.Interfaces.IAccountPromotionFunCreditsController _accountPromotionFunCreditsController = new Bralavia.Promotions.Application.Controllers.AccountPromotionFunCreditsController(Bralavia.Logger.Log.GetLogger());

      _new_card_track_data = "";

      AccountInfo = new AccountInfo();

      // Any track data containing "C2GO" is converted first, and the flag later selects the CARDS
      // lookup and its parameters.
      Boolean _is_c2Go = ExternalTrackData.Contains("C2GO");
      ExternalTrackData = _is_c2Go ? TrackDataToC2Go(ExternalTrackData) : ExternalTrackData;

      // A flag counts only if every bit of it is set in IncludeBucket; each one adds a LEFT JOIN,
      // a parameter and a real output column.
      _include_bucket_nr = (IncludeBucket & FlagBucketId.FlagBucketNR) == FlagBucketId.FlagBucketNR;
      _include_bucket_re = (IncludeBucket & FlagBucketId.FlagBucketRE) == FlagBucketId.FlagBucketRE;

      // If the parameter doesn't parse, _is_center stays 0, so the site counts as not a center and
      // the reserved and rounding columns are updated.
      Int32.TryParse(ReadGeneralParams("MultiSite", "IsCenter", Trx), out _is_center);
      _chips_rounding_enabled = ReadGeneralParams("GamingTables", "Chips.Sales.RoundingToMinimumDenomination", Trx).Equals("1");
      _multisite_is_center = _is_center == 1;

      // The fun-credit total is read on a new DB_TRX, not on Trx, so it runs outside the caller's
      // transaction and before any balance change.
      using (Bralavia.Database.DB_TRX _ = new Bralavia.Database.DB_TRX())
      {
        var _response = _accountPromotionFunCreditsController.AccountPromotionFunCreditsBusinessLogic.
                                                              GetTotalFunCreditsByAccount(AccountId, _.SqlTransaction);
        AccountInfo.FinalFunCredits = _response.DataOut;
      }

      // The column order of @OutputTable is the reader order used below: 0 id, 6 to 8 the
      // balances, 9 points, 17 reserved, 18 mode, 19 and 20 bucket credits, 21 type, 22 provision,
      // 23 rounding.
      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("DECLARE @AccountId_toUpdate BIGINT ");
      _sql_sb.AppendLine("DECLARE @OutputTable TABLE ( AC_ACCOUNT_ID BIGINT");
      _sql_sb.AppendLine("        , AC_BLOCKED            BIT");
      _sql_sb.AppendLine("        , AC_BLOCK_REASON       INT");
      _sql_sb.AppendLine("        , AC_HOLDER_LEVEL       INT");
      _sql_sb.AppendLine("        , AC_HOLDER_GENDER      INT");
      _sql_sb.AppendLine("        , AC_HOLDER_NAME        NVARCHAR(200)");
      _sql_sb.AppendLine("        , AC_RE_BALANCE         MONEY");
      _sql_sb.AppendLine("        , AC_PROMO_RE_BALANCE   MONEY");
      _sql_sb.AppendLine("        , AC_PROMO_NR_BALANCE   MONEY");
      _sql_sb.AppendLine("        , CBU_VALUE             MONEY");
      _sql_sb.AppendLine("        , AC_CURRENT_PLAY_SESSION_ID    BIGINT");
      _sql_sb.AppendLine("        , AC_CURRENT_TERMINAL_ID        INT");
      _sql_sb.AppendLine("        , AC_IN_SESSION_CANCELLABLE_TRANSACTION_ID    BIGINT");
      _sql_sb.AppendLine("        , AC_IN_SESSION_RE_CANCELLABLE                MONEY");
      _sql_sb.AppendLine("        , AC_IN_SESSION_PROMO_RE_CANCELLABLE          MONEY");
      _sql_sb.AppendLine("        , AC_IN_SESSION_PROMO_NR_CANCELLABLE          MONEY");
      _sql_sb.AppendLine("        , AC_CANCELLABLE_OPERATION_ID   BIGINT   ");
      _sql_sb.AppendLine("        , AC_RE_RESERVED       MONEY            ");
      _sql_sb.AppendLine("        , AC_MODE_RESERVED     BIT              ");
      _sql_sb.AppendLine("        , BU_NR_CREDIT         MONEY            ");
      _sql_sb.AppendLine("        , BU_RE_CREDIT         MONEY            ");
      _sql_sb.AppendLine("        , AC_TYPE              INT              ");
      _sql_sb.AppendLine("        , AC_PROVISION         MONEY            ");
      _sql_sb.AppendLine("        , AC_SALES_CHIPS_ROUNDING_AMOUNT  MONEY ");
      _sql_sb.AppendLine("       );  ");
      _sql_sb.AppendLine();

      // @AccountId_toUpdate is set only if a row passes every guard below; otherwise it stays NULL
      // and the statements that follow touch no account.
      _sql_sb.AppendLine("SET @AccountId_toUpdate = NULL");
      _sql_sb.AppendLine("SELECT @AccountId_toUpdate = AC_ACCOUNT_ID");
      _sql_sb.AppendLine("FROM ACCOUNTS");

      // The points bucket is joined only when points are being taken away and that may not go
      // negative, so its current value can be checked in the WHERE.
      if (PointsToAdd < 0 && !AllowNegativePoints)
      {
        _sql_sb.AppendLine("LEFT JOIN CUSTOMER_BUCKET ON (AC_ACCOUNT_ID = CBU_CUSTOMER_ID) AND (CBU_BUCKET_ID = @pBucketId_PT) ");
      }

      // An explicit id wins; track data is used only when AccountId is 0.
      if (AccountId != 0)
      {
        _sql_sb.AppendLine("  WHERE   AC_ACCOUNT_ID   = @pAccountId ");
      }
      else
      {
        if (_is_c2Go)
        {
          _sql_sb.AppendLine("  WHERE  AC_ACCOUNT_ID = (SELECT CA_LINKED_ID FROM CARDS WHERE CA_TRACKDATA = @pWinTrackData AND CA_LINKED_TYPE = @pCardType)");
        }
        else
        {
          // Type 3 accounts match the raw track data; all others match the padded value after
          // dbo.TrackDataToInternal converts it.
          _sql_sb.AppendLine("  WHERE  (   ( AC_TYPE  =  3 AND AC_TRACK_DATA   = @pAlesisTrackData ) ");
          _sql_sb.AppendLine("          OR ( AC_TYPE <>  3 AND AC_TRACK_DATA   = dbo.TrackDataToInternal (@pWinTrackData) ) ) ");
        }
      }

      // Each guard checks the sum with the delta added. For example, a promo RE balance of 10 and
      // a delta of -15 give -5, so no account is selected and the call ends with "Account Not
      // Found", not with a balance error.
      if (!AllowNegativeCredits)
      {
        // When bank transfer refunds are enabled, the redeemable balance is not checked here, so
        // only that balance may go below zero.
        if (!IsBankTransRefundEnabled(Trx))
        {
          _sql_sb.AppendLine("    AND   (AC_RE_BALANCE        + @pReBalance     ) >= 0 ");
        }

        _sql_sb.AppendLine("    AND   (AC_PROMO_RE_BALANCE  + @pPromoReBalance) >= 0 ");
        _sql_sb.AppendLine("    AND   ( AC_PROMO_NR_BALANCE  + @pPromoNrBalance) >= 0 ");
      }

      // ISNULL makes a missing bucket count as 0, so any negative points fail this guard for an
      // account with no PT bucket.
      if (PointsToAdd < 0 && !AllowNegativePoints)
      {
        _sql_sb.AppendLine("    AND   (ISNULL(CBU_VALUE, 0) + @pPoints        ) >= 0 ");
      }

      // The bucket row is updated or inserted first because the ACCOUNTS update below inner-joins
      // CB_PT. Without that row the update would match nothing and the call would report the
      // account as not found.
      _sql_sb.AppendLine("    UPDATE   CUSTOMER_BUCKET                               ");
      _sql_sb.AppendLine("       SET   CBU_VALUE = ISNULL(CBU_VALUE, 0) + @pPoints   ");
      _sql_sb.AppendLine("     WHERE   CBU_CUSTOMER_ID = ISNULL(@AccountId_toUpdate, 0)");
      _sql_sb.AppendLine("       AND   CBU_BUCKET_ID = @pBucketId_PT ");
      // The insert is skipped when no account was selected, so a failed guard creates no bucket
      // row.
      _sql_sb.AppendLine(" IF @@ROWCOUNT = 0 AND ISNULL(@AccountId_toUpdate, 0) <> 0");
      _sql_sb.AppendLine(" BEGIN                                          ");
      _sql_sb.AppendLine("   INSERT INTO CUSTOMER_BUCKET (CBU_CUSTOMER_ID ");
      _sql_sb.AppendLine("                  , CBU_BUCKET_ID               ");
      _sql_sb.AppendLine("                  , CBU_VALUE                   ");
      _sql_sb.AppendLine("                  , CBU_UPDATED                 ");
      _sql_sb.AppendLine("                  )                             ");
      _sql_sb.AppendLine("              VALUES (@AccountId_toUpdate       ");
      _sql_sb.AppendLine("                  , @pBucketId_PT               ");
      _sql_sb.AppendLine("                  , @pPoints                    ");
      _sql_sb.AppendLine("                  , GETDATE()                   ");
      _sql_sb.AppendLine("                  )                             ");
      _sql_sb.AppendLine(" END                                            ");
      _sql_sb.AppendLine(" UPDATE   ACCOUNTS ");
      // AC_BALANCE is worked out from the old values plus all three deltas, which equals the sum
      // of the three new balances; e.g. 100 + 20 + 5 with deltas -30, 0, 0 gives 95.
      _sql_sb.AppendLine("    SET   AC_BALANCE           = AC_RE_BALANCE + AC_PROMO_RE_BALANCE + AC_PROMO_NR_BALANCE + @pReBalance + @pPromoReBalance + @pPromoNrBalance ");
      _sql_sb.AppendLine("        , AC_RE_BALANCE        = AC_RE_BALANCE        + @pReBalance ");
      _sql_sb.AppendLine("        , AC_PROMO_RE_BALANCE  = AC_PROMO_RE_BALANCE  + @pPromoReBalance ");
      _sql_sb.AppendLine("        , AC_PROMO_NR_BALANCE  = AC_PROMO_NR_BALANCE  + @pPromoNrBalance ");
      _sql_sb.AppendLine("        , AC_PROVISION         = AC_PROVISION         + @pCustodyProvision ");

      // On a multisite center the reserved amount, mode and chips rounding columns are left as
      // they are; their parameters are then not added, except the rounding amount, which is always
      // bound.
      if (!_multisite_is_center)
      {
        // The reserved amount is capped at the new redeemable plus promo redeemable total. With RE
        // 100, promo RE 20 and deltas -30 and 0 the cap is 90, so 50 + 60 = 110 becomes 90, while
        // 50 + 30 stays 80.
        _sql_sb.AppendLine("        , AC_RE_RESERVED       = CASE WHEN AC_RE_RESERVED  + @pReserved >                                                                   ");
        _sql_sb.AppendLine("                                           AC_RE_BALANCE   + AC_PROMO_RE_BALANCE + @pReBalance + @pPromoReBalance                           ");
        _sql_sb.AppendLine("                                 THEN AC_RE_BALANCE  + AC_PROMO_RE_BALANCE + @pReBalance + @pPromoReBalance                                 ");
        _sql_sb.AppendLine("                                 ELSE AC_RE_RESERVED + @pReserved END                                                                       ");

        // Mode reserved changes only when the caller marked it as changed; otherwise the column is
        // set to itself, which keeps the SET list the same shape.
        if (ToAdd.ModeReservedChanged)
        {
          _sql_sb.AppendLine("        , AC_MODE_RESERVED     = @pModeReserved ");
        }
        else
        {
          _sql_sb.AppendLine("        , AC_MODE_RESERVED     = AC_MODE_RESERVED ");
        }

        _sql_sb.AppendLine("        , AC_SALES_CHIPS_ROUNDING_AMOUNT  = AC_SALES_CHIPS_ROUNDING_AMOUNT + @pChipsSalesRoundingAmount                                      ");
      }

      _sql_sb.AppendLine(" OUTPUT   INSERTED.AC_ACCOUNT_ID ");
      _sql_sb.AppendLine("        , INSERTED.AC_BLOCKED       ");
      _sql_sb.AppendLine("        , INSERTED.AC_BLOCK_REASON  ");
      _sql_sb.AppendLine("        , INSERTED.AC_HOLDER_LEVEL  ");
      _sql_sb.AppendLine("        , ISNULL(INSERTED.AC_HOLDER_GENDER, 0) ");
      _sql_sb.AppendLine("        , ISNULL(INSERTED.AC_HOLDER_NAME,  '') ");
      _sql_sb.AppendLine("        , INSERTED.AC_RE_BALANCE       ");
      _sql_sb.AppendLine("        , INSERTED.AC_PROMO_RE_BALANCE ");
      _sql_sb.AppendLine("        , INSERTED.AC_PROMO_NR_BALANCE ");
      // CB_PT is read after the bucket statements above, so this column holds the points after the
      // update.
      _sql_sb.AppendLine("        , ISNULL(CB_PT.CBU_VALUE, 0)");
      _sql_sb.AppendLine("        , INSERTED.AC_CURRENT_PLAY_SESSION_ID ");
      _sql_sb.AppendLine("        , INSERTED.AC_CURRENT_TERMINAL_ID     ");
      _sql_sb.AppendLine("        , INSERTED.AC_IN_SESSION_CANCELLABLE_TRANSACTION_ID ");
      _sql_sb.AppendLine("        , INSERTED.AC_IN_SESSION_RE_CANCELLABLE ");
      _sql_sb.AppendLine("        , INSERTED.AC_IN_SESSION_PROMO_RE_CANCELLABLE ");
      _sql_sb.AppendLine("        , INSERTED.AC_IN_SESSION_PROMO_NR_CANCELLABLE ");
      _sql_sb.AppendLine("        , ISNULL(INSERTED.AC_CANCELLABLE_OPERATION_ID, 0) ");

      if (!_multisite_is_center)
      {
        _sql_sb.AppendLine("        , ISNULL(INSERTED.AC_RE_RESERVED, 0)   ");
        _sql_sb.AppendLine("        , INSERTED.AC_MODE_RESERVED            ");
      }
      else
      {
        // On a center, constant zeros keep ordinals 17 and 18 in place in @OutputTable.
        _sql_sb.AppendLine("        , 0 ");
        _sql_sb.AppendLine("        , 0 ");
      }

      // When a bucket is not requested, a zero fills its column so that ordinals 19 and 20 keep
      // their position.
      if (_include_bucket_nr)
      {
        _sql_sb.AppendLine("        , ISNULL(CB_NR.CBU_VALUE, 0)");
      }
      else
      {
        _sql_sb.AppendLine("        , 0 ");
      }

      if (_include_bucket_re)
      {
        _sql_sb.AppendLine("      , ISNULL(CB_RE.CBU_VALUE, 0)");
      }
      else
      {
        _sql_sb.AppendLine("      , 0 ");
      }

      _sql_sb.AppendLine("        , INSERTED.AC_TYPE ");
      _sql_sb.AppendLine("        , INSERTED.AC_PROVISION ");
      _sql_sb.AppendLine("        , INSERTED.AC_SALES_CHIPS_ROUNDING_AMOUNT ");
      _sql_sb.AppendLine("   INTO   @OutputTable ");


      _sql_sb.AppendLine("      FROM   ACCOUNTS");
      _sql_sb.AppendLine("INNER JOIN   CUSTOMER_BUCKET CB_PT ON  CB_PT.CBU_CUSTOMER_ID = AC_ACCOUNT_ID  AND  CB_PT.CBU_BUCKET_ID = @pBucketId_PT");

      if (_include_bucket_nr)
      {
        _sql_sb.AppendLine("LEFT  JOIN   CUSTOMER_BUCKET CB_NR ON  CB_NR.CBU_CUSTOMER_ID = AC_ACCOUNT_ID  AND  CB_NR.CBU_BUCKET_ID = @pBucketId_NR");
      }

      if (_include_bucket_re)
      {
        _sql_sb.AppendLine("LEFT  JOIN   CUSTOMER_BUCKET CB_RE ON   CB_RE.CBU_CUSTOMER_ID = AC_ACCOUNT_ID  AND   CB_RE.CBU_BUCKET_ID = @pBucketId_RE");
      }

      // With a NULL id this compares against 0, so no account row is updated.
      _sql_sb.AppendLine("     WHERE   AC_ACCOUNT_ID = ISNULL(@AccountId_toUpdate, 0)");
      _sql_sb.AppendLine();
      // The table is returned only when exactly one account was updated; otherwise the batch
      // returns no result set and the reader's first Read is false.
      _sql_sb.AppendLine("IF ( @@ROWCOUNT = 1 )");
      _sql_sb.AppendLine("   SELECT * FROM @OutputTable");

      try
      {
        // The batch runs on the caller's connection and transaction; nothing here commits or rolls
        // back, even on the failure returns.
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          if (AccountId == 0)
          {
            if (_is_c2Go)
            {
              _sql_cmd.Parameters.Add("@pWinTrackData", SqlDbType.NVarChar, 50).Value = ExternalTrackData;
              _sql_cmd.Parameters.Add("@pCardType", SqlDbType.Int).Value = (Int32)WCP_CardTypes.CARD_TYPE_WIN_C2GO_WITHOUT_COMMUNICATION; // the type CardData passes to LinkCard when it links a C2GO card's external track data
            }
            else
            {
              // Padding length defaults to 20; the AnyCard.Padding value is used only when
              // AnyCard.Enabled parses to a non-zero value, and 20 is used again if Padding
              // doesn't parse.
              _external_pad_lenght = 20;
              if ((!Int32.TryParse(ReadGeneralParams("Site", "AnyCard.Enabled", Trx), out _value)))
              {
                _external_pad_enable = false;
              }
              else
              {
                _external_pad_enable = (_value == 0 ? false : true);
              }

              if (_external_pad_enable)
              {
                if ((!Int32.TryParse(ReadGeneralParams("Site", "AnyCard.Padding", Trx), out _external_pad_lenght)))
                {
                  _external_pad_lenght = 20;
                }
              }

              // PadLeft only lengthens: " 12345 " is trimmed to "12345" and padded to fifteen
              // zeros followed by 12345, while data longer than the length is left as it is.
              _new_card_track_data = ExternalTrackData.Trim().PadLeft(_external_pad_lenght, '0');

              // The type 3 comparison gets the data as passed in, neither trimmed nor padded.
              _sql_cmd.Parameters.Add("@pAlesisTrackData", SqlDbType.NVarChar, 50).Value = ExternalTrackData;
              _sql_cmd.Parameters.Add("@pWinTrackData", SqlDbType.NVarChar, 50).Value = _new_card_track_data;
            }
          }
          else
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          }

          _sql_cmd.Parameters.Add("@pReBalance", SqlDbType.Money).Value = ToAdd.Redeemable;
          _sql_cmd.Parameters.Add("@pPromoReBalance", SqlDbType.Money).Value = ToAdd.PromoRedeemable;
          _sql_cmd.Parameters.Add("@pPromoNrBalance", SqlDbType.Money).Value = ToAdd.PromoNotRedeemable;
          _sql_cmd.Parameters.Add("@pCustodyProvision", SqlDbType.Money).Value = ToAdd.CustodyProvision;
          _sql_cmd.Parameters.Add("@pChipsSalesRoundingAmount", SqlDbType.Money).Value = ToAdd.Operation_ChipsSalesRemainingAmount;
          _sql_cmd.Parameters.Add("@pPoints", SqlDbType.Money).Value = PointsToAdd;

          if (!_multisite_is_center)
          {
            _sql_cmd.Parameters.Add("@pReserved", SqlDbType.Money).Value = ToAdd.Reserved;
            _sql_cmd.Parameters.Add("@pModeReserved", SqlDbType.Bit).Value = ToAdd.ModeReserved;
          }

          // PT is always bound, because the bucket update and the CB_PT join use it even when no
          // points guard is added.
          _sql_cmd.Parameters.Add("@pBucketId_PT", SqlDbType.Int).Value = BUCKET_PT;

          if (_include_bucket_nr)
          {
            _sql_cmd.Parameters.Add("@pBucketId_NR", SqlDbType.Int).Value = BUCKET_NR;
          }

          if (_include_bucket_re)
          {
            _sql_cmd.Parameters.Add("@pBucketId_RE", SqlDbType.Int).Value = BUCKET_RE;
          }

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // No row means no account matched or a balance or points guard failed; both give the
            // same "Account Not Found" message.
            if (!_reader.Read())
            {
              if (AccountId == 0)
              {
                AccountInfo.ErrorMessage = "ExternalTrackData: '" + ExternalTrackData.Trim() + "' --> Account Not Found.";
              }
              else
              {
                AccountInfo.ErrorMessage = "AccountId: " + AccountId + " --> Account Not Found.";
              }

              Log.Error("Error on Trx_UpdateAccountBalance - Step 1: " + AccountInfo.ErrorMessage);
              return false;
            }

            // Account info
            AccountInfo.AccountId = _reader.GetInt64(0);
            AccountInfo.Blocked = _reader.GetBoolean(1);
            AccountInfo.BlockReason = _reader.GetInt32(2);
            AccountInfo.HolderLevel = _reader.GetInt32(3);
            // Gender and name are read only for holder levels above zero; otherwise they keep the
            // defaults of the new AccountInfo.
            if (AccountInfo.HolderLevel > 0)
            {
              AccountInfo.HolderGender = _reader.GetInt32(4);
              AccountInfo.HolderName = _reader.GetString(5);
            }

            // Final balance
            AccountInfo.FinalBalance = new AccountBalance(_reader.GetDecimal(6), // redeemable
                                                          _reader.GetDecimal(7), // promo
                                                          _reader.GetDecimal(8), // promo notredeemable
                                                          _reader.GetDecimal(17), // re reserved
                                                          _reader.GetBoolean(18), // mode reserved
                                                          _reader.GetDecimal(19), // nr_credit in bucket
                                                          _reader.GetDecimal(20), // re_credit in bucket
                                                          _reader.GetDecimal(22), // custody provision
                                                          _reader.GetDecimal(23),  // chips sales rounding amount
                                                          _chips_rounding_enabled);
            // Ordinal 9 is the CB_PT bucket value taken after this call's points were added.
            AccountInfo.FinalPoints = _reader.GetDecimal(9);

            // Cancellable operation
            AccountInfo.CurrentPlaySessionId = (_reader.IsDBNull(DB_ACP_EXPIRATION) ? 0 : _reader.GetInt64(DB_ACP_EXPIRATION));
            // The DB_ACP_* and DB_PM_* names are used here only as column ordinals, and their
            // values must line up with the play session, terminal and cancellable columns of
            // @OutputTable.
            AccountInfo.CurrentTerminalId = (_reader.IsDBNull(DB_ACP_OPERATION_ID) ? 0 : _reader.GetInt32(DB_ACP_OPERATION_ID));
            // Cancellable data is read only during a play session, and the balance only when a
            // cancellable transaction id is set; otherwise they keep their defaults.
            if (AccountInfo.CurrentPlaySessionId != 0)
            {
              AccountInfo.CancellableTrxId = _reader.IsDBNull(DB_ACP_CASH_IN) ? 0 : _reader.GetInt64(DB_ACP_CASH_IN);
              if (AccountInfo.CancellableTrxId != 0)
              {
                AccountInfo.CancellableBalance = new AccountBalance(_reader.GetDecimal(DB_ACP_POINTS),
                                                                    _reader.GetDecimal(DB_ACP_PLAY_SESSION_ID),
                                                                    _reader.GetDecimal(DB_PM_PROMOGAME_ID),
                                                                    _reader.GetDecimal(17),
                                                                    _reader.GetBoolean(18));
              }
            }

            // A NULL can't reach this read, because the SQL already applies ISNULL to this column,
            // but the IsDBNull check still maps NULL to 0.
            AccountInfo.CancellableOperationId = _reader.IsDBNull(DB_ACP_CREDIT_TYPE) ? 0 : _reader.GetInt64(DB_ACP_CREDIT_TYPE);
            // The integer account type is cast straight to AccountType without a range check.
            AccountInfo.AcType = (AccountType)_reader.GetInt32(21);
          }
        }

        // The bucket update below runs on Trx after the SQL batch has already changed
        // CUSTOMER_BUCKET.
        String _log_message = String.Empty;
        IOperationsController _operationsController = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());
        Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface.IInsertOperationsFactory _insertOperationFactory = new Bralavia.Operations.Application.BusinessLayer.Operations.Factory.InsertOperationsFactory();
        Bralavia.Buckets.Application.Controllers.Interfaces.IBucketsController _bucketsController = new Bralavia.Buckets.Application.Controllers.BucketsController(Bralavia.Logger.Log.GetLogger(), _operationsController, _insertOperationFactory);
        // The request carries the same points delta, and GamingDay is the date of
        // Misc.TodayOpening() as an eight-digit year, month, day integer. Exceptions from this
        // call are caught by the catch below and logged as Step 4.
        Bralavia.Buckets.Application.BusinessLayer.Dtos.BucketsUpdateResponseDto _bucketResults = _bucketsController.BucketsBusinessLogic.UpdateCustomerBucketLoyalty(new Bralavia.Buckets.Application.BusinessLayer.Dtos.UpdateCustomerBucketRequestDto
        {
          AccountId = AccountInfo.AccountId,
          BucketId = (Bralavia.Constants.Legacy.Buckets.BucketId)BUCKET_PT,
          InitialValue = null,
          Value = PointsToAdd,
          Operation = Bralavia.Constants.Legacy.Buckets.BucketOperation.InitialValueAdd,
          UpdateCustomerBucketAmount = false,
          UpdateCustomerBucketByGamingDay = true,
          ParamBuckets = WELVOLIA.Common.GeneralParam.GetBoolean("Buckets", "BRALAVIA-50229", false),
          GamingDay = int.Parse(Misc.TodayOpening().ToString("yyyyMMdd"))
        }, Trx);

        _log_message = _bucketResults.LogMessage;

        // A failed bucket update aborts the call for the found account, whether it was given by
        // AccountId or found by track data.
        if (AccountInfo.AccountId > 0 && !_bucketResults.Status)

        {
          // The default message shows the AccountId parameter, which is 0 when the account was
          // found by track data; a non-empty log message from the controller replaces it.
          AccountInfo.ErrorMessage = String.Format("Trx_UpdateAccountBalance.UpdateCustomerBucket: AccountId={0}, BucketId={1}, PointsToAdd={2}",
                                                   AccountId,
                                                   BUCKET_PT,
                                                   PointsToAdd);
          if (!String.IsNullOrEmpty(_log_message))
          {
            AccountInfo.ErrorMessage = _log_message;
          }

          Log.Error("Error on Trx_UpdateAccountBalance - Step 2: " + AccountInfo.ErrorMessage);

          return false;
        }

        // Play session information: if play session is underway, refresh information from database.
        if (AccountInfo.CurrentPlaySessionId != 0)
        {
          // The session refresh runs when the local payment system is not installed, or when it is
          // running on the data thread and connected; otherwise the session fields keep their
          // defaults.
          if (!LocalPaymentSystem.Installed || (LocalPaymentSystem.IsExploitDataThread && LocalPaymentSystem.IsLpsInstalledAndConnectedMain))
          {
            // The builder is cleared and used again for the session query.
            _sql_sb.Length = 0;
            _sql_sb.AppendLine(" SELECT   PS_STATUS ");
            _sql_sb.AppendLine("        , ISNULL(PS_BALANCE_MISMATCH, 0) ");
            _sql_sb.AppendLine("        , PS_INITIAL_BALANCE ");
            _sql_sb.AppendLine("        , PS_CASH_IN ");
            _sql_sb.AppendLine("   FROM   PLAY_SESSIONS ");
            _sql_sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId ");

            using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = AccountInfo.CurrentPlaySessionId;
              using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
              {
                // A session id with no PLAY_SESSIONS row fails the whole call, even though the
                // balance update has already run in Trx.
                if (!_reader.Read())
                {
                  AccountInfo.ErrorMessage = String.Format("Trx_UpdateAccountBalance. Error getting play session info: AccountId={0}, PlaySessionId={1}",
                                                           AccountId,
                                                           AccountInfo.CurrentPlaySessionId);

                  Log.Error("Error on Trx_UpdateAccountBalance - Step 3: " + AccountInfo.ErrorMessage.Replace("Trx_UpdateAccountBalance. ", ""));

                  return false;
                }

                // The status integer is cast to PlaySessionStatus, and a NULL mismatch flag is
                // read as false.
                AccountInfo.CurrentPlaySessionStatus = (PlaySessionStatus)_reader.GetInt32(0);
                AccountInfo.CurrentPlaySessionBalanceMismatch = _reader.GetBoolean(1);
                AccountInfo.CurrentPlaySessionInitialBalance = _reader.GetDecimal(2);
                AccountInfo.CurrentPlaySessionCashInAmount = _reader.GetDecimal(3);
              }
            }
          }
        }

        // True means the balance batch, the bucket update and any session refresh all succeeded.
        return true;
      }
      catch (Exception _ex)
      {
        // Exceptions from the SQL batch, the bucket controller or the session query all end here;
        // the message names the key used for the lookup, the track data or the id.
        if (AccountId == 0)
        {
          AccountInfo.ErrorMessage = "ExternalTrackData: '" + ExternalTrackData.Trim() + "' --> Exception: " + _ex.Message;
        }
        else
        {
          AccountInfo.ErrorMessage = "AccountId: " + AccountId + " --> Exception: " + _ex.Message;
        }

      }

      // Only the exception path reaches this line; every earlier failure logs and returns on its
      // own.
      Log.Error("Error on Trx_UpdateAccountBalance - Step 4: " + AccountInfo.ErrorMessage);

      return false;
    }  // Trx_UpdateAccountBalance

    /// <summary>
    /// Sets the account's last activity time to the database server's time on the caller's
    /// transaction.
    /// </summary>
    public static Boolean Trx_SetActivity(Int64 AccountId, SqlTransaction Trx)
    {
      StringBuilder _sql_sb;

      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("UPDATE   ACCOUNTS ");
      _sql_sb.AppendLine("   SET   AC_LAST_ACTIVITY  = GETDATE() ");
      _sql_sb.AppendLine(" WHERE   AC_ACCOUNT_ID  = @pAccountId ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // True only when exactly one row changed; no matching account gives false.
          return (_sql_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch
      {
      }

      // Any exception is swallowed and gives false, so callers can't tell a missing account from a
      // database error.
      return false;
    }

    /// <summary>
    /// Lowers the account's initial cash-in by AmountToSub, never below zero.
    /// </summary>
    public static Boolean Trx_SetInitialCashIn(Int64 AccountId, Decimal AmountToSub, SqlTransaction Trx)
    {
      StringBuilder _sql_sb;

      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("UPDATE   ACCOUNTS ");
      // Worked values: 50 - 20 sets 30, 50 - 80 is clamped to 0; a negative AmountToSub raises the
      // value.
      _sql_sb.AppendLine("   SET   AC_INITIAL_CASH_IN  = case WHen AC_INITIAL_CASH_IN - @pSubAmount < 0 THEN 0 ELSE AC_INITIAL_CASH_IN - @pSubAmount END ");
      _sql_sb.AppendLine(" WHERE   AC_ACCOUNT_ID  = @pAccountId ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pSubAmount", SqlDbType.Money).Value = AmountToSub;

          // True only when exactly one row changed; exceptions are swallowed below and give false.
          return (_sql_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch
      {
      }

      return false;
    }

    /// <summary>
    /// Block account
    /// </summary>
    /// <param Name="AccountId">Account Identifier</param>
    /// <param Name="BlockReason">Reason for block</param>
    /// <param Name="SqlTrx">SQL published transaction</param>
    public static Boolean Trx_SetAccountBlocked(Int64 AccountId, AccountBlockReason BlockReason, SqlTransaction SqlTrx)
    {
      // Unlike the helpers above, this one has no try, so database exceptions reach the caller.
      StringBuilder _sql_sb;

      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("UPDATE   ACCOUNTS ");
      _sql_sb.AppendLine("   SET   AC_BLOCKED      = 1 ");
      // The new reason is OR-ed into the stored one after dbo.BlockReason_ToNewEnumerate converts
      // it, so earlier reason bits are kept; the description is cleared.
      _sql_sb.AppendLine("       , AC_BLOCK_REASON = dbo.BlockReason_ToNewEnumerate(AC_BLOCK_REASON) | @pBlockReason ");
      _sql_sb.AppendLine("       , AC_BLOCK_DESCRIPTION = NULL");
      _sql_sb.AppendLine(" WHERE   AC_ACCOUNT_ID   = @pAccountId ");
      // Virtual cashier and virtual terminal accounts are never blocked; for them the update
      // touches no row.
      _sql_sb.AppendLine("   AND   AC_TYPE NOT IN (@pAccountVirtualCashier, @pAccountVirtualTerminal) ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pBlockReason", SqlDbType.Int).Value = BlockReason;
        _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
        _sql_cmd.Parameters.Add("@pAccountVirtualCashier", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_CASHIER;
        _sql_cmd.Parameters.Add("@pAccountVirtualTerminal", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_TERMINAL;

        // Returns true for zero or one changed row, so a missing or virtual account still gives
        // true.
        return (_sql_cmd.ExecuteNonQuery() <= 1);
      }
    }
  } // MultiPromos

} // WELVOLIA.CommonA

/*
 * Loads a cashier's full view of one account into a CardData object, using the caller's SQL
 * transaction. DB_CardGetAllData first resets the object's fields to defaults. It then builds one
 * ACCOUNTS query and copies the single row into the object. The query's columns depend on whether
 * the installation is a multisite center (MultiSite.IsCenter) and on the terminal-draw, promo-game
 * and hotel settings. Afterwards it fills in credit line, visit, promotion, cancellable-operation,
 * devolution and personal data, resolves the logged-in terminal's name and type, and reads the
 * current or last play session. CheckVirtualAmounts separately tells whether a virtual cashier or
 * terminal account still holds a positive balance.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;
  using WELVOLIA.Common.CreditLines;
  using WELVOLIA.Common.Entrances;
  using WELVOLIA.Common.TITO;
  using WELVOLIA.CommonA;
  using Bralavia.Constants.Legacy;
  using Bralavia.Database;
  using Bralavia.Logger;
  using Bralavia.Logger.PerformanceLog;
  using Bralavia.Logger.PerformanceLog.Attributes;
  using Bralavia.CommonExtended;

  public partial class CardData : ICloneable
  {
    /// <summary> 
    /// Gets All Cashier AccountData (Account data, Personal Card Data) 
    /// </summary> 
    [PerformanceStatisticAttribute("DB_CardGetAllData")]
    public static Boolean DB_CardGetAllData(Int64 AccountId, CardData CardInfo, Boolean GetAllData, SqlTransaction SqlTrx)
    {
      // _ret starts true and is changed only by the track data conversion. It decides the value
      // returned from the outer catch.
      Boolean _ret;
      _ret = true;
      // Read once from the MultiSite.IsCenter general parameter. It decides both the shape of the
      // query and which follow-up steps run.
      Boolean _isCenter;

      CreditLines.CreditLine _creditLine;
      // Created up front and filled from the credit line read later, even when no account row is
      // found.
      _creditLine = new CreditLines.CreditLine();

      // The whole method runs inside a meter labelled DB_CardGetAllData, and nested meters label
      // its sections.
      using (PerformanceMeter _perf_DB_CardGetAllData = new PerformanceMeter("DB_CardGetAllData"))
      {
        // Every field is reset before the query, so a missing account row or empty track data
        // leaves these defaults rather than data from an earlier call. Both validity dates default
        // to the current database time.
        CardInfo.AccountId = AccountId;

        // Holder fields
        CardInfo.PlayerTracking.HolderName = "";
        // AccountFields
        CardInfo.Blocked = false;
        CardInfo.BlockReason = AccountBlockReason.NONE;
        CardInfo.BlockDescription = "";
        CardInfo.NotValidBefore = WGDB.Now;
        CardInfo.NotValidAfter = WGDB.Now;
        CardInfo.CurrentBalance = 0;
        CardInfo.TrackData = "";
        CardInfo.MaxDevolution = 0;
        CardInfo.Deposit = 0;
        CardInfo.CardPaid = false;
        CardInfo.Cancellable = new CancellableData();
        CardInfo.NonRedeemableWonLock = 0;
        CardInfo.LockPercentage = "0%";
        CardInfo.LockBalance = 0;
        CardInfo.IsSiteJackpotWinner = false;
        CardInfo.Timestamp = 0;
        CardInfo.PointsStatus = ACCOUNT_POINTS_STATUS.END;
        CardInfo.IsLoggedIn = false;
        CardInfo.LoggedInTerminalId = 0;
        CardInfo.LoggedInTerminalName = "";
        CardInfo.LoggedInTerminalProvider = "";
        CardInfo.LoggedInTerminalType = TerminalTypes.UNKNOWN;
        CardInfo.IsLocked = false;
        CardInfo.AccountBalance = MultiPromos.AccountBalance.Zero;
        // ModeReserved is cleared here. The real flag is set from AC_MODE_RESERVED once the row is
        // read.
        CardInfo.AccountBalance.ModeReserved = false;
        CardInfo.CardReplacementCount = 0;

        // Session and terminal ids stay local until the row is read. Afterwards they choose the
        // logged-in terminal and which play session to load, with 0 meaning none.
        Int64 _current_play_session_id;
        Int64 _last_play_session_id;
        Int32 _company_a_promotion_current_terminal_id;
        Int32 _company_a_promotion_last_terminal_id;

        _current_play_session_id = 0;
        _last_play_session_id = 0;
        _company_a_promotion_current_terminal_id = 0;
        _company_a_promotion_last_terminal_id = 0;

        try
        {
          // Read inside the outer try, so a failure here is logged by the outer catch.
          _isCenter = GeneralParam.GetBoolean("MultiSite", "IsCenter", false);

          using (PerformanceMeter _perf_GetTrackDataC2Go = new PerformanceMeter("GetTrackDataC2Go"))
          {
            // With open/close loop enabled, TrackData is preloaded from the C2Go lookup. The
            // recycled-card check below inspects this preloaded value, so this call must come
            // before the row is read.
            if (Misc.IsOpenCloseLoopEnabled())
            {
              GetTrackDataC2Go(AccountId, out CardInfo.TrackData, SqlTrx);
            }
          }

          StringBuilder _sb;
          using (PerformanceMeter _perf_BuildSQLSentence = new PerformanceMeter("BuildSQLSentence"))
          {
            _sb = new StringBuilder();
            // ISNULL turns missing text columns into empty strings. Columns left nullable are
            // detected later through an empty ToString(), because DBNull converts to an empty
            // string.
            _sb.AppendLine("SELECT   ISNULL(AC_TRACK_DATA, '') as AC_TRACK_DATA");
            _sb.AppendLine("       , ISNULL(AC_HOLDER_NAME, '') as AC_HOLDER_NAME");
            _sb.AppendLine("       , AC_BLOCKED as AC_BLOCKED");
            _sb.AppendLine("       , AC_NOT_VALID_BEFORE as AC_NOT_VALID_BEFORE");
            _sb.AppendLine("       , AC_NOT_VALID_AFTER as AC_NOT_VALID_AFTER ");
            _sb.AppendLine("       , AC_BALANCE as AC_BALANCE");
            _sb.AppendLine("       , AC_INITIAL_CASH_IN as AC_INITIAL_CASH_IN ");
            _sb.AppendLine("       , AC_CURRENT_PLAY_SESSION_ID as AC_CURRENT_PLAY_SESSION_ID ");
            _sb.AppendLine("       , AC_LAST_PLAY_SESSION_ID as AC_LAST_PLAY_SESSION_ID ");
            _sb.AppendLine("       , AC_CURRENT_TERMINAL_ID as AC_CURRENT_TERMINAL_ID ");
            _sb.AppendLine("       , ISNULL(AC_CURRENT_TERMINAL_NAME, '') as AC_CURRENT_TERMINAL_NAME ");
            _sb.AppendLine("       , AC_LAST_TERMINAL_ID as AC_LAST_TERMINAL_ID ");
            _sb.AppendLine("       , ISNULL(AC_LAST_TERMINAL_NAME, '') as AC_LAST_TERMINAL_NAME ");
            _sb.AppendLine("       , AC_DEPOSIT as AC_DEPOSIT");
            // A center has no PLAY_SESSIONS join, so PS_LOCKED is a constant and AC_IS_WINUP is
            // not selected at all. The reader touches AC_IS_WINUP only on the non-center path.
            if (_isCenter)
            {
              _sb.AppendLine("       , 0  as PS_LOCKED ");
            }
            else
            {
              _sb.AppendLine("       , PS_LOCKED as PS_LOCKED ");
              _sb.AppendLine("       , ISNULL (AC_IS_WINUP, 0) as AC_IS_WINUP");
            }
            _sb.AppendLine("       , AC_CARD_PAID as AC_CARD_PAID ");
            _sb.AppendLine("       , AC_BLOCK_REASON as AC_BLOCK_REASON");
            // Casting to BIGINT makes the column arrive as a boxed Int64, which the direct (Int64)
            // cast used when reading requires.
            _sb.AppendLine("       , CAST (ISNULL(AC_TIMESTAMP, 0) AS BIGINT) as AC_TIMESTAMP ");
            _sb.AppendLine("       , AC_RE_BALANCE as AC_RE_BALANCE ");
            _sb.AppendLine("       , AC_PROMO_RE_BALANCE as AC_PROMO_RE_BALANCE ");
            _sb.AppendLine("       , AC_PROMO_NR_BALANCE as AC_PROMO_NR_BALANCE ");
            _sb.AppendLine("       , AC_POINTS_STATUS as AC_POINTS_STATUS");
            _sb.AppendLine("       , AC_BLOCK_DESCRIPTION as AC_BLOCK_DESCRIPTION ");
            _sb.AppendLine("       , AC_TYPE as AC_TYPE ");
            _sb.AppendLine("       , AC_HOLDER_BIRTH_DATE as AC_HOLDER_BIRTH_DATE ");
            // The holder document number is decrypted on the server by dbo.DecryptDocumentNumber,
            // from the account id, the id type and the stored value.
            _sb.AppendLine("       , dbo.DecryptDocumentNumber(AC_ACCOUNT_ID, AC_HOLDER_ID_TYPE, AC_HOLDER_ID) as AC_HOLDER_ID ");
            _sb.AppendLine("       , ISNULL(AC_CARD_REPLACEMENT_COUNT,0) as AC_CARD_REPLACEMENT_COUNT ");
            // The bucket ids are written into the SQL text as integer literals. Only the account
            // id goes through @p1.
            _sb.AppendLine("       , ISNULL (dbo.GetBucketValue(" + (Int32)Bralavia.Constants.Legacy.Buckets.BucketId.GiftRedeemable + ", @p1), 0) as BU_Credit_NR");
            _sb.AppendLine("       , ISNULL (dbo.GetBucketValue(" + (Int32)Bralavia.Constants.Legacy.Buckets.BucketId.RedemptionAvailable + ", @p1), 0) as BU_Credit_RE");
            if (_isCenter)
            {
              // On a center, the reserved, provision, rounding and contact columns are typed zero
              // constants. This lets the reading code use the same column names and casts on both
              // paths.
              _sb.AppendLine("     , CAST(0 AS DECIMAL) as AC_RE_RESERVED ");
              _sb.AppendLine("     , CAST(0 AS BIT)     as AC_MODE_RESERVED");
              _sb.AppendLine("     , CAST(0 AS DECIMAL) as TERMINAL_DRAW_PENDING_AMOUNT");
              _sb.AppendLine("     , CAST(0 AS DECIMAL) as AC_PROVISION");
              _sb.AppendLine("     , CAST(0 AS DECIMAL) as AC_SALES_CHIPS_ROUNDING_AMOUNT");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_METHOD_CONTACT");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_MAILING_ADDRESS");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_FISCAL_ADDRESS");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_BAD_ADDRESS1");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_BAD_ADDRESS2");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_BAD_ADDRESS3");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_NO_MAIL1");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_NO_MAIL2");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_NO_MAIL3");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_PREFERRED_METHOD");
              _sb.AppendLine("     , CAST(0 AS INTEGER) as AC_METHOD_CONTACT");
              _sb.AppendLine("     , dbo.GetSSN(@p1) AS AC_HOLDER_SSN ");
              _sb.AppendLine("     , ISNULL(AC_HOLDER_LEVEL, 0) AS AC_HOLDER_LEVEL");
              _sb.AppendLine("     , AC_CREATED as AC_CREATED ");
              // AC_HOTEL_ID is selected only when Features.Hotels is true. The reader checks the
              // same parameter before reading it, so both checks must agree.
              if (GeneralParam.GetBoolean("Features", "Hotels"))
              {
                _sb.AppendLine("     , AC_HOTEL_ID as AC_HOTEL_ID ");
              }
              _sb.AppendLine(" FROM  ACCOUNTS ");
            }
            else
            {
              // Non-center installations read the real reserve, provision, contact and referral
              // columns. They also join the account's current play session to get PS_LOCKED.
              _sb.AppendLine("     , ISNULL(AC_RE_RESERVED,0) as AC_RE_RESERVED ");
              _sb.AppendLine("     , AC_MODE_RESERVED  ");
              // When terminal draws are disabled, the pending amount is a constant zero and the
              // PENDING_DRAWS join below is not added.
              if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
              {
                _sb.AppendLine("     , ISNULL(PENDING_DRAWS.TERMINAL_DRAW_PENDING_AMOUNT, CAST(0 as DECIMAL)) as TERMINAL_DRAW_PENDING_AMOUNT");
              }
              else
              {
                _sb.AppendLine("     , CAST(0 as DECIMAL) as TERMINAL_DRAW_PENDING_AMOUNT");
              }
              _sb.AppendLine("     , AC_PROVISION as AC_PROVISION ");
              _sb.AppendLine("     , AC_SALES_CHIPS_ROUNDING_AMOUNT as AC_SALES_CHIPS_ROUNDING_AMOUNT ");
              _sb.AppendLine("     , ISNULL(AC_METHOD_CONTACT, 0) as AC_METHOD_CONTACT ");
              _sb.AppendLine("     , AC_MAILING_ADDRESS as AC_MAILING_ADDRESS");
              _sb.AppendLine("     , AC_FISCAL_ADDRESS as AC_FISCAL_ADDRESS ");
              _sb.AppendLine("     , ISNULL(AC_BAD_ADDRESS1, 0) as AC_BAD_ADDRESS1");
              _sb.AppendLine("     , ISNULL(AC_BAD_ADDRESS2,0) as AC_BAD_ADDRESS2 ");
              _sb.AppendLine("     , ISNULL(AC_BAD_ADDRESS3,0) as AC_BAD_ADDRESS3 ");
              _sb.AppendLine("     , ISNULL(AC_NO_MAIL1,0) as AC_NO_MAIL1 ");
              _sb.AppendLine("     , ISNULL(AC_NO_MAIL2,0) as AC_NO_MAIL2 ");
              _sb.AppendLine("     , ISNULL(AC_NO_MAIL3,0) as AC_NO_MAIL3 ");
              _sb.AppendLine("     , ISNULL(AC_PREFERRED_METHOD,0) as AC_PREFERRED_METHOD ");
              _sb.AppendLine("     , dbo.GetSSN(@p1) as AC_HOLDER_SSN ");
              _sb.AppendLine("     , ISNULL(AC_HOLDER_LEVEL, 0) AS AC_HOLDER_LEVEL");
              _sb.AppendLine("     , AC_CREATED as AC_CREATED ");
              _sb.AppendLine("     , AC_HOST_ASSIGNED_ID ");
              if (GeneralParam.GetBoolean ("Features", "Hotels"))
              {
                _sb.AppendLine("     , AC_HOTEL_ID as AC_HOTEL_ID ");
              }
              if (!_isCenter)
              {
                _sb.AppendLine("     , ISNULL(ACCOUNTS.AC_REFERRED_BY,'') AS AC_REFERRED_BY_ID");
                // The referrer's name comes from a correlated subquery on ACCOUNTS. An account
                // with no referrer gets an empty name.
                _sb.AppendLine("     , CASE WHEN ISNULL(ACCOUNTS.AC_REFERRED_BY,'') ='' then '' ELSE");
                _sb.AppendLine("     	(SELECT AC_HOLDER_NAME FROM ACCOUNTS AS REFERRED WHERE REFERRED.AC_ACCOUNT_ID=ACCOUNTS.AC_REFERRED_BY) END AS AC_REFERRED_BY_NAME");
              }
              // The LEFT OUTER JOIN keeps the account row when it has no current play session;
              // PS_LOCKED is then NULL.
              _sb.AppendLine(" FROM ACCOUNTS LEFT OUTER JOIN PLAY_SESSIONS ON AC_CURRENT_PLAY_SESSION_ID = PS_PLAY_SESSION_ID");

              if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
              {
                // Sums TDR_TOTAL_CASH_IN minus TDR_RE_BET over this account's recharges in
                // WAITING_EXECUTION status with game type 0. For example, pending rows of 100 - 30
                // and 50 - 0 give 120. The LEFT JOIN plus ISNULL above yield 0 when nothing is
                // pending.
                _sb.AppendLine(" LEFT JOIN (                                                                                  ");
                _sb.AppendLine("            SELECT    TDR_ACCOUNT_ID                                                          ");
                _sb.AppendLine("                   ,  SUM (TDR_TOTAL_CASH_IN - TDR_RE_BET) AS TERMINAL_DRAW_PENDING_AMOUNT    ");
                _sb.AppendLine("              FROM    TERMINAL_DRAWS_RECHARGES                                                ");
                _sb.AppendLine("             WHERE    TDR_ACCOUNT_ID = @p1                                                    ");
                _sb.AppendLine("               AND    TDR_STATUS     = @p2                                                    ");
                _sb.AppendLine("               AND    TDR_GAME_TYPE  = @pGameType                                             ");

                // When promo games are disabled, draws of the promo-game type are left out of the
                // sum.
                if (!WELVOLIA.CommonA.Misc.IsPromoGamesEnabled())
                {  // TERMINAL_DRAW = 1, PROMO_GAME = 2 
                  _sb.AppendLine("               AND    TRD_DRAW_TYPE <> @p3                                                    ");
                }
                _sb.AppendLine("          GROUP BY    TDR_ACCOUNT_ID                                                          ");
                _sb.AppendLine(" ) AS PENDING_DRAWS                                                                           ");
                _sb.AppendLine("                ON    PENDING_DRAWS.TDR_ACCOUNT_ID = AC_ACCOUNT_ID                            ");
              }
            }
            _sb.AppendLine(" WHERE AC_ACCOUNT_ID = @p1 ");
          }

          try
          {
            // All four parameters are added for every query variant. @p2, @pGameType and @p3 are
            // referenced only by the pending-draws subquery.
            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
              // @p1 feeds the WHERE clause and also GetBucketValue, GetSSN and the pending-draws
              // subquery.
              _sql_cmd.Parameters.Add("@p1", SqlDbType.BigInt, 8, "AC_ACCOUNT_ID").Value = AccountId;
              _sql_cmd.Parameters.Add("@p2", SqlDbType.Int).Value = (Int32)OperationStatus.WAITING_EXECUTION;
              _sql_cmd.Parameters.Add("@pGameType", SqlDbType.BigInt).Value = 0;     // game_type = 0 -> Terminal draw
              _sql_cmd.Parameters.Add("@p3", SqlDbType.Int).Value = (Int32)RequestResultType.PROMO_GAME;

              using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
              {
                using (PerformanceMeter _perf_Reading = new PerformanceMeter("ReadingData"))
                {
                  // At most one row is read. When the account does not exist, Read() is false and
                  // CardInfo keeps the defaults set above, while the method carries on and can
                  // still return true.
                  if (_reader.Read())
                  {
                    // A row with empty track data is skipped entirely, so none of its other
                    // columns are copied.
                    if (!String.IsNullOrEmpty(_reader["AC_TRACK_DATA"].ToString()))
                    {
                      String _track_data;
                      Int32 _track_data_type;

                      _track_data = _reader["AC_TRACK_DATA"].ToString();
                      _track_data_type = 0;

                      // Track data carrying the recycled flag is not split for a site id. SiteId
                      // comes from the Site.Identifier general parameter instead.
                      if (_track_data.Contains(RECYCLED_FLAG_TRACK_DATA))
                      {
                        // Card C2GO is not considered recycled
                        if (Misc.IsOpenCloseLoopEnabled() && Misc.IsCardC2Go(CardInfo.TrackData))
                        {
                          // The C2Go test uses CardInfo.TrackData as preloaded by
                          // GetTrackDataC2Go, not the column value. Such a card keeps that track
                          // data and is flagged as C2Go rather than recycled.
                          CardInfo.IsRecycled = false;
                          CardInfo.IsCardC2Go = true;
                        }
                        else
                        {
                          CardInfo.IsRecycled = true;
                          // Other recycled cards expose the RECYCLED_TRACK_DATA constant in place
                          // of their stored track data.
                          CardInfo.TrackData = RECYCLED_TRACK_DATA;
                        }
                        CardInfo.SiteId = GeneralParam.GetInt32("Site", "Identifier", 0);
                        _ret = true;
                      }
                      else
                      {
                        Int64 _external_id;

                        CardInfo.IsRecycled = false;
                        // The internal track data yields the site id; the external id output is
                        // discarded.
                        CardNumber.SplitInternalTrackData(_track_data, out CardInfo.SiteId, out _external_id);
                        // Converts the stored internal track data to its external form with type
                        // 0. A failure leaves _ret false and is only logged, and the rest of the
                        // row is still read.
                        _ret = CardNumber.TrackDataToExternal(out CardInfo.TrackData, _track_data, _track_data_type);

                        if (!_ret)
                        {
                          Log.Warning(String.Format("TrackData is incorrect for AccountId = {0}", AccountId));
                        }
                      }

                      CardInfo.PlayerTracking.HolderName = _reader["AC_HOLDER_NAME"].ToString();
                      CardInfo.PlayerTracking.CardLevel = Convert.ToInt16(_reader["AC_HOLDER_LEVEL"]);
                      CardInfo.Blocked = Convert.ToBoolean(_reader["AC_BLOCKED"]);
                      // NULL validity dates fall back to the current database time.
                      if (String.IsNullOrEmpty(_reader["AC_NOT_VALID_BEFORE"].ToString()))
                      {
                        CardInfo.NotValidBefore = WGDB.Now;
                      }
                      else
                      {
                        CardInfo.NotValidBefore = (DateTime)_reader["AC_NOT_VALID_BEFORE"];
                      }
                      if (String.IsNullOrEmpty(_reader["AC_NOT_VALID_AFTER"].ToString()))
                      {
                        CardInfo.NotValidAfter = WGDB.Now;
                      }
                      else
                      {
                        CardInfo.NotValidAfter = (DateTime)_reader["AC_NOT_VALID_AFTER"];
                      }
                      CardInfo.CurrentBalance = Convert.ToDecimal(_reader["AC_BALANCE"]);
                      CardInfo.MaxDevolution = Convert.ToDecimal(_reader["AC_INITIAL_CASH_IN"]);
                      // NULL session and terminal ids become 0. Non-null values are unboxed
                      // directly, so these columns must be bigint and int respectively.
                      if (String.IsNullOrEmpty(_reader["AC_CURRENT_PLAY_SESSION_ID"].ToString()))
                      {
                        _current_play_session_id = 0;
                      }
                      else
                      {
                        _current_play_session_id = (Int64)_reader["AC_CURRENT_PLAY_SESSION_ID"];
                      }
                      if (String.IsNullOrEmpty(_reader["AC_LAST_PLAY_SESSION_ID"].ToString()))
                      {
                        _last_play_session_id = 0;
                      }
                      else
                      {
                        _last_play_session_id = (Int64)_reader["AC_LAST_PLAY_SESSION_ID"];
                      }
                      if (String.IsNullOrEmpty(_reader["AC_CURRENT_TERMINAL_ID"].ToString()))
                      {
                        _company_a_promotion_current_terminal_id = 0;
                      }
                      else
                      {
                        _company_a_promotion_current_terminal_id = (Int32)_reader["AC_CURRENT_TERMINAL_ID"];
                      }
                      if (String.IsNullOrEmpty(_reader["AC_LAST_TERMINAL_ID"].ToString()))
                      {
                        _company_a_promotion_last_terminal_id = 0;
                      }
                      else
                      {
                        _company_a_promotion_last_terminal_id = (Int32)_reader["AC_LAST_TERMINAL_ID"];
                      }

                      CardInfo.Deposit = Convert.ToDecimal(_reader["AC_DEPOSIT"]);

                      // Only NULL versus non-NULL matters here. NULL, as when no play session row
                      // is joined, leaves IsLocked false, and any other PS_LOCKED value sets it
                      // true.
                      if (String.IsNullOrEmpty(_reader["PS_LOCKED"].ToString()))
                      {
                        CardInfo.IsLocked = false;
                      }
                      else
                      {
                        CardInfo.IsLocked = true;
                      }
                      CardInfo.CardPaid = Convert.ToBoolean(_reader["AC_CARD_PAID"]);

                      // These direct casts throw on a NULL column. The inner catch then logs the
                      // exception and the method returns false.
                      CardInfo.BlockReason = (AccountBlockReason)_reader["AC_BLOCK_REASON"];
                      CardInfo.Timestamp = (Int64)_reader["AC_TIMESTAMP"];

                      // The balance is built from the account's redeemable, promotional and
                      // reserved amounts, the reserve mode, the two bucket credits, the provision
                      // and the chip rounding amount. The last argument says whether chip sale
                      // rounding is enabled.
                      CardInfo.AccountBalance = new MultiPromos.AccountBalance((decimal)_reader["AC_RE_BALANCE"],
                                                                               (decimal)_reader["AC_PROMO_RE_BALANCE"],
                                                                               (decimal)_reader["AC_PROMO_NR_BALANCE"],
                                                                               (decimal)_reader["AC_RE_RESERVED"],
                                                                               Convert.ToBoolean(_reader["AC_MODE_RESERVED"]),
                                                                               (decimal)_reader["BU_Credit_NR"],
                                                                               (decimal)_reader["BU_Credit_RE"],
                                                                               (decimal)_reader["AC_PROVISION"],
                                                                               (decimal)_reader["AC_SALES_CHIPS_ROUNDING_AMOUNT"],
                                                                               GamingTableBusinessLogic.IsEnableRoundingSaleChips());

                      // Points status is INI when the column is NULL or equal to INI, and END for
                      // any other value.
                      if (String.IsNullOrEmpty(_reader["AC_POINTS_STATUS"].ToString()) || (int)_reader["AC_POINTS_STATUS"] == (int)ACCOUNT_POINTS_STATUS.INI)
                      {
                        CardInfo.PointsStatus = ACCOUNT_POINTS_STATUS.INI;
                      }
                      else
                      {
                        CardInfo.PointsStatus = ACCOUNT_POINTS_STATUS.END;
                      }

                      CardInfo.BlockDescription = (String.IsNullOrEmpty(_reader["AC_BLOCK_DESCRIPTION"].ToString()) ? "" : _reader["AC_BLOCK_DESCRIPTION"].ToString());
                      // A NULL AC_TYPE becomes account type 0. Only the virtual cashier and
                      // virtual terminal types mark the card as virtual.
                      var _account_type = (String.IsNullOrEmpty(_reader["AC_TYPE"].ToString()) ? 0 : (AccountType)_reader["AC_TYPE"]);
                      CardInfo.IsVirtualCard = (_account_type == AccountType.ACCOUNT_VIRTUAL_CASHIER || _account_type == AccountType.ACCOUNT_VIRTUAL_TERMINAL);
                      CardInfo.AccountType = _account_type;
                      // Both branches of the query guarantee these two columns are non-NULL ints,
                      // through ISNULL on sites and CAST(0 AS INTEGER) on centers.
                      CardInfo.PlayerTracking.AuthorizedMethodContact = (Int32)_reader["AC_METHOD_CONTACT"];
                      CardInfo.PlayerTracking.PreferredMethod = (Int32)_reader["AC_PREFERRED_METHOD"];
                      if (String.IsNullOrEmpty(_reader["AC_HOLDER_BIRTH_DATE"].ToString()))
                      {
                        // A NULL birth date is stored as DateTime.MinValue, and a NULL holder id
                        // as an empty string.
                        CardInfo.PlayerTracking.HolderBirthDate = DateTime.MinValue;
                      }
                      else
                      {
                        CardInfo.PlayerTracking.HolderBirthDate = (DateTime)_reader["AC_HOLDER_BIRTH_DATE"];
                      }
                      if (String.IsNullOrEmpty(_reader["AC_HOLDER_ID"].ToString()))
                      {
                        CardInfo.PlayerTracking.HolderId = String.Empty;
                      }
                      else
                      {
                        CardInfo.PlayerTracking.HolderId = _reader["AC_HOLDER_ID"].ToString();
                      }

                      CardInfo.CardReplacementCount = (int)_reader["AC_CARD_REPLACEMENT_COUNT"];

                      // Assigned again from the same column that was already passed to the
                      // constructor.
                      CardInfo.AccountBalance.ModeReserved = Convert.ToBoolean(_reader["AC_MODE_RESERVED"]);

                      // Must run after the AccountBalance is constructed, since construction
                      // replaces the whole object. The bucket credits are taken out of the promo
                      // balances; for example, PromoRedeemable 50 with BucketRECredit 20 ends at
                      // 30.
                      CardInfo.AccountBalance.PromoRedeemable -= CardInfo.AccountBalance.BucketRECredit;
                      CardInfo.AccountBalance.PromoNotRedeemable -= CardInfo.AccountBalance.BucketNRCredit;

                      CardInfo.PlayerTracking.MailingAddress = (Int32)_reader["AC_MAILING_ADDRESS"];
                      CardInfo.PlayerTracking.FiscalAddress = (Int32)_reader["AC_FISCAL_ADDRESS"];
                      // The bad-address and no-mail flags are ISNULL-wrapped on sites and zero
                      // constants on centers, so Convert.ToBoolean always gets a number.
                      CardInfo.PlayerTracking.BadAddress1 = Convert.ToBoolean(_reader["AC_BAD_ADDRESS1"]);
                      CardInfo.PlayerTracking.BadAddress2 = Convert.ToBoolean(_reader["AC_BAD_ADDRESS2"]);
                      CardInfo.PlayerTracking.BadAddress3 = Convert.ToBoolean(_reader["AC_BAD_ADDRESS3"]);
                      CardInfo.PlayerTracking.NoMail1 = Convert.ToBoolean(_reader["AC_NO_MAIL1"]);
                      CardInfo.PlayerTracking.NoMail2 = Convert.ToBoolean(_reader["AC_NO_MAIL2"]);
                      CardInfo.PlayerTracking.NoMail3 = Convert.ToBoolean(_reader["AC_NO_MAIL3"]);
                      CardInfo.PlayerTracking.AccountId = AccountId;
                      // The SSN comes from dbo.GetSSN evaluated for @p1 on both paths.
                      CardInfo.PlayerTracking.SSN = _reader["AC_HOLDER_SSN"].ToString();
                      CardInfo.PlayerTracking.CreationDate = (DateTime)_reader["AC_CREATED"];
                      
                      // Repeats the check made while building the query, since AC_HOTEL_ID is in
                      // the result only when this is true. A NULL hotel id becomes a null
                      // HolderHotelId.
                      if (GeneralParam.GetBoolean("Features", "Hotels"))
                      {
                        if (String.IsNullOrEmpty(_reader["AC_HOTEL_ID"].ToString()))
                        {
                          CardInfo.PlayerTracking.HolderHotelId = (int?)null;
                        }
                        else
                        {
                          CardInfo.PlayerTracking.HolderHotelId = int.Parse(_reader["AC_HOTEL_ID"].ToString());
                        }
                      }
                      
                      // The host id is read only on non-center installations, because only that
                      // query selects it. A NULL host id becomes 0.
                      if (!_isCenter)
                      {
                        if (String.IsNullOrEmpty(_reader["AC_HOST_ASSIGNED_ID"].ToString()))
                        {
                          CardInfo.PlayerTracking.HostID = 0;
                        }
                        else
                        {
                          CardInfo.PlayerTracking.HostID = (int)_reader["AC_HOST_ASSIGNED_ID"];
                        }
                      }
                      if (!_isCenter)
                      {
                        // ISNULL keeps the bigint type of AC_REFERRED_BY, so an account with no
                        // referrer reads 0 here.
                        CardInfo.PlayerTracking.ReferredById = long.Parse(_reader["AC_REFERRED_BY_ID"].ToString());
                        CardInfo.PlayerTracking.ReferredByName = _reader["AC_REFERRED_BY_NAME"].ToString();
                        // AC_IS_WINUP is read in this block because only the non-center query
                        // selects it.
                        CardInfo.PlayerTracking.IsWinUp = Convert.ToBoolean(_reader["AC_IS_WINUP"]);
                      }

                    } // if not null
                  }// if _read
                }// using performance
              }// using reader
            } // using sqlcomand

            using (PerformanceMeter _perf_getCreditLine = new PerformanceMeter("DB_GetByAccountId"))
            {
              // The credit line is read even when no account row was found; an error in the query
              // above is logged and the method returns false.
              _creditLine.DB_GetByAccountId(CardInfo.AccountId, SqlTrx);
              // The credit line is assigned only when this read completes; an exception here goes
              // to the catch below.
              CardInfo.CreditLineData = _creditLine;
            }

          }
          catch (Exception _ex)
          {
            // Any failure in the account query, the row reading or the credit line read is logged
            // and ends the method with false, before the follow-up steps run.
            Log.Exception(_ex);

            return false;
          }

          if (!_isCenter)
          {
            // Non-center installations register a visit on today's opening date, passed as an
            // eight-digit yyyyMMdd integer, and keep the boolean result in HasRegisteredVisit.
            CardInfo.HasRegisteredVisit = Entrance.CreateVisitAutomatic(CardInfo.AccountId, int.Parse(WELVOLIA.CommonA.Misc.TodayOpening().ToString("yyyyMMdd")), CardInfo.Operation);
          }

          // The cancellable totals and operation list are zeroed here, before
          // GetCancelableAccountOperations can fill them.
          CardInfo.Cancellable.TotalBalance = MultiPromos.AccountBalance.Zero;
          CardInfo.Cancellable.TotalOperationAmount = 0;
          CardInfo.Cancellable.TotalCashInTaxAmount = 0;
          CardInfo.Cancellable.Operations.Clear();

          if (!_isCenter)
          {
            // Promotion amounts are calculated on every non-center call. Cancellable operations
            // are loaded only when GetAllData is true.
            CalculatePromotionsAmount(AccountId, CardInfo, SqlTrx);

            if (GetAllData)
            {
              GetCancelableAccountOperations(AccountId, CardInfo, SqlTrx);
            }
          }

          // Get MaxDevolution Every time
          if (GetAllData && !TITO.Utils.IsTitoMode())
          {
            // The maximum devolution is recalculated starting from the AC_INITIAL_CASH_IN value
            // read above. This happens only when GetAllData is true and the system is not in TITO
            // mode.
            Accounts.GetMaxDevolution(AccountId, CardInfo.MaxDevolution, out CardInfo.MaxDevolution, SqlTrx);

            if (GamingTableBusinessLogic.IsGamingTablesEnabled() && FeatureChips.IsIntegratedChipAndCreditOperations(CardInfo.IsVirtualCard))
            {
              // A separate chips devolution is computed only when gaming tables are enabled and
              // chip and credit operations are integrated for this card type.
              Accounts.GetMaxDevolution(AccountId, CardInfo.MaxDevolutionForChips, true, out CardInfo.MaxDevolutionForChips, SqlTrx);
            }
          }

          // Personal data is read only for positive account ids.
          if (AccountId > 0)
          {
            DB_CardGetPersonalData(AccountId, CardInfo, SqlTrx);
          }

          // A current terminal marks the account as logged in there. Otherwise the last terminal
          // id is kept while IsLoggedIn stays false; for example, current 0 and last 12 give
          // LoggedInTerminalId 12 and IsLoggedIn false.
          if (_company_a_promotion_current_terminal_id > 0)
          {
            CardInfo.IsLoggedIn = true;
            CardInfo.LoggedInTerminalId = _company_a_promotion_current_terminal_id;
          }
          else if (_company_a_promotion_last_terminal_id > 0)
          {
            CardInfo.LoggedInTerminalId = _company_a_promotion_last_terminal_id;
          }

          //Check if it exists a terminal 
          if (!_isCenter)
          {
            // Errors in the terminal lookup are logged and ignored. The name, provider and type
            // then keep their defaults and the method does not fail.
            try
            {
              using (PerformanceMeter _perf_GetTerminalInfo = new PerformanceMeter("GetTerminalInfo"))
              {
                StringBuilder _sql_str;
                _sql_str = new StringBuilder();
                _sql_str.AppendLine("SELECT   TE_NAME ");
                _sql_str.AppendLine("       , TE_PROVIDER_ID ");
                _sql_str.AppendLine("       , TE_TERMINAL_TYPE ");
                _sql_str.AppendLine("  FROM   TERMINALS ");
                _sql_str.AppendLine(" WHERE   TE_TERMINAL_ID = @terminal_id ");

                using (var _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
                {
                  // Looks up whichever terminal id was chosen above, current or last, or 0 when
                  // neither was set.
                  _sql_cmd.Parameters.Add("@terminal_id", SqlDbType.Int, 8, "TE_TERMINAL_ID").Value = CardInfo.LoggedInTerminalId;
                  using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
                  {
                    // Fields are copied only when a row exists and its name is not NULL.
                    // TE_TERMINAL_TYPE is converted through its string form to an int and cast to
                    // TerminalTypes.
                    if (_sql_reader.Read() && !_sql_reader.IsDBNull(0))
                    {
                      CardInfo.LoggedInTerminalName = _sql_reader["TE_NAME"].ToString();
                      CardInfo.LoggedInTerminalProvider = _sql_reader["TE_PROVIDER_ID"].ToString();
                      var terminalTypeValue = Convert.ToInt32(_sql_reader["TE_TERMINAL_TYPE"].ToString()); 
                      CardInfo.LoggedInTerminalType = (TerminalTypes)terminalTypeValue;
                    }
                  }
                }
              }
            }
            catch (Exception _ex)
            {
              Log.Exception(_ex);
            }
          } //if(!is_center)

          // Falls back to the last play session when there is no current one. If both are 0,
          // CurrentPlaySession is not read and is left unchanged.
          if (_current_play_session_id == 0)
          {
            _current_play_session_id = _last_play_session_id;
          }

          if (_current_play_session_id != 0)
          {
            using (PerformanceMeter _perf_PlaySessionRead = new PerformanceMeter("PlaySession.Read"))
            {
              CardInfo.CurrentPlaySession = PlaySession.Read(_current_play_session_id, SqlTrx);
            }
          }

          // Reaching here returns true even when the track data conversion failed; that failure
          // was only logged.
          return true;
        }
        catch (Exception ex)
        {
          // Logs errors thrown outside the inner try, for example while reading general
          // parameters, in GetTrackDataC2Go or in the follow-up steps.
          Log.Exception(ex);
        }
        // Returns !_ret: false when the track data conversion succeeded or never ran, and true
        // when it had failed before the exception.
        return !_ret;
      }
    }

    /// <summary>
    /// Tells whether the account is a virtual cashier or virtual terminal account with a positive
    /// AC_BALANCE or AC_PROMO_BALANCE. It does this by counting matching rows inside the caller's
    /// transaction.
    /// </summary>
    private static Boolean CheckVirtualAmounts(Int64 accountId, SqlTransaction sqlTrx)
    {
      Boolean _return;
      StringBuilder _sb_call;
      Object _num;

      _return = false;

      _sb_call = new StringBuilder();
      _num = null;
      _sb_call.AppendLine("SELECT COUNT(*)                                                                                             ");
      _sb_call.AppendLine("FROM ACCOUNTS                                                                                               ");
      // The two virtual type values are formatted into the SQL text as integers; the account id is
      // passed as a parameter.
      _sb_call.AppendLine(String.Format("WHERE AC_TYPE IN({0}, {1})  ", (Int32)AccountType.ACCOUNT_VIRTUAL_CASHIER, (Int32)AccountType.ACCOUNT_VIRTUAL_TERMINAL));
      _sb_call.AppendLine("AND   AC_ACCOUNT_ID = @pAccountId                                                                          ");
      _sb_call.AppendLine("AND   (AC_BALANCE > 0 OR                                                                                    ");
      _sb_call.AppendLine("       AC_PROMO_BALANCE > 0)                                                                                ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb_call.ToString(), sqlTrx.Connection, sqlTrx))
      {
        _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
        _num = _sql_cmd.ExecuteScalar();
        // COUNT(*) comes back as an int, so it is unboxed as Int32. Any count above zero gives
        // true, and a null or DBNull result leaves false.
        if (_num != null && _num != DBNull.Value)
        {
          _return = ((int)_num > 0);
        }
      }
      return _return;

    }

  } // CardData
}

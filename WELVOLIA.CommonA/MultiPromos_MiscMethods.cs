/*
 * Applies one play session's played and won amounts to the account's promotion rows and to its
 * in-session totals, all inside the caller's SQL transaction. It first decides whether the
 * promotions need touching at all. If they do, it loads the account's ACCOUNT_PROMOTIONS rows for
 * the play session into InSessionParameters.AccountPromotion and calls the Play/Won/Spent helpers,
 * in an order chosen by the credit play mode; these helpers share state through the
 * InSessionParameters object, its deltas, balances and that DataTable. Modified rows are then
 * written back one at a time. Finally ACCOUNTS is updated and the new in-session played/won totals
 * are read back into InSessionParameters.Played and Won.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    /// <summary>
    /// Returns true when every step succeeds; otherwise it appends the reason to ErrorMsg and
    /// returns false, also for exceptions, which are caught below. It neither commits nor rolls
    /// back Trx, so that decision stays with the caller. AddInSession picks adding to versus
    /// overwriting the in-session balances, OnlyActivesSessions adds a status filter to the
    /// promotion read, and PlayModeNotRedeemableLastByMode suppresses the cash-in and ticket-in
    /// additions in PromotionalsFirst mode.
    /// </summary>
    public static Boolean Trx_UpdatePlayedAndWon(WELVOLIA.Common.MultiPromos.InSessionParameters InSessionParameters
                                               , StringBuilder ErrorMsg
                                               , Boolean AddInSession
                                               , Boolean OnlyActivesSessions
                                               , Boolean PlayModeNotRedeemableLastByMode
                                               , SqlTransaction Trx)
    {
      StringBuilder _sql_txt;
      Boolean _promotiosUpdated;
      // Snapshot of the promotion rows as loaded, used only as the "before" side of the summary
      // log.
      DataTable _promotions_before_update = new DataTable();
      DataRow[] _rows_to_update;
      ulong _system_mode;
      Boolean _is_site;
      Terminal.CreditsPlayMode _play_mode;

      // The return value of TryParse is ignored; on a missing or unparsable value _system_mode is
      // left at 0, so the code then treats the system as a site.
      ulong.TryParse(ReadGeneralParams("Site", "SystemMode", Trx), out _system_mode);
      _is_site = (_system_mode == 0);
      // Promotions are worked through only when something moved; zero played and zero won means
      // nothing to distribute.
      _promotiosUpdated = ((InSessionParameters.DeltaPlayed != 0) || (InSessionParameters.DeltaWon != 0));
      if (!_is_site)
      {
        // Outside site mode, incoming cash and promo tickets also force the promotion pass,
        // because they are added to the balances below before playing.
        _promotiosUpdated = _promotiosUpdated || (InSessionParameters.DeltaCashIn > 0)
                                              || (InSessionParameters.DeltaTicketPromoReIn > 0)
                                              || (InSessionParameters.DeltaTicketPromoNrIn > 0);
      }
      if (InSessionParameters.IsMico2)
      {
        // For IsMico2, balance found during the session also counts as movement.
        _promotiosUpdated = _promotiosUpdated || (InSessionParameters.DeltaBalanceFoundInSession.PromoNotRedeemable > 0)
                          || (InSessionParameters.DeltaBalanceFoundInSession.PromoRedeemable > 0);
      }

      try
      {
        _sql_txt = new StringBuilder();
        // PromosUpdated is also set when PlayedCount is 0, even though the promotion pass below
        // runs only on _promotiosUpdated; for example, zero deltas with PlayedCount 0 set the flag
        // but load no rows.
        InSessionParameters.PromosUpdated = _promotiosUpdated || (InSessionParameters.PlayedCount == 0);

        // Get Registries of PROMOTIONS
        if (_promotiosUpdated)
        {
          // Get CreditsPlayMode
          if (!Trx_GetCreditsPlayMode(out _play_mode, Trx))
          {
            // The mode lookup must succeed even for IsMico2, which then overrides the result.
            ErrorMsg.AppendLine("Trx_GetCreditsPlayMode failed.");

            return false;
          }

          if (InSessionParameters.IsMico2)
          {
            // IsMico2 always uses the PromotionalsFirst branch, whatever mode is configured.
            _play_mode = Terminal.CreditsPlayMode.PromotionalsFirst;
          }

          // The builder is reused for each statement, so it is cleared before each one.
          _sql_txt.Length = 0;
          _sql_txt.AppendLine("   SELECT   ACP_BALANCE                                                 ");
          _sql_txt.AppendLine("          , ACP_WITHHOLD                                                ");
          _sql_txt.AppendLine("          , ACP_WONLOCK                                                 ");
          _sql_txt.AppendLine("          , ACP_PLAYED                                                  ");
          _sql_txt.AppendLine("          , ACP_WON                                                     ");
          _sql_txt.AppendLine("          , ACP_LOCK_ENABLED                                            ");
          _sql_txt.AppendLine("          , ACP_TOTAL_PLAYED_WEIGHTED                                   ");
          _sql_txt.AppendLine("          , ACP_TOTAL_WON_WEIGHTED                                      ");
          _sql_txt.AppendLine("          , ACP_TOTAL_PLAYS                                             ");
          _sql_txt.AppendLine("          , ACP_REDEEMABLE_PLAYED                                       ");
          _sql_txt.AppendLine("          , ACP_LOCK_PERCENTAGE                                         ");
          _sql_txt.AppendLine("          , ACP_WEIGHTS_ID                                              ");
          _sql_txt.AppendLine("          , ACP_CREDIT_TYPE                                             ");
          _sql_txt.AppendLine("          , ACP_UNIQUE_ID                                               ");
          // The index hint ties this read to IX_acp_account_status.
          _sql_txt.AppendLine("     FROM   ACCOUNT_PROMOTIONS WITH (INDEX(IX_acp_account_status))      ");
          _sql_txt.AppendLine("    WHERE   ACP_ACCOUNT_ID      = @pAccountId                           ");
          // The status filter is optional here, but the UPDATE below always requires status 2, so
          // only rows with that status can ever be written back.
          if (OnlyActivesSessions)
          {
            _sql_txt.AppendLine("      AND   ACP_STATUS          = @pStatusActive                      ");
          }
          _sql_txt.AppendLine("      AND   ACP_PLAY_SESSION_ID = @pPlaySessionId                       ");
          // Rows are ordered by ACP_UNIQUE_ID; the summary log pairs the snapshot and the live
          // table by row index, which relies on Copy keeping this order.
          _sql_txt.AppendLine(" ORDER BY   ACP_UNIQUE_ID ASC                                           ");

          // A PlaySessionId of long.MinValue is sent as -1 in both this read and the later UPDATE,
          // so such a call matches rows stored with session -1.
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
          {
            // Fill parameters
            _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = InSessionParameters.PlaySessionId == long.MinValue ? -1 : InSessionParameters.PlaySessionId;
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = InSessionParameters.AccountId;
            if (OnlyActivesSessions)
            {
              // The same status value 2 is used by the UPDATE's @pStatusActive.
              _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = 2;
            }

            // A fresh table replaces whatever AccountPromotion held before, so the helpers only
            // ever see this session's rows.
            InSessionParameters.AccountPromotion = new DataTable();
            using (SqlDataReader _sql_da = _sql_cmd.ExecuteReader())
            {
              InSessionParameters.AccountPromotion.Load(_sql_da);
              // A boolean column that exists only in memory and defaults to false. The UPDATE maps
              // only named source columns, so this column is never written to the database.
              InSessionParameters.AccountPromotion.Columns.Add("PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED", Type.GetType("System.Boolean")).DefaultValue = false;

              // Copy is taken after Load and before any helper runs, so it holds the stored values
              // that the summary compares against.
              _promotions_before_update = InSessionParameters.AccountPromotion.Copy();
            }
          }

          // Diagnostic dump of the inputs before any balance is changed.
          AddLog("--------------------------------------------------");
          AddLog("--- Trx_UpdatePlayedAndWon.InSessionParameters ---");
          AddLog("--------------------------------------------------");
          AddLog(String.Format("IsMico2:                    {0}", InSessionParameters.IsMico2));
          AddLog(String.Format("PlayMode:                   {0}", _play_mode.ToString()));
          AddLog(String.Format("PlaySessionId:              {0}", InSessionParameters.PlaySessionId));
          AddLog(String.Format("TerminalId:                 {0}", InSessionParameters.TerminalId));
          AddLog("");
          AddLog(String.Format("PromoUpdated:               {0}", InSessionParameters.PromosUpdated));
          AddLog("");
          AddLog(String.Format("AccountId:                  {0}", InSessionParameters.AccountId));
          AddLog(String.Format("AccountPromotion.Count:     {0}", InSessionParameters.AccountPromotion.Rows.Count));
          AddLog(String.Format("Balance.Redeemable:         {0}", InSessionParameters.Balance.Redeemable));
          AddLog(String.Format("Balance.PromoNotRedeemable: {0}", InSessionParameters.Balance.PromoNotRedeemable));
          AddLog(String.Format("Balance.PromoRedeemable:    {0}", InSessionParameters.Balance.PromoRedeemable));
          AddLog(String.Format("Played.Redeemable:          {0}", InSessionParameters.Played.Redeemable));
          AddLog(String.Format("Played.PromoNotRedeemable:  {0}", InSessionParameters.Played.PromoNotRedeemable));
          AddLog(String.Format("Played.PromoRedeemable:     {0}", InSessionParameters.Played.PromoRedeemable));
          AddLog("");
          AddLog(String.Format("PlayedCount:                {0}", InSessionParameters.PlayedCount));
          AddLog(String.Format("DeltaPlayed:                {0}", InSessionParameters.DeltaPlayed));
          AddLog(String.Format("DeltaPlayedRe:              {0}", InSessionParameters.DeltaPlayedRe));
          AddLog(String.Format("DeltaPlayedNr:              {0}", InSessionParameters.DeltaPlayedNr));
          AddLog(String.Format("DeltaWon:                   {0}", InSessionParameters.DeltaWon));
          AddLog(String.Format("DeltaWonRe:                 {0}", InSessionParameters.DeltaWonRe));
          AddLog(String.Format("DeltaWonNr:                 {0}", InSessionParameters.DeltaWonNr));
          AddLog(String.Format("DeltaCashIn:                {0}", InSessionParameters.DeltaCashIn));
          AddLog(String.Format("DeltaTicketPromoReIn:       {0}", InSessionParameters.DeltaTicketPromoReIn));
          AddLog(String.Format("DeltaTicketPromoNrIn:       {0}", InSessionParameters.DeltaTicketPromoNrIn));
          AddLog("--------------------------------------------------");

  
          // Update promotions.
          
          switch (_play_mode)
          {
            // NotRedeemableLast: play the existing balance, replay a share of not-redeemable
            // credit, book winnings, then play what remains.
            case Terminal.CreditsPlayMode.NotRedeemableLast:

              decimal _delta_won;
              decimal _delta_played;
              decimal _nr_to_replay;

              Decimal _not_redeemable_ratio;

              // The not-redeemable share of the total balance, for example 25 NR of 100 total
              // gives 0.25; it stays 0 when either amount is 0, which also avoids dividing by
              // zero.
              _not_redeemable_ratio = 0;
              if (InSessionParameters.Balance.TotalBalance > 0 && InSessionParameters.Balance.TotalNotRedeemable > 0)
	            {
                _not_redeemable_ratio = InSessionParameters.Balance.TotalNotRedeemable / InSessionParameters.Balance.TotalBalance;
	            }

              // Outside site mode, the session's cash-in and ticket-in amounts are added to the
              // balances before anything is played from them.
              if (!_is_site)
              {
                if (InSessionParameters.DeltaCashIn > 0)
                {
                  AddLog(">0.1- Added CashIn to Redeemable Balance (Only PlayMode=0)");
                  InSessionParameters.Balance.Redeemable += InSessionParameters.DeltaCashIn;
                }
                if (InSessionParameters.DeltaTicketPromoReIn > 0)
                {
                  AddLog(">0.2- Added TicketPromoReIn to Promo Redeemable Balance (Only PlayMode=0)");
                  InSessionParameters.Balance.PromoRedeemable += InSessionParameters.DeltaTicketPromoReIn;
                }
                if (InSessionParameters.DeltaTicketPromoNrIn > 0)
                {
                  AddLog(">0.3- Added TicketPromoNrIn to Promo Not Redeemable Balance (Only PlayMode=0)");
                  InSessionParameters.Balance.PromoNotRedeemable += InSessionParameters.DeltaTicketPromoNrIn;
                }
              }

              // ---- 1.- PLAY the initial balance
              AddLog(">1.- PLAY the initial balance");
              // Step 1 consumes played credit in this order: the NR1 prize-only part, then the NR2
              // balance, then redeemable.
              PlayPromoPrizeOnly(ACCOUNT_PROMO_CREDIT_TYPE.NR1, InSessionParameters);
              PlayPromoNotRedeemableBalance(ACCOUNT_PROMO_CREDIT_TYPE.NR2, InSessionParameters);
              PlayRedeemable(InSessionParameters);

              // ---- 2.- When (NR present) Replay NR
              AddLog(">2.- When (NR present) Replay NR");
              // The NR played should always be less or equal than the minimum of Played and Won
              _nr_to_replay = Math.Max(0, Math.Min(InSessionParameters.DeltaPlayed, InSessionParameters.DeltaWon));
              // The replay amount is the smaller of played and won, clamped at 0 and scaled by the
              // NR share, rounded to cents away from zero. For example, played 40, won 30 and
              // ratio 0.25 give min 30, times 0.25 = 7.50.
              _nr_to_replay = Math.Round(_nr_to_replay * _not_redeemable_ratio, 2, MidpointRounding.AwayFromZero);
              if (_nr_to_replay > 0)
              {
                AddLog(String.Format("======> Trx_UpdatePlayedAndWon: Replay NR Present!"));

                // The deltas are split so the helpers see only the replay portion; the rest is
                // kept aside.
                _delta_played = InSessionParameters.DeltaPlayed - _nr_to_replay;
                _delta_won = InSessionParameters.DeltaWon - _nr_to_replay;

                InSessionParameters.DeltaPlayed = _nr_to_replay;
                InSessionParameters.DeltaWon = _nr_to_replay;
                // Win first, then play, so the replayed NR1 credit is won back before it is spent
                // again.
                WonPromoNotRedeemable(InSessionParameters, true);
                PlayPromoNotRedeemableBalance(ACCOUNT_PROMO_CREDIT_TYPE.NR1, InSessionParameters);
                // The set-aside remainder is added rather than assigned, so any part of the replay
                // portion the helpers leave in DeltaPlayed or DeltaWon is kept. With the example
                // above, 32.50 played and 22.50 won are restored.
                InSessionParameters.DeltaPlayed += _delta_played;
                InSessionParameters.DeltaWon += _delta_won;
                
                AddLog(String.Format("DeltaPlayed : {0}", InSessionParameters.DeltaPlayed));
                AddLog(String.Format("DeltaWon : {0}", InSessionParameters.DeltaWon));

                AddLog(String.Format("======> End: Replay NR "));
              }

              // ---- 3.- WON 
              AddLog(">3.- WON ");
              // Step 3 books the remaining winnings, not-redeemable first and then redeemable.
              WonPromoNotRedeemable(InSessionParameters, false);
              WonRedeemable(InSessionParameters);

              // ---- 4.- PLAY. PLAYED:   NR2 -> PromoRE -> RE -> NR1 
              AddLog(">4.- PLAY. PLAYED:   NR2 -> PromoRE -> RE -> NR1 ");
              // Step 4 plays what is still in DeltaPlayed, in the order NR1 prize-only, NR2,
              // redeemable, then the NR1 balance last.
              PlayPromoPrizeOnly(ACCOUNT_PROMO_CREDIT_TYPE.NR1, InSessionParameters);
              PlayPromoNotRedeemableBalance(ACCOUNT_PROMO_CREDIT_TYPE.NR2, InSessionParameters);
              PlayRedeemable(InSessionParameters);
              PlayPromoNotRedeemableBalance(ACCOUNT_PROMO_CREDIT_TYPE.NR1, InSessionParameters);

              break;

            // PromotionalsFirst: redeemable winnings are booked before any balance is added or
            // played.
            case Terminal.CreditsPlayMode.PromotionalsFirst:

              WonRedeemable(InSessionParameters);

              // When called with PlayModeNotRedeemableLastByMode, or in site mode, the cash-in and
              // ticket-in amounts are not added to the balances.
              if (!PlayModeNotRedeemableLastByMode && !_is_site)
              {
                if (InSessionParameters.DeltaCashIn > 0)
                {
                  AddLog(">0.1- Added CashIn to Redeemable Balance (Only PlayMode=0)");
                  InSessionParameters.Balance.Redeemable += InSessionParameters.DeltaCashIn;
                }
                if (InSessionParameters.DeltaTicketPromoReIn > 0)
                {
                  AddLog(">0.2- Added TicketPromoReIn to Promo Redeemable Balance (Only PlayMode=0)");
                  InSessionParameters.Balance.PromoRedeemable += InSessionParameters.DeltaTicketPromoReIn;
                }
                if (InSessionParameters.DeltaTicketPromoNrIn > 0)
                {
                  AddLog(">0.3- Added TicketPromoNrIn to Promo Not Redeemable Balance (Only PlayMode=0)");
                  InSessionParameters.Balance.PromoNotRedeemable += InSessionParameters.DeltaTicketPromoNrIn;
                }
              }

              // Promotional not-redeemable credit is played first, NR2 then NR1, and redeemable
              // only after both.
              PlayPromoNotRedeemableBalance(ACCOUNT_PROMO_CREDIT_TYPE.NR2, InSessionParameters);
              PlayPromoNotRedeemableBalance(ACCOUNT_PROMO_CREDIT_TYPE.NR1, InSessionParameters);
              PlayRedeemable(InSessionParameters);
              // For IsMico2 the leftover in-session promotional credit is consumed afterwards:
              // NR2, then NR1, then RE.
              if (InSessionParameters.IsMico2)
              {
                SpentRemainingInSessionPromoNR(ACCOUNT_PROMO_CREDIT_TYPE.NR2, InSessionParameters);
                SpentRemainingInSessionPromoNR(ACCOUNT_PROMO_CREDIT_TYPE.NR1, InSessionParameters);
                SpentRemainingInSessionPromoRE(ACCOUNT_PROMO_CREDIT_TYPE.RE, InSessionParameters);
              }
              break;

            // An unrecognised mode fails before any row or account is written, although
            // AccountPromotion has already been reloaded.
            default:
              ErrorMsg.AppendLine(String.Format("Unknown CreditPlayMode: {0}", _play_mode));
              return false;
          }

          // The helpers can leave the deltas negative; they are clamped to 0 because the account
          // UPDATE subtracts them from AC_IN_SESSION_PLAYED and AC_IN_SESSION_WON.
          InSessionParameters.DeltaPlayed = Math.Max(0, InSessionParameters.DeltaPlayed);
          InSessionParameters.DeltaWon = Math.Max(0, InSessionParameters.DeltaWon);

          // Both run after the play-mode branch, so they see the final state of the promotion
          // rows.
          UpdatePlayedCount(InSessionParameters);

          UpdateLockPercentage(InSessionParameters);

          AddLog("--------------------------------------------------");
          AddLog(String.Format("Trx_UpdatePlayedAndWon Summary [Promotions #: {0}]", InSessionParameters.AccountPromotion.Rows.Count));
          // Logs each row's before and after values side by side, matching rows by index.
          for (int _idx = 0; _idx < InSessionParameters.AccountPromotion.Rows.Count; _idx++)
          {
            AddLog(String.Format("AccountPromotion Index: {0}", (_idx + 1)));

            AddLog(String.Format("  - ACP_UNIQUE_ID:              {0}", _promotions_before_update.Rows[_idx]["ACP_UNIQUE_ID"]));
            AddLog(String.Format("  - ACP_LOCK_ENABLED:           {0}", _promotions_before_update.Rows[_idx]["ACP_LOCK_ENABLED"]));
            AddLog(String.Format("  - ACP_WEIGHTS_ID:             {0}", _promotions_before_update.Rows[_idx]["ACP_WEIGHTS_ID"]));
            AddLog(String.Format("  - ACP_CREDIT_TYPE:            {0}", _promotions_before_update.Rows[_idx]["ACP_CREDIT_TYPE"]));
            AddLog(" --");
            AddLog(String.Format("  - ACP_BALANCE:                {0} -> {1}", _promotions_before_update.Rows[_idx]["ACP_BALANCE"], InSessionParameters.AccountPromotion.Rows[_idx]["ACP_BALANCE"]));
            AddLog(String.Format("  - ACP_WONLOCK:                {0} -> {1}", _promotions_before_update.Rows[_idx]["ACP_WONLOCK"], InSessionParameters.AccountPromotion.Rows[_idx]["ACP_WONLOCK"]));
            AddLog(String.Format("  - ACP_WITHHOLD:               {0} -> {1}", _promotions_before_update.Rows[_idx]["ACP_WITHHOLD"], InSessionParameters.AccountPromotion.Rows[_idx]["ACP_WITHHOLD"]));
            AddLog(" --");
            AddLog(String.Format("  - ACP_PLAYED:                 {0} -> {1}", _promotions_before_update.Rows[_idx]["ACP_PLAYED"], InSessionParameters.AccountPromotion.Rows[_idx]["ACP_PLAYED"]));
            AddLog(String.Format("  - ACP_WON:                    {0} -> {1}", _promotions_before_update.Rows[_idx]["ACP_WON"], InSessionParameters.AccountPromotion.Rows[_idx]["ACP_WON"]));
            AddLog(String.Format("  - ACP_TOTAL_PLAYS:            {0} -> {1}", _promotions_before_update.Rows[_idx]["ACP_TOTAL_PLAYS"], InSessionParameters.AccountPromotion.Rows[_idx]["ACP_TOTAL_PLAYS"]));
            AddLog(String.Format("  - ACP_REDEEMABLE_PLAYED:      {0} -> {1}", _promotions_before_update.Rows[_idx]["ACP_REDEEMABLE_PLAYED"], InSessionParameters.AccountPromotion.Rows[_idx]["ACP_REDEEMABLE_PLAYED"]));
            AddLog(String.Format("  - ACP_LOCK_PERCENTAGE:        {0} -> {1}", _promotions_before_update.Rows[_idx]["ACP_LOCK_PERCENTAGE"], InSessionParameters.AccountPromotion.Rows[_idx]["ACP_LOCK_PERCENTAGE"]));
            AddLog(String.Format("  - ACP_TOTAL_PLAYED_WEIGHTED:  {0} -> {1}", _promotions_before_update.Rows[_idx]["ACP_TOTAL_PLAYED_WEIGHTED"], InSessionParameters.AccountPromotion.Rows[_idx]["ACP_TOTAL_PLAYED_WEIGHTED"]));
            AddLog(String.Format("  - ACP_TOTAL_WON_WEIGHTED:     {0} -> {1}", _promotions_before_update.Rows[_idx]["ACP_TOTAL_WON_WEIGHTED"], InSessionParameters.AccountPromotion.Rows[_idx]["ACP_TOTAL_WON_WEIGHTED"]));

            if (_idx < InSessionParameters.AccountPromotion.Rows.Count - 1)
            {
              AddLog("==================================================");
            }
          }
          AddLog("xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx");

          // Only rows the helpers actually changed are selected. Unchanged rows cost no UPDATE,
          // and when there are none the whole write-back is skipped.
          _rows_to_update = InSessionParameters.AccountPromotion.Select("", "", DataViewRowState.ModifiedCurrent);

          if (_rows_to_update.Length > 0)
          {
            _sql_txt.Length = 0;
            // Only balance, played/won, weighted totals, plays, redeemable played and lock
            // percentage are persisted; the other loaded columns are read-only here.
            _sql_txt.AppendLine("UPDATE   ACCOUNT_PROMOTIONS                                     ");
            _sql_txt.AppendLine("   SET   ACP_BALANCE                = @pBalance                 ");
            _sql_txt.AppendLine("       , ACP_WON                    = @pWon                     ");
            _sql_txt.AppendLine("       , ACP_PLAYED                 = @pPlayed                  ");
            _sql_txt.AppendLine("       , ACP_TOTAL_PLAYED_WEIGHTED  = @pTotalPlayedWeighted     ");
            _sql_txt.AppendLine("       , ACP_TOTAL_WON_WEIGHTED     = @pTotalWonWeighted        ");
            _sql_txt.AppendLine("       , ACP_TOTAL_PLAYS            = @pTotalPlays              ");
            _sql_txt.AppendLine("       , ACP_REDEEMABLE_PLAYED      = @pTotalREPlayed           ");
            _sql_txt.AppendLine("       , ACP_LOCK_PERCENTAGE        = @pLockPercentage          ");
            _sql_txt.AppendLine("  FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions))  ");
            // Besides the key, the WHERE clause repeats account, status 2 and play session, so a
            // row that no longer matches all four is not written.
            _sql_txt.AppendLine(" WHERE   ACP_UNIQUE_ID       = @pUniqueId                       ");
            _sql_txt.AppendLine("   AND   ACP_ACCOUNT_ID      = @pAccountId                      ");
            _sql_txt.AppendLine("   AND   ACP_STATUS          = @pStatusActive                   ");
            _sql_txt.AppendLine("   AND   ACP_PLAY_SESSION_ID = @pPlaySessionId                  ");

            using (SqlDataAdapter _da = new SqlDataAdapter())
            {
              _da.UpdateCommand = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx);
              _da.UpdateCommand.Parameters.Add("@pBalance", SqlDbType.Money).SourceColumn = "ACP_BALANCE";
              _da.UpdateCommand.Parameters.Add("@pWon", SqlDbType.Money).SourceColumn = "ACP_WON";
              _da.UpdateCommand.Parameters.Add("@pPlayed", SqlDbType.Money).SourceColumn = "ACP_PLAYED";
              _da.UpdateCommand.Parameters.Add("@pTotalPlayedWeighted", SqlDbType.Money).SourceColumn = "ACP_TOTAL_PLAYED_WEIGHTED";
              _da.UpdateCommand.Parameters.Add("@pTotalWonWeighted", SqlDbType.Money).SourceColumn = "ACP_TOTAL_WON_WEIGHTED";
              _da.UpdateCommand.Parameters.Add("@pTotalREPlayed", SqlDbType.Money).SourceColumn = "ACP_REDEEMABLE_PLAYED";
              // ACP_TOTAL_PLAYS is sent as Money, like the monetary columns.
              _da.UpdateCommand.Parameters.Add("@pTotalPlays", SqlDbType.Money).SourceColumn = "ACP_TOTAL_PLAYS";

              _da.UpdateCommand.Parameters.Add("@pLockPercentage", SqlDbType.Money).SourceColumn = "ACP_LOCK_PERCENTAGE";
              _da.UpdateCommand.Parameters.Add("@pUniqueId", SqlDbType.BigInt).SourceColumn = "ACP_UNIQUE_ID";

              // These three parameters have fixed values rather than source columns, so they are
              // the same for every row.
              _da.UpdateCommand.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = InSessionParameters.AccountId;
              _da.UpdateCommand.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = 2;
              _da.UpdateCommand.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = InSessionParameters.PlaySessionId == long.MinValue ? -1 : InSessionParameters.PlaySessionId; 

              // Do not update rows
              _da.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;

              // With a batch size of 1, each row is sent as its own command. ContinueUpdateOnError
              // makes the adapter record a failure on the row's RowError instead of throwing, so
              // every row is attempted and counted.
              _da.UpdateBatchSize = 1;
              _da.ContinueUpdateOnError = true;

              Int32 _num_updated_registries;

              // Update returns the number of rows affected. A row whose WHERE matches nothing
              // counts as a concurrency failure and is flagged on that row rather than raising an
              // exception.
              _num_updated_registries = _da.Update(_rows_to_update);

              // Any shortfall fails the whole call. The message lists every attempted row and
              // flags the ones with errors.
              if (_num_updated_registries != _rows_to_update.Length)
              {
                ErrorMsg.AppendLine(String.Format("Can't update account promotions. Updated {0} of {1}", _num_updated_registries, _rows_to_update.Length));
                foreach (DataRow _dr in _rows_to_update)
                {
                  ErrorMsg.AppendLine(String.Format("Promotion UniqueId: {0}, CreditType: {1}, Balance: {2}, Played: {3}, Won: {4}"
                                            , _dr["ACP_UNIQUE_ID"]
                                            , _dr["ACP_CREDIT_TYPE"]
                                            , _dr["ACP_BALANCE"]
                                            , _dr["ACP_PLAYED"]
                                            , _dr["ACP_WON"]
                                            ));
                  if (_dr.HasErrors)
                  {
                    ErrorMsg.AppendLine("Error: " + _dr.RowError);
                  }
                }
                ErrorMsg.AppendLine("Query.CommandText: " + _da.UpdateCommand.CommandText);
                // The parameter values shown are the ones left from the last row the adapter sent.
                foreach (SqlParameter _sql_param in _da.UpdateCommand.Parameters)
                {
                  ErrorMsg.AppendLine(String.Format("Parameter {0} = {1}", _sql_param.ParameterName, _sql_param.Value));

                }
                return false;
              }
            }
          }
        }

        if (InSessionParameters.IsMico2)
        {
          // IsMico2 replaces Balance with BalanceToAccount, so the account receives that balance
          // rather than the one the helpers worked on.
          InSessionParameters.Balance = InSessionParameters.BalanceToAccount;
        }

        // Update account

        _sql_txt.Length = 0;
        // A table variable collects the OUTPUT values, so the new totals can be returned only when
        // the update hits a row.
        _sql_txt.AppendLine("DECLARE @OutputTable TABLE ( AC_IN_SESSION_RE_PLAYED MONEY");
        _sql_txt.AppendLine("                           , AC_IN_SESSION_NR_PLAYED MONEY");
        _sql_txt.AppendLine("                           , AC_IN_SESSION_RE_WON    MONEY");
        _sql_txt.AppendLine("                           , AC_IN_SESSION_NR_WON    MONEY );");
        _sql_txt.AppendLine();
        _sql_txt.AppendLine(" UPDATE   ACCOUNTS ");
        // With AddInSession the three balances are increments; without it they overwrite the
        // stored values.
        if (AddInSession)
        {
          _sql_txt.AppendLine("    SET   AC_IN_SESSION_RE_BALANCE       = AC_IN_SESSION_RE_BALANCE       + @pInSessionReBalance      ");
          _sql_txt.AppendLine("        , AC_IN_SESSION_PROMO_RE_BALANCE = AC_IN_SESSION_PROMO_RE_BALANCE + @pInSessionPromoReBalance ");
          _sql_txt.AppendLine("        , AC_IN_SESSION_PROMO_NR_BALANCE = AC_IN_SESSION_PROMO_NR_BALANCE + @pInSessionPromoNrBalance ");
        }
        else
        {
          _sql_txt.AppendLine("    SET   AC_IN_SESSION_RE_BALANCE       = @pInSessionReBalance      ");
          _sql_txt.AppendLine("        , AC_IN_SESSION_PROMO_RE_BALANCE = @pInSessionPromoReBalance ");
          _sql_txt.AppendLine("        , AC_IN_SESSION_PROMO_NR_BALANCE = @pInSessionPromoNrBalance ");
        }
        // The split played/won counters accumulate, while the three totals below are reduced by
        // the final deltas and by DeltaPlayedCount.
        _sql_txt.AppendLine("        , AC_IN_SESSION_RE_PLAYED        = AC_IN_SESSION_RE_PLAYED    + @pInSessionRePlayed ");
        _sql_txt.AppendLine("        , AC_IN_SESSION_NR_PLAYED        = AC_IN_SESSION_NR_PLAYED    + @pInSessionNrPlayed ");
        _sql_txt.AppendLine("        , AC_IN_SESSION_RE_WON           = AC_IN_SESSION_RE_WON       + @pInSessionReWon ");
        _sql_txt.AppendLine("        , AC_IN_SESSION_NR_WON           = AC_IN_SESSION_NR_WON       + @pInSessionNrWon ");
        _sql_txt.AppendLine("        , AC_IN_SESSION_PLAYED           = AC_IN_SESSION_PLAYED       - @pInSessionPlayed ");
        _sql_txt.AppendLine("        , AC_IN_SESSION_WON              = AC_IN_SESSION_WON          - @pInSessionWon ");
        _sql_txt.AppendLine("        , AC_IN_SESSION_PLAYS_COUNT      = AC_IN_SESSION_PLAYS_COUNT  - @pInSessionPlayedCount ");
        _sql_txt.AppendLine(" OUTPUT   INSERTED.AC_IN_SESSION_RE_PLAYED  ");
        _sql_txt.AppendLine("        , INSERTED.AC_IN_SESSION_NR_PLAYED  ");
        _sql_txt.AppendLine("        , INSERTED.AC_IN_SESSION_RE_WON     ");
        _sql_txt.AppendLine("        , INSERTED.AC_IN_SESSION_NR_WON     ");
        _sql_txt.AppendLine("   INTO   @OutputTable ");
        _sql_txt.AppendLine("   FROM   ACCOUNTS ");
        _sql_txt.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId ");
        // Rows are returned only when exactly one account was updated; an unknown account id
        // yields no rows, which the Read check below reports as a failure.
        _sql_txt.AppendLine("IF ( @@ROWCOUNT = 1 )");
        _sql_txt.AppendLine("   SELECT * FROM @OutputTable");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = InSessionParameters.AccountId;
          _sql_cmd.Parameters.Add("@pInSessionReBalance", SqlDbType.Money).Value = InSessionParameters.Balance.Redeemable;
          _sql_cmd.Parameters.Add("@pInSessionPromoReBalance", SqlDbType.Money).Value = InSessionParameters.Balance.PromoRedeemable;
          _sql_cmd.Parameters.Add("@pInSessionPromoNrBalance", SqlDbType.Money).Value = InSessionParameters.Balance.PromoNotRedeemable;
          _sql_cmd.Parameters.Add("@pInSessionRePlayed", SqlDbType.Money).Value = InSessionParameters.DeltaPlayedRe;
          _sql_cmd.Parameters.Add("@pInSessionNrPlayed", SqlDbType.Money).Value = InSessionParameters.DeltaPlayedNr;
          _sql_cmd.Parameters.Add("@pInSessionReWon", SqlDbType.Money).Value = InSessionParameters.DeltaWonRe;
          _sql_cmd.Parameters.Add("@pInSessionNrWon", SqlDbType.Money).Value = InSessionParameters.DeltaWonNr;
          _sql_cmd.Parameters.Add("@pInSessionPlayed", SqlDbType.Money).Value = InSessionParameters.DeltaPlayed;
          // The play count is sent as Money, like the other parameters.
          _sql_cmd.Parameters.Add("@pInSessionPlayedCount", SqlDbType.Money).Value = InSessionParameters.DeltaPlayedCount;
          _sql_cmd.Parameters.Add("@pInSessionWon", SqlDbType.Money).Value = InSessionParameters.DeltaWon;
         
          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // No row means the account UPDATE matched nothing.
            if (!_sql_reader.Read())
            {
              ErrorMsg.AppendLine(String.Format("Can't update 'in session' account, Id: {0}", InSessionParameters.AccountId));

              return false;
            }

            // Played and Won are rebuilt from the account's new cumulative totals: the RE column
            // goes in the first argument, the NR column in the third, and the middle argument is
            // 0.
            InSessionParameters.Played = new WELVOLIA.Common.MultiPromos.AccountBalance(_sql_reader.GetDecimal(0), 0, _sql_reader.GetDecimal(1));
            InSessionParameters.Won = new WELVOLIA.Common.MultiPromos.AccountBalance(_sql_reader.GetDecimal(2), 0, _sql_reader.GetDecimal(3));
          }
        }

        // Success is reported only after both the promotion write-back and the account update have
        // gone through.
        return true;
      }
      catch (Exception _ex)
      {
        // Only the exception message is kept; the method then falls through to return false.
        ErrorMsg.AppendLine(_ex.Message);
      }

      return false; 
    }
  }
}

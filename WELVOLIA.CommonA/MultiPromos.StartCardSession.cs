/*
 * Opens a card play session at a terminal inside the caller's SqlTransaction. The main routine
 * works out the transfer mode from general params and the request, locks the account and reads its
 * initial balance, then works out how much not-redeemable credit comes from the account and how
 * much from buckets. It then gets or creates the play session and, for gaming-hall transfers,
 * moves the terminal link from the virtual account to the real one. Next it credits buckets,
 * deducts the playable balance from the account, records movements, converts currency and loads
 * the session. Every step shares the one transaction; any failure returns false with the reason in
 * StartSessionOutput.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Buckets.Application.Controllers.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Log = Bralavia.Logger.Log;
using BucketId = Bralavia.Constants.Legacy.Buckets.BucketId;
using AccountInfo = WELVOLIA.Common.MultiPromos.AccountInfo;
using AccountBalance = WELVOLIA.Common.MultiPromos.AccountBalance;
using StartSessionOutput = WELVOLIA.Common.MultiPromos.StartSessionOutput;
using InSessionBalanceIn = WELVOLIA.Common.MultiPromos.InSessionBalanceIn;


namespace WELVOLIA.CommonA
{

  public static partial class MultiPromos
  {

    /// <summary>
    /// Returns true only when every step succeeds. Output carries the session id, balances and
    /// points on success, or an error text on any failure. All reads and writes run on Trx, so the
    /// caller decides whether to commit or roll back after a false result.
    /// </summary>
    private static Boolean Trx_OnStartCardSession(AccountInfo Account,
                                                  Int64 TransactionId,
                                                  Int32 TerminalId,
                                                  TerminalTypes TerminalType,
                                                  String TerminalName,
                                                  Boolean TITOMode,
                                                  StartSessionTransferMode TransferMode,
                                                  AccountBalance BalanceToTransfer,
                                                  Boolean TransferWithBuckets,
                                                  String VendorId,
                                                  out StartSessionOutput Output,
                                                  SqlTransaction Trx)
    {
      Int64 _play_session_id;
      AccountBalance _initial_balance;
      AccountBalance _final_balance;
      AccountBalance _playable_balance;
      AccountMovementsTable _acc_mov_table;
      AccountBalance _total_to_gm;
      InSessionAction _current_action;
      Decimal _points;
      Boolean _new_session;
      Int64 _current_session_id;
      AccountBalance _cancellable_balance;
      AccountBalance _cancellable_balance_fin;
      AccountBalance _base_redeemable_cancellable;
      Int64 _account_id;
      Int64 _ps_account_id;
      AccountInfo _au;
      Decimal _bucket_re_available;
      Decimal _bucket_nr_available;
      FlagBucketId _flag_bucketId;
      AccountBalance _exchanged_balance;
      Boolean _gamingHall_Transfer;
      Int64 _virtual_account_id;
      String _error_str;
      Decimal _sum_bucket_nr;
      Decimal _sum_bucket_nr_add;
      _error_str = string.Empty;
      _sum_bucket_nr = 0;
      _sum_bucket_nr_add = 0;
      _flag_bucketId = FlagBucketId.None;
      // Output starts in the error state, so every early return reports StartSessionStatus.Error;
      // only the SetSuccess call near the end changes it.
      Output = new StartSessionOutput();
      Output.SetError(StartSessionStatus.Error, "");
      _account_id = Account.AccountId;
      // Captured from the passed-in Account before any database update; the gaming-hall branches
      // later use this to choose the session owner and the link check.
      PlaySessionStatus _session_status = Account.CurrentPlaySessionStatus;
      try
      {
        Boolean _buckets;
        Boolean _tito_in_site;
        Boolean _tito_in_ticket;
        Boolean _with_buckets;
        Boolean _site_multisite_member;
        Boolean _is_gamingHall_mode;
        Boolean _Trx_is_Client;
        Boolean _transfer_gamingHall_to_client;
        Boolean _show_accounts_screen;
        _tito_in_site = false;
        _with_buckets = false;
        _is_gamingHall_mode = false;
        _gamingHall_Transfer = false;
        _tito_in_ticket = TITOMode;
        // True only when the Site/SystemMode general param reads exactly "4"; any other value,
        // including empty, leaves multisite handling off.
        _site_multisite_member = ReadGeneralParams("Site", "SystemMode", Trx).Equals("4");
        _Trx_is_Client = Account.AcType == AccountType.ACCOUNT_WIN;
        // Set for a credit transfer whose account is not ACCOUNT_WIN. It feeds both the
        // gaming-hall decision and the link check further down.
        _transfer_gamingHall_to_client = (TransferMode == StartSessionTransferMode.TransferCredit && !_Trx_is_Client);

        if (_tito_in_ticket)
        {
          // Site TITO applies for SiteGM2SiteTITO, or for TransferCredit when the requested total
          // is non-zero; a TransferCredit of 0 stays plain ticket mode.
          _tito_in_site = (TransferMode == StartSessionTransferMode.SiteGM2SiteTITO || (TransferMode == StartSessionTransferMode.TransferCredit && BalanceToTransfer.TotalBalance != 0));

          _show_accounts_screen = false;
          // The "1" test turns the param into the literal "true" or "false", so TryParse always
          // succeeds and any value other than "1" gives false.
          Boolean.TryParse(
                 ReadGeneralParams("GamingHall", "ShowAccountsScreen", Trx) == "1" ? "true" : "false"
               , out _show_accounts_screen);

          _is_gamingHall_mode = IsGamingHallModeEnabled(Trx);

          // A gaming-hall transfer needs both a matching mode (BasicGM2SiteTITO, or credit to a
          // non-client account) and a matching site (multisite member, or gaming-hall mode with
          // the accounts screen shown).
          _gamingHall_Transfer = ((TransferMode == StartSessionTransferMode.BasicGM2SiteTITO) || _transfer_gamingHall_to_client) && 
                                 (_site_multisite_member || (_is_gamingHall_mode && _show_accounts_screen));   //  GamingHall to Site        

          // Clearing the ticket flag sends these cases down the non-ticket path.
          // Account-in-session reset then depends only on a new session, and
          // Trx_UpdateAccountInSession runs at the end.
          if (_gamingHall_Transfer || (_site_multisite_member && _tito_in_site))
          {
            _tito_in_ticket = false;
          }
        }
        else
        {
          // TransferWithBuckets is honoured only outside TITO mode; in TITO mode _with_buckets
          // stays false.
          _with_buckets = TransferWithBuckets;
        }

        // Either site TITO or an explicit bucket transfer turns on the bucket-credit block below.
        _buckets = _tito_in_site || _with_buckets;

        if (_tito_in_site)
        {
          // Site TITO sets only the RE flag, while a bucket transfer adds NRCredit as well. With
          // neither, the flag stays None for the lock call.
          _flag_bucketId |= FlagBucketId.RE;
        }
        if (_with_buckets)
        {
          _flag_bucketId |= FlagBucketId.RE;
          _flag_bucketId |= FlagBucketId.NRCredit;
        }


        _virtual_account_id = 0;

        // Get Currency ISO Code
        String _target_iso_code = ReadGeneralParams("RegionalOptions", "CurrencyISOCode", Trx);

        // Looks up the terminal by id. The terminal's own ISO code replaces the general-param
        // value read just above, and it becomes the target currency for the exchange step.
        using (SqlCommand _sql_cmd = new SqlCommand("SELECT TE_ISO_CODE, TE_VIRTUAL_ACCOUNT_ID FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId", Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.NVarChar, 50).Value = TerminalId;
          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              // A missing terminal row ends the start before any account is touched.
              Output.SetError(StartSessionStatus.Error, "Trx_UpdateAccountBalance Get terminal info failed");
              return false;
            }

            _target_iso_code = _sql_reader.GetString(0);
            // A NULL virtual account id becomes 0.
            _virtual_account_id = _sql_reader.IsDBNull(1) ? 0 : _sql_reader.GetInt64(1);
          }
        }

        //
        // GetPlaySessionId
        // 
        if (_tito_in_site && _Trx_is_Client)
        {
          // For a site-TITO client, the account to act on is not the caller's. It is the owner of
          // the play session currently Opened on this terminal, and it stays 0 when there is no
          // such session or the owner is NULL.
          _account_id = 0;
          StringBuilder _sql_sb = new StringBuilder();
          _sql_sb.AppendLine("    SELECT   PS_ACCOUNT_ID                   ");
          _sql_sb.AppendLine("           , AC_TYPE                         ");
          _sql_sb.AppendLine("      FROM   PLAY_SESSIONS                   ");
          _sql_sb.AppendLine(" LEFT JOIN   ACCOUNTS                        ");
          _sql_sb.AppendLine("        ON   AC_ACCOUNT_ID  = PS_ACCOUNT_ID  ");
          _sql_sb.AppendLine("     WHERE   PS_TERMINAL_ID = @pTerminalId   ");
          _sql_sb.AppendLine("       AND   PS_STATUS      = @pStatus       ");

          using (SqlCommand _cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = PlaySessionStatus.Opened;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              if (_reader.Read())
              {
                _account_id = _reader.IsDBNull(0) ? 0 : _reader.GetInt64(0);
                if (!_reader.IsDBNull(1)) _reader.GetInt32(1);
              }
            }
          }
        }


        //
        // LOCK ACCOUNT IN TRX
        //
        if (!Trx_UpdateAccountBalance(_account_id,
                                      String.Empty,
                                      AccountBalance.Zero,
                                      0,
                                      false,
                                      _flag_bucketId,
                                      out _au,
                                      Trx))
        {
          // The lock call passes a zero balance and zero points, so it changes no amounts. It
          // fills _au, whose final balance, points, session id and cancellable balance are read
          // next.
          Output.SetError(StartSessionStatus.Error, "Trx_UpdateAccountBalance LOCK account failed.");

          return false;
        }

        //
        // ACCOUNT Initial balance 
        //
        if (!Trx_GetInitialBalance(_au.FinalBalance,
                                   VendorId, 
                                   Trx,
                                   out _initial_balance))
        {
          // The initial balance is derived from the locked account's final balance and VendorId; a
          // failure stops the start before any amount is moved.
          Output.SetError(StartSessionStatus.Error, "Trx_GetAmountWithoutCents >> Get amount without cents (Redeemable) failed. ");
          return false;
        }

        // These starting values are overwritten by the outputs of the balance deduction further
        // down, so Output.Points reports the post-deduction figure.
        _points = _au.FinalPoints;
        _current_session_id = _au.CurrentPlaySessionId;
        _cancellable_balance = _au.CancellableBalance;

        // Calculate max bucket to transfer
        if (_with_buckets)
        {
          // On a bucket transfer, the full NR and RE bucket credits are available, with negative
          // values clamped to 0.
          _bucket_nr_available = Math.Max(0, _initial_balance.BucketNRCredit);
          _bucket_re_available = Math.Max(0, _initial_balance.BucketRECredit);
        }
        else
        {
          // Outside bucket transfers no RE bucket credit is moved; only the NR part is split
          // between account and bucket.
          _bucket_re_available = 0;

          Decimal _canTransferNotApplicable = 99999999.99M;

          // A requested PromoNotRedeemable equal to this marker value is replaced by the account's
          // whole PromoNotRedeemable before the split is computed.
          if (BalanceToTransfer.PromoNotRedeemable == _canTransferNotApplicable)
          {
            BalanceToTransfer.PromoNotRedeemable = _initial_balance.PromoNotRedeemable;
          }

          // NR transferible = Requested - AccountAmoun
          _bucket_nr_available = Math.Max(0,  BalanceToTransfer.PromoNotRedeemable - (Math.Max(0, _initial_balance.PromoNotRedeemable) - Math.Max(0, _initial_balance.BucketNRCredit)));

          // Out arguments map as total to _sum_bucket_nr, bucket part to _bucket_nr_available and
          // account part to _sum_bucket_nr_add. The account part is PromoNotRedeemable minus
          // BucketNRCredit, each clamped at 0. Example: request 60, PromoNotRedeemable 80,
          // BucketNRCredit 30 gives an account part of 50, so 10 comes from the bucket. A request
          // of 40 would take 0 from the bucket.
          if(!calculateMaxBalanceToTake(BalanceToTransfer.PromoNotRedeemable,
                                        Math.Max(0, _initial_balance.PromoNotRedeemable) - Math.Max(0, _initial_balance.BucketNRCredit),
                                        _initial_balance.BucketNRCredit,
                                        out _sum_bucket_nr,
                                        out _bucket_nr_available,
                                        out _sum_bucket_nr_add,
                                        out _error_str))
          {

            // Reached when the request exceeds the account part plus the bucket credit, for
            // example a request of 120 against 50 + 30. The error text packs the inputs and
            // partial results between pipe characters.
            Output.SetError(StartSessionStatus.Error, 
              String.Format("|{0}, {1}, {2}, ", TerminalId, TerminalType, _tito_in_ticket) +
              String.Format("{0}, {1}, ", TransferMode, BalanceToTransfer) +
              String.Format("{0},", BalanceToTransfer.PromoNotRedeemable) +
              String.Format("{0},", _initial_balance.PromoNotRedeemable) +
              String.Format("{0},", _sum_bucket_nr) +
              String.Format("{0},", _sum_bucket_nr_add) +
              String.Format("{0},", _bucket_nr_available) +
              String.Format("{0}|", _initial_balance.BucketNRCredit)
              );

            return false;
          }
        }

        // Truncates toward zero to whole cents, for example 12.349 becomes 12.34, so bucket
        // credits never exceed the amount computed.
        _bucket_nr_available = Math.Truncate(_bucket_nr_available * 100) / 100;
        _bucket_re_available = Math.Truncate(_bucket_re_available * 100) / 100;

        // For a credit transfer each initial component is capped at the requested amount. For
        // example, redeemable 100 with 40 requested becomes 40. This capped balance feeds the
        // playable-balance step, the movement record and Output.IniBalance.
        if (TransferMode == StartSessionTransferMode.TransferCredit)
        {
          _initial_balance.PromoNotRedeemable = Math.Min(_initial_balance.PromoNotRedeemable, BalanceToTransfer.PromoNotRedeemable);
          _initial_balance.PromoRedeemable = Math.Min(_initial_balance.PromoRedeemable, BalanceToTransfer.PromoRedeemable);
          _initial_balance.Redeemable = Math.Min(_initial_balance.Redeemable, BalanceToTransfer.Redeemable);
        }

        // By default the session belongs to the caller's account. In a gaming-hall transfer with
        // no session already Opened, it is opened under the terminal's virtual account instead.
        _ps_account_id = Account.AccountId;
        if (_gamingHall_Transfer)
        {
          if (_session_status != PlaySessionStatus.Opened)
          {
            _ps_account_id = _virtual_account_id;
          }
        }

        // Returns the session id and the InSessionAction that is later passed to
        // Trx_UpdateAccountInSession.
        if (!Trx_GetPlaySessionId(_ps_account_id,
                                  TerminalId,
                                  TerminalType,
                                  _tito_in_ticket,
                                  TransferMode,
                                  BalanceToTransfer,
                                  out _play_session_id,
                                  out _current_action,
                                  Trx))
        {
          Output.SetError(StartSessionStatus.Error, String.Format("|{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}|", _ps_account_id, TerminalId, TerminalType, _tito_in_ticket, TransferMode, BalanceToTransfer, _play_session_id, _current_action));
          // This second SetError call follows the detailed one and leaves the short message as the
          // reported error.
          Output.SetError(StartSessionStatus.Error, "Trx_GetPlaySessionId failed.");
          return false;
        }

        // The virtual account is unlinked from this terminal and session, then the real account is
        // linked. The link requires the account to be free (EnsureNotInSession true) except for
        // BasicGM2SiteTITO with a session already Opened, or a gaming-hall-to-client credit
        // transfer.
        if (_gamingHall_Transfer)
        {
            // Unlink actual cashless (if any)
            if (!Trx_UnlinkAccountTerminal(_virtual_account_id, TerminalId, _play_session_id, Trx))
            {
              Output.SetError(StartSessionStatus.Error, "Trx_UnlinkAccountTerminal failed.");
              // An unlink that matches no rows still returns true, so only an exception reaches
              // this branch.
              return false;
            }

            // Link cashless
            if (!Trx_LinkAccountTerminal(Account.AccountId,
                                        TerminalId,
                                        _play_session_id,
                                        (((TransferMode == StartSessionTransferMode.BasicGM2SiteTITO) && _session_status == PlaySessionStatus.Opened) || _transfer_gamingHall_to_client) ? false : true,
                                        Trx))
            {
              // With EnsureNotInSession set, this also fails when the account is already linked to
              // some terminal or session, because its update then changes no row.
              Output.SetError(StartSessionStatus.Error, "Trx_LinkAccountTerminal failed.");
              return false;
            }
        }

        // The controllers are built fresh on each call. Both NR and RE inserts run whenever bucket
        // handling is on, even when an amount is 0.
        if (_buckets)
        {
          IOperationsController _operations_controller;
          IInsertOperationsFactory _insert_operations_factory;
          IBucketsController _buckets_controller;
          InsertPromotionToAccountRequestDto _nr_request;
          InsertPromotionToAccountRequestDto _re_request;

          _operations_controller = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());
          _insert_operations_factory = new InsertOperationsFactory();
          _buckets_controller = new BucketsController(Log.GetLogger("WCP"), _operations_controller, _insert_operations_factory);

          //
          // NR Credit
          //
          _nr_request = WELVOLIA.Common.BucketsFactory.InsertPromotionToAccountFactory.Create(new InsertPromotionToAccountRequestDto()
                                                                                         {
                                                                                           AccountInfo = _au,
                                                                                           TerminalName = TerminalName,
                                                                                           TerminalType = TerminalType,
                                                                                           TerminalId = TerminalId,
                                                                                           BucketId = BucketId.RedemptionNotAvailable,
                                                                                           BucketCredit = _bucket_nr_available,
                                                                                           BucketCreditInitialValue = _initial_balance.BucketNRCredit
                                                                                         }, Trx);

          // The NR amount goes to the RedemptionNotAvailable bucket along with the bucket's
          // initial value; a failure stops the start before the RE insert.
          if (!_buckets_controller.BucketsBusinessLogic.InsertPromotionToAccount(_nr_request, Trx))
          {
            Output.SetError(StartSessionStatus.Error, String.Format("WELVOLIA.Common.Buckets.InsertPromotionToAccount failed. Account {0} NR Credit {1}.", _au.AccountId, _bucket_nr_available));
            return false;
          }

          //
          // RE Credit
          //
          _re_request = WELVOLIA.Common.BucketsFactory.InsertPromotionToAccountFactory.Create(new InsertPromotionToAccountRequestDto()
          {
            AccountInfo = _au,
            TerminalName = TerminalName,
            TerminalType = TerminalType,
            TerminalId = TerminalId,
            BucketId = BucketId.RedemptionAvailable,
            BucketCredit = _bucket_re_available,
            BucketCreditInitialValue = _initial_balance.BucketRECredit
          }, Trx);

          // The RE amount goes to the RedemptionAvailable bucket. It is 0 unless this is a bucket
          // transfer.
          if (!_buckets_controller.BucketsBusinessLogic.InsertPromotionToAccount(_re_request, Trx))
          {
            Output.SetError(StartSessionStatus.Error, String.Format("Buckets.InsertPromotionToAccount failed. Account {0} RE Credit {1}.", _au.AccountId, _bucket_re_available));
            return false;
          }
        }

        // In the site-TITO client path the session always counts as existing (_new_session false).
        // The playable balance comes from the account's active promotions.
        if (_tito_in_site && _Trx_is_Client)
        {
          DataTable _active_promotions;

          _new_session = false;

          if (!Trx_GetPlayableBalance(_account_id, (Int64)TerminalId, _play_session_id, TransactionId, _initial_balance, _tito_in_site, out _playable_balance, out _active_promotions, Trx))
          {
            Output.SetError(StartSessionStatus.Error, "Trx_GetPlayableBalance failed.");
            return false;
          }

          // Nothing playable is an error except for SiteGM2SiteTITO, which may start with an empty
          // balance.
          if (_playable_balance.TotalBalance <= 0 && TransferMode != StartSessionTransferMode.SiteGM2SiteTITO)
          {
            Output.SetError(StartSessionStatus.Error, "Without promotions to transfer: Balance ActivePromos = " + _playable_balance.TotalBalance + ", BalanceToTransfer = " + BalanceToTransfer.TotalBalance + ", TerminalId = " + TerminalId + ", AccountId = " + _account_id);
            return false;
          }

          // A mismatch between the promotion total and the requested total is only logged; the
          // promotion total is what gets moved.
          if (_playable_balance.TotalBalance != BalanceToTransfer.TotalBalance && TransferMode != StartSessionTransferMode.SiteGM2SiteTITO)
          {
            Log.Message("Balance from ActivePromos is different from BalanceToTransfer: Balance ActivePromos = " + _playable_balance.TotalBalance + ", BalanceToTransfer = " + BalanceToTransfer.TotalBalance + ", TerminalId = " + TerminalId + ", AccountId = " + _account_id);
          }

          // Multisite members skip the per-promotion balance update, and the account deduction
          // below still runs.
          if (!_site_multisite_member && !Trx_TITO_UpdateAccountPromotionBalance(_account_id, _playable_balance, TerminalId, _play_session_id, TransactionId, _active_promotions, Trx))
          {
            Output.SetError(StartSessionStatus.Error, "Trx_TitoUpdateAccountPromotionBalance failed.");
            return false;
          }

          // Marks the terminal's funds transfer as TRANSFERRING inside the same transaction.
          if (!TerminalFundsTransfer.DB_UpdateTerminalFundsTransferStatus(TerminalId, TerminalFundsTransfer.TRANSFER_STATUS.TRANSFERRING, Trx))
          {
            Output.SetError(StartSessionStatus.Error, "DB_UpdateTerminalFundsTransferStatus failed.");
            return false;
          }
        }
        else
        {
          // A new session means the locked account had no current play session id (0).
          _new_session = (_current_session_id == 0);

          //
          // Reset account in session
          //
          if (_new_session || _tito_in_ticket)
          {
            // The account's in-session state is reset for a new session or in ticket mode; the
            // cancellable, unallowable and withheld amounts it returns are not used here.
            decimal _cancellable;
            decimal _unallowable;
            AccountBalance _withhold_balance;
            if (!Trx_ResetAccountInSession(_account_id, 0, out _cancellable, out _unallowable, out _withhold_balance, Trx))
            {
              Output.SetError(StartSessionStatus.Error, "Trx_ResetAccountInSession failed.");
              return false;
            }
          }

          // This overload takes VendorId and returns only the playable balance, with no promotion
          // table.
          if (!Trx_GetPlayableBalance(_account_id, (Int64)TerminalId, _play_session_id, TransactionId, _initial_balance, VendorId, out _playable_balance, Trx))
          {
            Output.SetError(StartSessionStatus.Error, "Trx_GetPlayableBalance failed.");
            return false;
          }
        }

        // Promo components are truncated to whole cents before the deduction, so the account loses
        // the same amount the session receives. Redeemable is left as returned.
        _playable_balance.PromoRedeemable = Math.Truncate(_playable_balance.PromoRedeemable * 100) / 100;
        _playable_balance.PromoNotRedeemable = Math.Truncate(_playable_balance.PromoNotRedeemable * 100) / 100;

        //
        // Update Account balance
        //
        if (!Trx_UpdateAccountBalance(_account_id, 
                                      AccountBalance.Negate(_playable_balance, _playable_balance.GetOnlyReserved), 
                                      0,
                                      out _final_balance, 
                                      out _points, 
                                      out _current_session_id,
                                      out _cancellable_balance,
                                      Trx))
        {
          // The deduction passes the negated playable balance and zero points. Its outputs replace
          // _final_balance, _points, _current_session_id and _cancellable_balance.
          Output.SetError(StartSessionStatus.Error, "Trx_UpdateAccountBalance failed. PlayableBalance: " + _playable_balance.ToString());
          return false;
        }

        //
        // Insert movements
        //
        _acc_mov_table = new AccountMovementsTable(TerminalId, TerminalName, _play_session_id);
        // One TransferFrom movement records the initial total, the amount moved (playable total)
        // and the resulting final total.
        if (!_acc_mov_table.Add(0, _account_id, MovementType.TransferFrom, _initial_balance.TotalBalance, _playable_balance.TotalBalance, 0, _final_balance.TotalBalance))
        {
          Output.SetError(StartSessionStatus.Error, "AccountMovementsTable.Add(StartCardSession) failed.");
          return false;
        }

        // The movements are written only here, inside Trx.
        if (!_acc_mov_table.Save(Trx))
        {
          Output.SetError(StartSessionStatus.Error, "AccountMovementsTable.Save failed.");
          return false;
        }

        if (!Trx_SetActivity(_account_id, Trx))
        {
          Output.SetError(StartSessionStatus.Error, "Trx_SetActivity failed.");
          return false;
        }

        // Get Currency ISO Code
        String _from_iso_code = ReadGeneralParams("RegionalOptions", "CurrencyISOCode", Trx);

        // Converts from the site currency (general param) to the terminal's currency read earlier.
        // When the two codes are equal, no query runs and the amounts pass through unchanged.
        if (!Trx_GetExchange(_playable_balance, _from_iso_code, _target_iso_code, out _exchanged_balance, Trx))
        {
          Output.SetError(StartSessionStatus.Error, "PlaySessionId: " + _play_session_id + ", PlayableBalance: " + _playable_balance.ToString());
          return false;
        }

        // The session is loaded with the converted amounts, while the account movement above
        // records the unconverted ones.
        if (!Trx_BalanceToPlaySession(_new_session,
                                      _play_session_id,
                                      _exchanged_balance,
                                      _tito_in_ticket,
                                      _site_multisite_member,
                                      _gamingHall_Transfer,
                                      Trx))
        {
          Output.SetError(StartSessionStatus.Error, "Trx_BalanceToPlaySession failed: NewSession: " + _new_session + ", PlaySessionId: " + _play_session_id + ", PlayableBalance: " + _playable_balance.ToString());
          return false;
        }

        // In ticket mode no in-session update runs, so TotalToGMBalance is reported as an empty
        // balance.
        _total_to_gm = new AccountBalance();
        if (!_tito_in_ticket)
        {
          if (!Trx_UpdateAccountInSession(_current_action,
                                          _account_id,
                                          TransactionId,
                                          _playable_balance,
                                          InSessionBalanceIn.Zero,
                                          out _total_to_gm,
                                          out _cancellable_balance_fin,
                                          out _base_redeemable_cancellable,
                                          Trx))
          {
            Output.SetError(StartSessionStatus.Error, "Trx_UpdateAccountInSession failed. PlayableBalance: " + _playable_balance.ToString());
            return false;
          }
        }

        // IniBalance is the capped initial balance, and FinBalance and Points come from the
        // deduction step.
        Output.PlaySessionId = _play_session_id;
        Output.IsNewPlaySession = _new_session;
        Output.IniBalance = _initial_balance;
        Output.PlayableBalance = _playable_balance;
        Output.TotalToGMBalance = _total_to_gm;
        Output.FinBalance = _final_balance;
        Output.Points = _points;
        Output.SetSuccess();

        // Runs after SetSuccess. On failure the method returns false while Output still reports
        // success, so callers must check the return value.
        if (!InsertEventPlaySessionStatusChanged(TerminalId, _play_session_id, true, Trx))
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception, including a database error, ends here with its message as the error, and
        // the method returns false.
        Output.SetError(StartSessionStatus.Error, _ex.Message);
      }
      return false;
    } // Trx_OnStartCardSession
    
    /// <summary>
    /// Calculate balance available types
    /// </summary>
    /// <param name="RequestValueTotal"></param>
    /// <param name="AccountValueAvailable"></param>
    /// <param name="BucketValueAvailable"></param>
    /// <param name="RequestValidTotal"></param>
    /// <param name="RequestValidBucket"></param>
    /// <param name="RequestValidAccount"></param>
    /// <param name="Error"></param>
    /// <returns></returns>
    public static Boolean calculateMaxBalanceToTake(Decimal RequestValueTotal
                                   , Decimal AccountValueAvailable
                                   , Decimal BucketValueAvailable
                                   , out Decimal RequestValidTotal
                                   , out Decimal RequestValidBucket
                                   , out Decimal RequestValidAccount
                                   , out String Error)
    {
      // All outputs start at 0. On the "greater than available" failure they keep the partial
      // split computed before the check.
      Error = String.Empty;
      RequestValidTotal = 0;
      RequestValidBucket = 0;
      RequestValidAccount = 0;
      Decimal _request_value_total_original ;
      // The unclamped request is kept for the final comparison, since RequestValueTotal is clamped
      // next.
      _request_value_total_original = RequestValueTotal;

      try
      {
        // CHECK: Request < 0 it has to be 0 or positive value
        RequestValueTotal = Math.Max(0, RequestValueTotal);

        // CHECK:
        AccountValueAvailable = Math.Max(0, AccountValueAvailable);
        // Negative availabilities count as 0, so a negative bucket cannot offset the account part.
        BucketValueAvailable = Math.Max(0, BucketValueAvailable);

        // CHECK: Limit valid amount by the real transferrible
        RequestValidTotal = Math.Min(RequestValueTotal, AccountValueAvailable + BucketValueAvailable);

        // Remaining Amount to transfer after the apply 
        Decimal _value_balance = RequestValueTotal;

        // Available account amount used for the balance
        // If the account value is lowe than requested then it has to use it all and seek for buckets
        Decimal _value_account_available = Math.Min(AccountValueAvailable, RequestValueTotal);       
        // The account is drawn first. Example: request 50, account 30, bucket 40 takes 30 here and
        // leaves 20.
        RequestValidAccount = _value_account_available;
        _value_balance = _value_balance - _value_account_available;

        // Available Bucket amount
        Decimal _value_bucket_available = Math.Min(BucketValueAvailable, _value_balance);
        // The bucket covers what the account could not. In the example it gives 20 and leaves 0,
        // so the call succeeds with total 50.
        _value_balance = _value_balance - _value_bucket_available;
        RequestValidBucket = _value_bucket_available;

        // Fails when any amount remains uncovered. Example: request 80, account 30, bucket 40
        // leaves 10 and returns false with total 70, account 30 and bucket 40. A negative request
        // is clamped to 0 and succeeds with all zeros.
        if (_value_balance != 0 || (_request_value_total_original > _value_account_available + _value_bucket_available))
        {
          Error = "calculateMaxBalanceToTake: Requested value greater than available value";
          return false;
        }

        return true;
      }

      catch (Exception ex)
      {
        // Exception text is returned in Error and the method returns false.
        Error = "calculateMaxBalanceToTake: " + ex.Message.ToString();
      }

      return false;
    }

  
    /// <summary>
    /// Returns exchanged amount
    /// </summary>
    /// <param name="FromISO"></param>
    /// <param name="Amount"></param>
    /// <param name="ToISO"></param>
    /// <returns></returns>
    public static Boolean Trx_GetExchange(Decimal Amount, String FromISO, String ToISO, out Decimal Exchanged, SqlTransaction SqlTrx)
    {
      // Exchanged defaults to the input, so equal currency codes return it unchanged without a
      // query.
      Exchanged = Amount;
      if (FromISO.Equals(ToISO))
      {
        return true;
      }
      try
      {
        StringBuilder _sb = new StringBuilder();
        // Conversion is delegated to the database function dbo.ApplyExchange2, passing the amount
        // as Money and both ISO codes.
        _sb.AppendLine("   SELECT     dbo.ApplyExchange2(  @pAmount,   ");
        _sb.AppendLine("                                   @pFromIso,  ");
        _sb.AppendLine("                                   @pToIso     ");
        _sb.AppendLine("              )  AS Exchanged                  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Amount;
          _sql_cmd.Parameters.Add("@pFromIso", SqlDbType.NVarChar).Value = FromISO;
          _sql_cmd.Parameters.Add("@pToIso", SqlDbType.NVarChar).Value = ToISO;
          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              // The converted value is read by column name. A NULL result makes GetDecimal throw,
              // which the catch turns into false.
              Exchanged = _sql_reader.GetDecimal(_sql_reader.GetOrdinal("Exchanged"));

              return true;
            }
          }
        }
      }
      catch (Exception)
      {
        // On any failure Exchanged keeps the unconverted amount, so callers must rely on the
        // return value.
        return false;
      }

      return false;
    }

    /// <summary>
    /// Call common method for multi promo starting session 
    /// </summary>
    /// <param name="TransactionId"></param>
    /// <param name="Terminal"></param>
    /// <param name="Account"></param>
    /// <param name="TITOMode"></param>
    /// <param name="TransferMode"></param>
    /// <param name="BalanceToTransfer"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static StartSessionOutput Trx_CommonStartCardSession(Int64 TransactionId, Terminal.TerminalInfo Terminal, AccountInfo Account, Boolean TITOMode, StartSessionTransferMode TransferMode, AccountBalance BalanceToTransfer, Boolean TransferWithBuckets, SqlTransaction Trx)
    {
      // Forwards every argument and adds String.Empty as the vendor id.
      return Trx_CommonStartCardSession(TransactionId, Terminal, Account, TITOMode, TransferMode, BalanceToTransfer, TransferWithBuckets, String.Empty, Trx);
    }

    /// <summary>
    /// Returns exchanged balance
    /// </summary>
    /// <param name="Amount"></param>
    /// <param name="FromISO"></param>
    /// <param name="ToISO"></param>
    /// <param name="Exchanged"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean Trx_GetExchange(AccountBalance Amount, String FromISO, String ToISO, out AccountBalance Exchanged, SqlTransaction SqlTrx)
    {
      // Equal codes return the input balance with no queries run.
      Exchanged = Amount;
      if (FromISO.Equals(ToISO))
      {
        return true;
      }

      // Five components are converted one query each: Redeemable, PromoRedeemable,
      // PromoNotRedeemable, BucketNRCredit and BucketRECredit. The && chain stops at the first
      // failure and leaves later components unconverted.
      return Trx_GetExchange(Amount.Redeemable, FromISO, ToISO, out Exchanged.Redeemable, SqlTrx)
          && Trx_GetExchange(Amount.PromoRedeemable, FromISO, ToISO, out Exchanged.PromoRedeemable, SqlTrx)
          && Trx_GetExchange(Amount.PromoNotRedeemable, FromISO, ToISO, out Exchanged.PromoNotRedeemable, SqlTrx)
          && Trx_GetExchange(Amount.BucketNRCredit, FromISO, ToISO, out Exchanged.BucketNRCredit, SqlTrx)
          && Trx_GetExchange(Amount.BucketRECredit, FromISO, ToISO, out Exchanged.BucketRECredit, SqlTrx);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Common method to assign the account to the cashless & set the cashless
    //          as the account location.
    //
    //  PARAMS:
    //      - INPUT:
    //          - AccountId
    //          - TerminalId
    //          - PlaySessionId
    //          - SqlTrx
    //
    //      - OTPUT: None
    //
    // RETURNS:
    //      - True: Success.
    //        False: Error.
    //
    public static Boolean Trx_LinkAccountTerminal(Int64 AccountId, Int32 TerminalId, Int64 PlaySessionId, Boolean EnsureNotInSession, SqlTransaction Trx)
    {
      StringBuilder _sql_sb;
      // This flag is set only after both rows update, and it decides in the finally block whether
      // FoodAndBeverage is told.
      Boolean            _call_fb_procedure = false;

      try
      {
        _sql_sb = new StringBuilder();

        // Points the account at the terminal and session, taking the terminal name from TERMINALS.
        _sql_sb.AppendLine("UPDATE ACCOUNTS SET   AC_CURRENT_TERMINAL_ID     = @pTerminalId ");
        _sql_sb.AppendLine("                    , AC_CURRENT_TERMINAL_NAME   = (SELECT TE_NAME FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId) ");
        _sql_sb.AppendLine("                    , AC_CURRENT_PLAY_SESSION_ID = @pPlaySessionId ");
        _sql_sb.AppendLine("              WHERE   AC_ACCOUNT_ID              = @pAccountId ");

        // With this check the account row updates only when it has no current terminal, name or
        // session.
        if (EnsureNotInSession)
        {
          _sql_sb.AppendLine("                AND   AC_CURRENT_TERMINAL_ID     IS NULL ");
          _sql_sb.AppendLine("                AND   AC_CURRENT_TERMINAL_NAME   IS NULL ");
          _sql_sb.AppendLine("                AND   AC_CURRENT_PLAY_SESSION_ID IS NULL ");
        }

        _sql_sb.AppendLine(" ; ");

        // Points the terminal back at the account and session in the same batch.
        _sql_sb.AppendLine("UPDATE TERMINALS SET  TE_CURRENT_ACCOUNT_ID      = @pAccountId ");
        _sql_sb.AppendLine("                    , TE_CURRENT_PLAY_SESSION_ID = @pPlaySessionId ");
        _sql_sb.AppendLine("              WHERE   TE_TERMINAL_ID             = @pTerminalId ");

        using (SqlCommand _cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;


          // ExecuteNonQuery sums rows over both statements. Exactly 2 means one account and one
          // terminal row; a busy account under EnsureNotInSession gives 1 and returns false.
          if (_cmd.ExecuteNonQuery() != 2)
          {
            return false;
          }

          _call_fb_procedure = true;
        }
      }
      catch
      {
        return false;
      }
      finally
      {
        if (_call_fb_procedure)
        {
          // Runs in finally after a successful update; a FoodAndBeverage failure is only logged
          // and does not change the true result.
          if (!FoodAndBeverage.ChangeTerminaLocationByAccount(AccountId, TerminalId, PlaySessionId, "Transfer"))
          {
            Log.Message(String.Format("Trx_LinkAccountTerminal Error: WELVOLIA.Common.FoodAndBeverage.ChangeTerminaLocationByAccount AccountId: {0}, TerminalId: {1}, PlaySessionId: {2}, OperationId: {3} ", AccountId, TerminalId, PlaySessionId, "Transfer"));
          }
        }
      }

      return true;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Common method to unlink the account from cashless.
    //
    //  PARAMS:
    //      - INPUT:
    //          - AccountId
    //          - TerminalId
    //          - PlaySessionId
    //          - SqlTrx
    //
    //      - OTPUT: None
    //
    // RETURNS:
    //      - True: Common method success.
    //        False: Error.
    //
    public static Boolean Trx_UnlinkAccountTerminal(Int64 AccountId, Int32 TerminalId, Int64 PlaySessionId, SqlTransaction Trx)
    {
      Boolean            _call_fb_procedure = false;

      try
      {
        //
        // Unlinking account
        //
        StringBuilder _sql_sb = new StringBuilder();

        // Moves the current terminal, name and session into the "last" columns, then clears the
        // current ones.
        _sql_sb.AppendLine(" UPDATE ACCOUNTS SET   AC_LAST_TERMINAL_ID        = AC_CURRENT_TERMINAL_ID ");
        _sql_sb.AppendLine("                     , AC_LAST_TERMINAL_NAME      = AC_CURRENT_TERMINAL_NAME ");
        _sql_sb.AppendLine("                     , AC_LAST_PLAY_SESSION_ID    = AC_CURRENT_PLAY_SESSION_ID ");
        _sql_sb.AppendLine("                     , AC_CURRENT_TERMINAL_ID     = NULL ");
        _sql_sb.AppendLine("                     , AC_CURRENT_TERMINAL_NAME   = NULL ");
        _sql_sb.AppendLine("                     , AC_CURRENT_PLAY_SESSION_ID = NULL ");
        _sql_sb.AppendLine("               WHERE   AC_ACCOUNT_ID              = @pAccountId ");
        // Only an account linked to this exact terminal and session is unlinked; any other link is
        // left alone.
        _sql_sb.AppendLine("                 AND   AC_CURRENT_TERMINAL_ID     = @pTerminalId ");
        _sql_sb.AppendLine("                 AND   AC_CURRENT_PLAY_SESSION_ID = @pPlaySessionId ");
        _sql_sb.AppendLine(" ; ");

        _sql_sb.AppendLine(" UPDATE TERMINALS SET  TE_CURRENT_ACCOUNT_ID      = NULL ");
        _sql_sb.AppendLine("                     , TE_CURRENT_PLAY_SESSION_ID = NULL ");
        _sql_sb.AppendLine("               WHERE   TE_TERMINAL_ID             = @pTerminalId ");
        // The terminal is cleared only when it still holds this session.
        _sql_sb.AppendLine("                 AND   TE_CURRENT_PLAY_SESSION_ID = @pPlaySessionId ");

        using (SqlCommand _cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          // Rows affected are not checked, so unlinking when nothing matches still succeeds.
          _cmd.ExecuteNonQuery();

          _call_fb_procedure = true;
        }
      }
      catch
      {
        return false;
      }
      finally
      {
        if (_call_fb_procedure)
        {
          // FoodAndBeverage gets an "Abandon" notice whenever the command ran, even if no rows
          // changed; a failure is only logged.
          if (!FoodAndBeverage.ChangeTerminaLocationByAccount(AccountId, TerminalId, PlaySessionId, "Abandon"))
          {
            Log.Message(String.Format("Trx_UnlinkAccountTerminal Error: WELVOLIA.Common.FoodAndBeverage.ChangeTerminaLocationByAccount AccountId: {0}, TerminalId: {1}, PlaySessionId: {2}, OperationId: {3} ", AccountId, TerminalId, PlaySessionId, "Abandon"));
          }
        }
      }

      return true;
    }

  } // MultitPromos

 

} // WELVOLIA.CommonA

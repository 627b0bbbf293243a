/*
 * Cancels a cage collection movement inside a transaction the caller supplies, and undoes the
 * money collection it fed. CancelCollectionMovement chains the cage-side steps: it resets the
 * movement status, clears its user, details and collection date, and rewrites its pending row.
 * CancelMoneyCollection builds one SQL batch that reduces or resets the MONEY_COLLECTIONS totals
 * and detaches the movement's tickets. For FromMoneyCollection2Cage it also calls
 * RollbackCashierSessionInfo, which reopens the cashier session through NACardCashDeposit and
 * CloseSessionTITO. The methods share instance state such as MovementID, CashierSessionId,
 * OperationType, TargetType, TerminalIsoCode, TableCurrencies and m_type_new_collection. The
 * methods that run SQL report failure as false, so the caller decides whether to commit or roll
 * back.
 */
using System;
using static WELVOLIA.Common.Buckets;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Buckets;
using Bralavia.Buckets.Contracts;
using Bralavia.Buckets.Services;
using Bralavia.CashierTerminal.Application.Controllers;
using Bralavia.CashierTerminal.Application.Controllers.Interfaces;
using Bralavia.CashierTerminal.Application.Controllers.Request;
using Bralavia.CommonExtended.Dtos;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.CageMeters;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.Constants.Legacy.GenericBalances;
using Bralavia.Core.Crypto.Interfaces;
using Bralavia.Domain.Extensions.Currency;
using Bralavia.Domain.Services.MultiCurrencyChip;
using Bralavia.Domain.Services.MultiSiteMultiCurrency.Interfaces;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Logger.PerformanceLog;
using Bralavia.Operations.Application.Models;
using Bralavia.Shared.Localization;
using Bralavia.Shared.Localization.Interfaces;
using Bralavia.Shared.Localization.Models;
using Bralavia.Vouchers.Application.Controllers;
using Bralavia.Vouchers.Application.Interfaces;
using Bralavia.Vouchers.Application.Services;
using Bralavia.Vouchers.Domain;
using Cards = Bralavia.Constants.Legacy.Cards;
using CommonExtended = Bralavia.CommonExtended;
using Level = Bralavia.Enums.Level;
using ConstantsBralavia=Bralavia.Constants.Bralavia;
using CommonExtendedDtos = Bralavia.CommonExtended.Dtos;
using Bralavia.Drawings.Application.Controllers.Interfaces;
using Bralavia.Core.Crypto;
using Bralavia.CommonExtended.Constants;
using Bralavia.GamingHall.Application.Controllers.Interfaces;
using Bralavia.GamingHall.Application.Controllers;
using Bralavia.Drawings.Application.Controllers;
using System.Reflection.Emit;
using Bralavia.Core.Crypto.Builder;
using Bralavia.CommonExtended.Encryption.Interfaces;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Custom = WELVOLIA.Common.Entrances.BlackList.Custom;
using Bralavia.Core.Crypto.Services.FileHash;
using Bralavia.Core.Crypto.Services.EmbeddedFileHash;
using Bralavia.CommonExtended.Dtos.GamingTable;
using Bralavia.CommonExtended.Extensions;
using Account = Bralavia.Constants.Legacy.Account;
using FileCollection = Bralavia.Constants.Legacy.FileCollection;
using System.Text;
using Bralavia.CommonExtended.Extensions.Common;
using Bralavia.Domain.Dtos.QueryResult;
using Bralavia.Domain.Exceptions.Base.Interfaces;
using Bralavia.Domain.Services.CurrencyDetailsTranslator;
using Bralavia.Domain.Extensions.Service;
using Bralavia.Vouchers.Application;
using Bralavia.Core.Crypto.Dtos;

namespace WELVOLIA.Common
{
  /// <summary>
  ///  Cage functions for db editing
  /// </summary>
  public partial class Cage_gui
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Change cage user to nothing
    //          
    // INPUT:
    //   - IN SqlTransaction SqlTrx
    //   - IN  Int64         MovementID
    // RETURNS:
    //      True: If cage user has been changed to nothing
    //
    //      False:  Otherwise
    private Boolean UpdateCageUserToNothing(SqlTransaction SqlTrx)
    {
      StringBuilder _str_bld;

      // Starts true, so the result turns false only on an exception or on a row count other than
      // exactly one.
      Boolean _should_be_one_row_affected = true;

      _str_bld = new StringBuilder();

      _str_bld.AppendLine("UPDATE   CAGE_MOVEMENTS ");
      _str_bld.AppendLine("   SET   CGM_USER_CAGE_ID = @pNothing ");
      _str_bld.AppendLine(" WHERE   CGM_MOVEMENT_ID = @pMovementId ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // SqlClient treats a null Value as a parameter that was never supplied, so DBNull.Value
          // is needed to store SQL NULL in the column.
          _sql_cmd.Parameters.Add("@pNothing", SqlDbType.NVarChar).Value = DBNull.Value;
          // The movement comes from the instance's MovementID rather than from an argument, so
          // MovementID must be set before this runs.
          _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = this.MovementID;

          // Zero rows (no such movement) and more than one row both give false; nothing is rolled
          // back here.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            _should_be_one_row_affected = false;
          }
        }
      }
      catch (Exception _ex)
      {
        // The exception is logged and swallowed, so the caller sees only false and must roll back
        // SqlTrx itself.
        Log.Exception(_ex);
        return false;
      }

      return _should_be_one_row_affected;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Delete movement details
    //
    // INPUT:
    //   - IN SqlTransaction SqlTrx
    //   - IN  Int64         MovementID
    // RETURNS:
    //      True: If movement details have been deleted
    //
    //      False:  Otherwise
    private Boolean DeleteMovementDetails(SqlTransaction sqlTrx)
    {
      StringBuilder _str_bld;

      Boolean _should_be_at_least_one_row_deleted = true;

      _str_bld = new StringBuilder();

      // Removes every detail row of the movement; a movement with no details deletes zero rows and
      // still returns true.
      _str_bld.AppendLine("DELETE FROM CAGE_MOVEMENT_DETAILS ");
      _str_bld.AppendLine("WHERE CMD_MOVEMENT_ID = @pMovementId ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = this.MovementID;

          if (_sql_cmd.ExecuteNonQuery() < 0)
          {
            _should_be_at_least_one_row_deleted = false;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return _should_be_at_least_one_row_deleted;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Insert a new pending cage movement row
    //
    // INPUT:
    //   - IN SqlTransaction SqlTrx
    //   - IN  Int64         MovementID
    //
    // RETURNS:
    //      True: If pending movement has been populated
    //
    //      False:  Otherwise

    private Boolean InsertPendingMovement(SqlTransaction sqlTrx)
    {
      StringBuilder _str_bld;

      Boolean _should_be_one_row_inserted = true;

      _str_bld = new StringBuilder();
      // Any existing pending row for the movement is deleted before the insert, so the table ends
      // with a single fresh row for it that carries the current user and type.
      _str_bld.AppendLine("IF EXISTS (SELECT CPM_MOVEMENT_ID FROM CAGE_PENDING_MOVEMENTS WHERE CPM_MOVEMENT_ID = @pMovementID) ");
      _str_bld.AppendLine("BEGIN ");
      _str_bld.AppendLine("DELETE FROM CAGE_PENDING_MOVEMENTS WHERE CPM_MOVEMENT_ID = @pMovementID ");
      _str_bld.AppendLine("END ");
      _str_bld.AppendLine("INSERT INTO CAGE_PENDING_MOVEMENTS ");
      _str_bld.AppendLine("(CPM_MOVEMENT_ID, CPM_USER_ID, CPM_TYPE) ");
      _str_bld.AppendLine("VALUES ");
      _str_bld.AppendLine("(@pMovementID, @pUserID, @pType) ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_cmd.Parameters.Add("@pMovementID", SqlDbType.BigInt).Value = this.MovementID;
          // The user written depends on operation and target. ToCashier to a Cashier target uses
          // UserCashierID, and ToCashier to MobileBank or NoteAcceptor uses TerminalCashierID.
          // FromCashDesk also uses TerminalCashierID, and every other operation type stores -1.
          if (this.OperationType == CageOperationType.ToCashier)
          {
            if (this.TargetType == CageSourceTargetType.Cashier)
            {
              _sql_cmd.Parameters.Add("@pUserID", SqlDbType.Int).Value = this.UserCashierID;
            }
            else if (this.TargetType == CageSourceTargetType.MobileBank || this.TargetType == CageSourceTargetType.NoteAcceptor)
            {
              _sql_cmd.Parameters.Add("@pUserID", SqlDbType.Int).Value = this.TerminalCashierID;
            }
          }
          else if (this.OperationType == CageOperationType.FromCashDesk)
          {
            _sql_cmd.Parameters.Add("@pUserID", SqlDbType.Int).Value = this.TerminalCashierID;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pUserID", SqlDbType.Int).Value = -1;
          }
          // Stores the target type, not the operation type, as CPM_TYPE.
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = this.TargetType;

          // The count covers both statements of the batch: 1 without an old row and 2 with one.
          // Only zero is treated as failure.
          if (_sql_cmd.ExecuteNonQuery() == 0)
          {
            _should_be_one_row_inserted = false;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return _should_be_one_row_inserted;
    }

    /// <summary>
    /// Updates the movement collection date.
    /// </summary>
    /// <param name="collectionDateTime">The collection datetime</param>
    /// <param name="trx">The sql transaction</param>
    public Boolean UpdateMovementCollectionDate(DateTime? collectionDateTime, SqlTransaction trx)
    {
      StringBuilder _str_bld;

      Boolean _should_be_one_row_affected = true;

      _str_bld = new StringBuilder();

      _str_bld.AppendLine("UPDATE CAGE_MOVEMENTS");
      _str_bld.AppendLine("SET CGM_COLLECTION_DATETIME = @pCollectionDateTime");
      _str_bld.AppendLine("WHERE CGM_MOVEMENT_ID = @pMovementId");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), trx.Connection, trx))
        {
          // A null collectionDateTime stores NULL, which is how CancelCollectionMovement clears
          // the date when it undoes a collection.
          if (collectionDateTime.HasValue)
          {
            _sql_cmd.Parameters.Add("@pCollectionDateTime", SqlDbType.DateTime).Value = collectionDateTime.Value;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pCollectionDateTime", SqlDbType.DateTime).Value = DBNull.Value;
          }

          _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = this.MovementID;

          // As with the other single-row updates, a missing movement or more than one matching row
          // returns false.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            _should_be_one_row_affected = false;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return _should_be_one_row_affected;
    }

    /// <summary>
    /// Reverts a collected cage movement in a fixed order: status to OK, user cleared, details and
    /// concept details deleted, pending row rewritten, collection date cleared. Each step runs only
    /// if every earlier one succeeded, so the first failure skips the rest. Steps already done stay
    /// in SqlTrx for the caller to roll back.
    /// </summary>
    private Boolean CancelCollectionMovement(SqlTransaction SqlTrx)
    {
      Boolean _result = true;

      try
      {
        if (_result && !UpdateMovementStatus(CageStatus.OK, SqlTrx)) { _result = false; }
        if (_result && !UpdateCageUserToNothing(SqlTrx)) { _result = false; }
        if (_result && !DeleteMovementDetails(SqlTrx)) { _result = false; }
        if (_result && !CageMeters.ExecuteDeleteCageConceptMovementDetail(this.MovementID, SqlTrx)) { _result = false; }
        // The pending row is written only after both detail deletes succeed, so a failed delete
        // never leaves a new pending row behind.
        if (_result && !InsertPendingMovement(SqlTrx)) { _result = false; }
        if (_result)
        {
          if (!UpdateMovementCollectionDate(null, SqlTrx)) { _result = false; }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return _result;
    }


    /// <summary>
    /// Records a deposit of AmountToDeposit on the mobile-bank card tied to the user type. It
    /// resolves the terminal name and finds the card and session, then inserts an MB card movement
    /// with initial balance zero and final balance equal to the amount. Last, it saves an
    /// MB_DEPOSIT cashier movement. RollbackCashierSessionInfo passes a negated sum, so -500 gives
    /// an AddAmount and FinalBalance of -500.
    /// </summary>
    public Boolean NACardCashDeposit(Int64 CashierSessionId, GU_USER_TYPE UserType, Currency AmountToDeposit, Int64 TerminalId, SqlTransaction Trx)
    {
      Int64 _mb_move_id;
      Int32 _user_id;
      String _user_name;
      Int32 _terminal_id;
      String _terminal_name;
      Currency _cash_session_balance;
      CashierMovementsTable _mov_table;
      String _cashier_name = "";
      MB_USER_TYPE _mb_user_type;
      Int64 _card_id;
      String _card_track_number;
      Int64 _mb_session_id;
      Terminal.TerminalInfo _terminal_info;

      try
      {
        // A TerminalId of zero or less skips the lookup and leaves _cashier_name empty; that empty
        // name is then passed to ReadMobileBankNoteUser.
        if (TerminalId > 0 && !WELVOLIA.CommonA.Misc.GetTerminalName((Int32)TerminalId, out _cashier_name, Trx))
        {
          Log.Error("Cage_gui NACardCashDeposit NACardCashDeposit Error. GetTerminalName");

          return false;
        }

        // PERSONAL maps to PLAYER and GAMING_HALL to GAMING_HALL; every other user type falls back
        // to SYS_CASHIER.
        switch (UserType)
        {
          case GU_USER_TYPE.PERSONAL:
            _mb_user_type = MB_USER_TYPE.PLAYER;
            break;

          case GU_USER_TYPE.GAMING_HALL:
            _mb_user_type = MB_USER_TYPE.GAMING_HALL;
            break;

          default:
            _mb_user_type = MB_USER_TYPE.SYS_CASHIER;
            break;
        }

        if (!Cashier.ReadMobileBankNoteUser(Trx, _mb_user_type, out _card_id, out _card_track_number, out _mb_session_id, _cashier_name))
        {
          Log.Error("Cage_gui NACardCashDeposit NACardCashDeposit Error. ReadMobileBankNoteUser");

          return false;
        }

        // _terminal_id here is the session's terminal and becomes CashierId of the MB movement.
        // The TerminalId argument is used only for the name and currency lookups.
        Cashier.GetCashierInfo(CashierSessionId, Trx, out _user_id, out _user_name, out _terminal_id, out _terminal_name, out _cash_session_balance);

        MobileBank.DB_InsertMBCardMovement(new MBMovementData
        {
          CashierId = _terminal_id,
          CardId = _card_id,
          Type = MBMovementType.MBDeposit,
          CashierSessionId = CashierSessionId,
          InitialBalance = Currency.Zero(),
          SubAmount = Currency.Zero(),
          AddAmount = AmountToDeposit,
          FinalBalance = AmountToDeposit,
          CashierName = _cashier_name
        }, out _mb_move_id, Trx);

        _mov_table = new CashierMovementsTable(new CashierSessionInfo
        {
          CashierSessionId = CashierSessionId,
          TerminalId = _terminal_id,
          UserId = _user_id,
          TerminalName = _terminal_name,
          UserName = _user_name,
          AuthorizedByUserId = 0,
          AuthorizedByUserName = String.Empty
        });

        // With floor dual currency on and a gaming-hall user, the movement carries the terminal's
        // currency, or the national currency when the terminal has none. Otherwise the Add
        // overload without a currency is used.
        if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() && UserType == GU_USER_TYPE.GAMING_HALL)
        {
          Terminal.Trx_GetTerminalInfo(Convert.ToInt32(TerminalId), out _terminal_info, Trx);
          if (String.IsNullOrEmpty(_terminal_info.CurrencyCode))
          {
            _terminal_info.CurrencyCode = CurrencyExchange.GetNationalCurrency();
          }
          _mov_table.Add(0, CASHIER_MOVEMENT.MB_DEPOSIT, AmountToDeposit, _card_id, _card_track_number, "", _terminal_info.CurrencyCode);
        }
        else
        {
          _mov_table.Add(0, CASHIER_MOVEMENT.MB_DEPOSIT, AmountToDeposit, _card_id, _card_track_number);
        }

        
        // The cashier movement is written only when Save runs on Trx. A false return leaves the MB
        // card movement already inserted in the same transaction, so the caller must roll back.
        if (!_mov_table.Save(Trx))
        {
          return false;
        }
      }
      catch (Exception _ex)
      {
        // Any exception from the lookups or inserts ends here and is reported only as false.
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Appends an UPDATE to sb without running it. The UPDATE reopens the money collection: it
    /// clears the user and collection time, sets the status parameter, and subtracts this
    /// movement's bill and ticket totals from the collected columns. For example, 1000 collected
    /// minus 300 cancelled leaves 700. The ticket variables must be declared earlier in the same
    /// batch, as CancelMoneyCollection does.
    /// </summary>
    private void UpdateCancelFromCashier(ref StringBuilder sb)
    {
      sb.AppendLine("UPDATE MONEY_COLLECTIONS");
      sb.AppendLine("SET MC_USER_ID = NULL,");
      sb.AppendLine("    MC_COLLECTION_DATETIME = NULL,");
      sb.AppendLine("    MC_STATUS = @pMcStatus,");
      sb.AppendLine("    MC_COLLECTED_BILL_AMOUNT = MC_COLLECTED_BILL_AMOUNT - @pBillAmount,");
      sb.AppendLine("    MC_COLLECTED_BILL_COUNT = MC_COLLECTED_BILL_COUNT - @pBillCount,");
      sb.AppendLine("    MC_COLLECTED_TICKET_AMOUNT = MC_COLLECTED_TICKET_AMOUNT - @pCollectedTicketAmount,");
      sb.AppendLine("    MC_COLLECTED_TICKET_COUNT = MC_COLLECTED_TICKET_COUNT - @pCollectedTicketCount,");
      sb.AppendLine("    MC_COLLECTED_RE_TICKET_AMOUNT = MC_COLLECTED_RE_TICKET_AMOUNT - @pCollectedReTicketAmount,");
      sb.AppendLine("    MC_COLLECTED_RE_TICKET_COUNT = MC_COLLECTED_RE_TICKET_COUNT - @pCollectedReTicketCount,");
      sb.AppendLine("    MC_COLLECTED_PROMO_RE_TICKET_AMOUNT = MC_COLLECTED_PROMO_RE_TICKET_AMOUNT - @pCollectedPromoReTicketAmount,");
      sb.AppendLine("    MC_COLLECTED_PROMO_RE_TICKET_COUNT = MC_COLLECTED_PROMO_RE_TICKET_COUNT - @pCollectedPromoReTicketCount,");
      sb.AppendLine("    MC_COLLECTED_PROMO_NR_TICKET_AMOUNT = MC_COLLECTED_PROMO_NR_TICKET_AMOUNT - @pCollectedPromoNrTicketAmount,");
      sb.AppendLine("    MC_COLLECTED_PROMO_NR_TICKET_COUNT = MC_COLLECTED_PROMO_NR_TICKET_COUNT - @pCollectedPromoNrTicketCount");
      sb.AppendLine("WHERE MC_COLLECTION_ID = @pMoneyCollectionId;");
    }

    /// <summary>
    /// Closes session CashierSessionId from this machine. It reads the terminal for the machine
    /// name, loads the shared cashier information, and saves a zero-amount CLOSE_SESSION movement
    /// as a gaming-hall user. Then it closes the session in the same transaction. The meters only
    /// time each step. It returns false when the terminal lookup yields 0, when Save or the close
    /// fails, or on an exception.
    /// </summary>
    private bool CloseSessionTITO(SqlTransaction Transaction)
    {
      int _terminal_id;
      string _machine_Name;
      CashierSessionInfo _cashier_session_info;
      CashierMovementsTable _mov_table;

      using (PerformanceMeter _pm = new PerformanceMeter("cls_cage_control_TITO.CloseSessionTITO", false, true))
      {
        try
        {
          using (var _meter = new PerformanceMeterCollector("cls_cage_control_TITO.CloseSessionTITO.Collector"))
          {
            using (_meter.GetMeter("ReadTerminalId", false, true))
            {
              // The terminal is looked up by this computer's name, so the close is recorded
              // against the workstation running the code rather than the collection's terminal.
              _machine_Name = System.Environment.MachineName;
              _terminal_id = ((ICashierController)new CashierController(Log.GetLogger())).CashierBusinessLogic.ReadTerminalId(_machine_Name, GU_USER_TYPE.USER, null, Transaction).TerminalIdResponse;
            }
            
            if (_terminal_id == 0)
            {
              return false;
            }
            using (_meter.GetMeter("SetCashierInformation", false, true))
            {
              // The session info read from CommonCashierInformation below is taken after this
              // call, which loads it with this session, m_user_id cast to Int32, m_username and
              // the resolved terminal.
              CommonCashierInformation.SetCashierInformation(CashierSessionId, (Int32)m_user_id, m_username, _terminal_id, _machine_Name, null);
            }
            if (_terminal_id == 0)
            {
              return false;
            }
            using (_meter.GetMeter("CashierSessionInfo", false, true))
            {
              _cashier_session_info = CommonCashierInformation.CashierSessionInfo();
            }
            // Forcing GAMING_HALL after the read makes the dual-currency branch below depend only
            // on the floor setting.
            _cashier_session_info.UserType = GU_USER_TYPE.GAMING_HALL;
            using (_meter.GetMeter("CashierMovementsTable", false, true))
            {
              _mov_table = new CashierMovementsTable(_cashier_session_info);
            }
            if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() && _cashier_session_info.UserType == GU_USER_TYPE.GAMING_HALL)
            {
              // An empty TerminalIsoCode is replaced by the national currency and kept on the
              // instance, so later uses of TerminalIsoCode see the filled value.
              if (String.IsNullOrEmpty(TerminalIsoCode))
              {
                using (_meter.GetMeter("GetNationalCurrency", false, true))
                {
                  TerminalIsoCode = CurrencyExchange.GetNationalCurrency();
                }
              }
              using (_meter.GetMeter("_cashier_movements.Add (1)", false, true))
              {
                _mov_table.Add(0, CASHIER_MOVEMENT.CLOSE_SESSION, 0, 0, "", "", TerminalIsoCode);
              }
            }
            else
            {
              using (_meter.GetMeter("_cashier_movements.Add (2)", false, true))
              {
                _mov_table.Add(0, CASHIER_MOVEMENT.CLOSE_SESSION, 0, 0, "");
              }
            }
            using (_meter.GetMeter("Save", false, true))
            {
              if (!_mov_table.Save(Transaction))
              {
                return false;
              }
            }

            using (_meter.GetMeter("CashierSessionCloseById", false, true))
            {
              // The close runs only after the movement is saved; a false return leaves that saved
              // movement in the transaction.
              if (!Cashier.CashierSessionCloseById(CashierSessionId, _terminal_id, _machine_Name, Transaction, true))
              {
                return false;
              }
            }
            using (_meter.GetMeter("GUI_CloseSessionWriteAuditory", false, true))
            {
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
          return false;
        }
        return true;
      }
    }

    /// <summary>
    /// Appends an UPDATE that resets the collection to pending, with bill totals set to 0. Ticket
    /// totals come from the batch variables, which CancelMoneyCollection leaves at 0 for
    /// FromMoneyCollection2Cage because it adds no TICKETS query then.
    /// </summary>
    private void UpdateCancelFromMoneyCollection(ref StringBuilder sb)
    {
      sb.AppendLine("UPDATE MONEY_COLLECTIONS");
      sb.AppendLine("SET MC_USER_ID = NULL,");
      sb.AppendLine("    MC_COLLECTION_DATETIME = NULL,");
      sb.AppendLine("    MC_STATUS = @pMcStatus,");
      sb.AppendLine("    MC_COLLECTED_BILL_AMOUNT = 0,");
      sb.AppendLine("    MC_COLLECTED_BILL_COUNT = 0,");
      sb.AppendLine("    MC_COLLECTED_TICKET_AMOUNT = @pCollectedTicketAmount,");
      sb.AppendLine("    MC_COLLECTED_TICKET_COUNT = @pCollectedTicketCount,");
      sb.AppendLine("    MC_COLLECTED_RE_TICKET_AMOUNT = @pCollectedReTicketAmount,");
      sb.AppendLine("    MC_COLLECTED_RE_TICKET_COUNT = @pCollectedReTicketCount,");
      sb.AppendLine("    MC_COLLECTED_PROMO_RE_TICKET_AMOUNT = @pCollectedPromoReTicketAmount,");
      sb.AppendLine("    MC_COLLECTED_PROMO_RE_TICKET_COUNT = @pCollectedPromoReTicketCount,");
      sb.AppendLine("    MC_COLLECTED_PROMO_NR_TICKET_AMOUNT = @pCollectedPromoNrTicketAmount,");
      sb.AppendLine("    MC_COLLECTED_PROMO_NR_TICKET_COUNT = @pCollectedPromoNrTicketCount,");
      // In cancel mode, or when the collection was fully collected, MC_PARTIAL_TYPE is cleared.
      // Otherwise only a value equal to the Both partial type is cleared, and any other value is
      // kept.
      if (this.m_is_cancel_mode || m_type_new_collection.partial_type == FileCollection.PartialCollectionType.AllCollected)
      {
        sb.AppendLine("    MC_PARTIAL_TYPE = NULL");
      }
      else
      {
        sb.AppendLine("    MC_PARTIAL_TYPE = CASE WHEN MC_PARTIAL_TYPE IN (@pPartialCollectionTypeBoth) THEN NULL ELSE MC_PARTIAL_TYPE END");
      }
      sb.AppendLine("WHERE MC_COLLECTION_ID = @pMoneyCollectionId;");
    }

    /// <summary>
    /// Reopens the cashier session after a money-collection cancel by running the same batch twice.
    /// The first run marks the session's latest MB_DEPOSIT and CLOSE_SESSION movements Pending and
    /// sets the session to PENDING_CLOSING with collected amount 0. The second run comes after a
    /// negative bill deposit and a fresh close. It marks the then-latest movements of those types
    /// Rejected and sets PENDING_CLOSING again.
    /// </summary>
    private bool RollbackCashierSessionInfo(SqlTransaction sqlTrx)
    {
      StringBuilder _str_bld;
      Currency _session_balance;

      _session_balance = Currency.Zero();

      try
      {
        _str_bld = new StringBuilder();
        _str_bld.AppendLine("DECLARE @pMB_CASH_MovId AS BIGINT");
        _str_bld.AppendLine("DECLARE @pCLOSE_MovId AS BIGINT");
        _str_bld.AppendLine();
        // MAX picks the most recent movement of each type in the session. When none exists the
        // variable stays NULL, and the IN list then matches nothing for it.
        _str_bld.AppendLine("SELECT @pMB_CASH_MovId = MAX(CM_MOVEMENT_ID)");
        _str_bld.AppendLine("FROM CASHIER_MOVEMENTS");
        _str_bld.AppendLine("WHERE CM_SESSION_ID = @pCashierSessionId");
        _str_bld.AppendLine("AND CM_TYPE = @MB_CLOSE_TYPE");
        _str_bld.AppendLine("SELECT @pCLOSE_MovId = MAX(CM_MOVEMENT_ID)");
        _str_bld.AppendLine("FROM CASHIER_MOVEMENTS");
        _str_bld.AppendLine("WHERE CM_SESSION_ID = @pCashierSessionId");
        _str_bld.AppendLine("AND CM_TYPE = @CS_CLOSE_TYPE");
        _str_bld.AppendLine();
        _str_bld.AppendLine("UPDATE CASHIER_MOVEMENTS");
        _str_bld.AppendLine("SET CM_UNDO_STATUS = @pUndoStatus");
        _str_bld.AppendLine("WHERE CM_SESSION_ID = @pCashierSessionId");
        _str_bld.AppendLine("AND CM_MOVEMENT_ID IN (@pMB_CASH_MovId, @pCLOSE_MovId)");
        _str_bld.AppendLine();
        _str_bld.AppendLine("UPDATE CASHIER_SESSIONS");
        _str_bld.AppendLine("SET CS_CLOSING_DATE = NULL");
        _str_bld.AppendLine(", CS_STATUS = @pPendingClosing");
        _str_bld.AppendLine(", CS_COLLECTED_AMOUNT = 0");
        _str_bld.AppendLine("WHERE CS_SESSION_ID = @pCashierSessionId ;");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = this.CashierSessionId;
          _sql_cmd.Parameters.Add("@pDepositCash", SqlDbType.Int).Value = MBMovementType.MBDeposit;
          _sql_cmd.Parameters.Add("@pPendingClosing", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.PENDING_CLOSING;
          _sql_cmd.Parameters.Add("@pUndoStatus", SqlDbType.Int).Value = UndoStatus.Pending;
          _sql_cmd.Parameters.Add("@CS_CLOSE_TYPE", SqlDbType.Int).Value = CASHIER_MOVEMENT.CLOSE_SESSION;
          _sql_cmd.Parameters.Add("@MB_CLOSE_TYPE", SqlDbType.Int).Value = CASHIER_MOVEMENT.MB_DEPOSIT;

          // The count sums the rows changed by both UPDATEs, so zero means neither a movement nor
          // the session row was touched.
          if (_sql_cmd.ExecuteNonQuery() == 0)
          {
            return false;
          }
        }

        // Only a positive real bill sum is reversed, by depositing its negative: 250 in real bills
        // becomes a deposit of -250 on the terminal's card. With a sum of 0 no new MB_DEPOSIT is
        // written, so the second run below finds the same old deposit and turns its Pending into
        // Rejected.
        if (m_type_new_collection.real_bills_sum > 0
            && !NACardCashDeposit(this.CashierSessionId, GuiUserType, -m_type_new_collection.real_bills_sum, m_type_new_collection.terminal_id, sqlTrx))
        {
          return false;
        }

        // The new CLOSE_SESSION movement written here becomes the MAX that the second batch run
        // finds.
        if (!CloseSessionTITO(sqlTrx))
        {
          return false;
        }

        // The second run reuses the built text with UndoStatus.Rejected. MAX now resolves to the
        // movements just inserted, and CS_CLOSING_DATE and CS_STATUS are reset after
        // CloseSessionTITO closed the session.
        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = this.CashierSessionId;
          _sql_cmd.Parameters.Add("@pDepositCash", SqlDbType.Int).Value = MBMovementType.MBDeposit;
          _sql_cmd.Parameters.Add("@pPendingClosing", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.PENDING_CLOSING;
          _sql_cmd.Parameters.Add("@pUndoStatus", SqlDbType.Int).Value = UndoStatus.Rejected;
          _sql_cmd.Parameters.Add("@CS_CLOSE_TYPE", SqlDbType.Int).Value = CASHIER_MOVEMENT.CLOSE_SESSION;
          _sql_cmd.Parameters.Add("@MB_CLOSE_TYPE", SqlDbType.Int).Value = CASHIER_MOVEMENT.MB_DEPOSIT;

          if (_sql_cmd.ExecuteNonQuery() == 0)
          {
            return false;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Builds and runs one batch that undoes the money collection and detaches the movement's
    /// tickets; its text depends on OperationType. The user, mobile-bank and cashier-to-user types
    /// subtract this movement's bills and tickets through UpdateCancelFromCashier.
    /// FromMoneyCollection2Cage resets the collection through UpdateCancelFromMoneyCollection and
    /// then runs RollbackCashierSessionInfo. Any other type appends no MONEY_COLLECTIONS update.
    /// </summary>
    private Boolean CancelMoneyCollection(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Boolean _should_be_one_row_gaff;
      object _v_bill_amount;
      object _v_bill_count;
      String _national_currency_code;

      // The currency code read here filters TableCurrencies when bills are summed below.
      _national_currency_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      _should_be_one_row_gaff = true;
      _v_bill_amount = 0;
      _v_bill_count = 0;

      if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() && this.OperationType == CageOperationType.FromMoneyCollection2Cage)
      {
        _national_currency_code = this.TerminalIsoCode;
      }

      _sb = new StringBuilder();

      Boolean _is_tito_mode = WELVOLIA.Common.TITO.Utils.IsTitoMode();

      // The ticket variables are declared and zeroed in every case, so the appended UPDATE texts
      // can use them even when no TICKETS query is added.
      _sb.AppendLine("DECLARE   @pCollectedTicketAmount        AS MONEY       ");
      _sb.AppendLine("DECLARE   @pCollectedTicketCount         AS INTEGER     ");
      _sb.AppendLine("DECLARE   @pCollectedReTicketAmount      AS MONEY       ");
      _sb.AppendLine("DECLARE   @pCollectedReTicketCount       AS INTEGER     ");
      _sb.AppendLine("DECLARE   @pCollectedPromoReTicketAmount AS MONEY       ");
      _sb.AppendLine("DECLARE   @pCollectedPromoReTicketCount  AS INTEGER     ");
      _sb.AppendLine("DECLARE   @pCollectedPromoNrTicketAmount AS MONEY       ");
      _sb.AppendLine("DECLARE   @pCollectedPromoNrTicketCount  AS INTEGER     ");

      _sb.AppendLine("SET   @pCollectedTicketAmount        = 0            ");
      _sb.AppendLine("SET   @pCollectedTicketCount         = 0            ");
      _sb.AppendLine("SET   @pCollectedReTicketAmount      = 0            ");
      _sb.AppendLine("SET   @pCollectedReTicketCount       = 0            ");
      _sb.AppendLine("SET   @pCollectedPromoReTicketAmount = 0            ");
      _sb.AppendLine("SET   @pCollectedPromoReTicketCount  = 0            ");
      _sb.AppendLine("SET   @pCollectedPromoNrTicketAmount = 0            ");
      _sb.AppendLine("SET   @pCollectedPromoNrTicketCount  = 0            ");

      if (this.OperationType == CageOperationType.FromUserToCage
          || this.OperationType == CageOperationType.FromMobileBankToCage
          || this.OperationType == CageOperationType.FromCashierToUser
          || this.OperationType == CageOperationType.FromMobileBankToUser)
      {
        if (_is_tito_mode)
        {
          // The totals come from the tickets attached to this cage movement. Cashable, handpay,
          // jackpot and redeemed offline tickets count as redeemable; promo-RE tickets count as
          // promo redeemable. Promo-NR and discarded offline tickets count as non-redeemable, and
          // the overall amount and count are the sums of the three groups.
          _sb.AppendLine("SELECT   @pCollectedReTicketAmount = ISNULL(SUM(CASE WHEN TI_TYPE_ID IN (@pCashable, @pHandpay, @pJackpot) OR (TI_TYPE_ID = @pOffline AND TI_STATUS = @pRedeemed) THEN TI_AMOUNT ELSE 0 END), 0), ");
          _sb.AppendLine("         @pCollectedPromoReTicketAmount = ISNULL(SUM(CASE WHEN TI_TYPE_ID = @pPromoRE THEN TI_AMOUNT ELSE 0 END), 0), ");
          _sb.AppendLine("         @pCollectedPromoNrTicketAmount = ISNULL(SUM(CASE WHEN TI_TYPE_ID = @pPromoNR OR (TI_TYPE_ID = @pOffline AND TI_STATUS = @pDiscarded) THEN TI_AMOUNT ELSE 0 END), 0), ");
          _sb.AppendLine("         @pCollectedTicketAmount = @pCollectedReTicketAmount + @pCollectedPromoReTicketAmount + @pCollectedPromoNrTicketAmount, ");

          _sb.AppendLine("         @pCollectedReTicketCount = ISNULL(SUM(CASE WHEN TI_TYPE_ID IN (@pCashable, @pHandpay, @pJackpot) OR (TI_TYPE_ID = @pOffline AND TI_STATUS = @pRedeemed) THEN 1 ELSE 0 END), 0), ");
          _sb.AppendLine("         @pCollectedPromoReTicketCount = ISNULL(SUM(CASE WHEN TI_TYPE_ID = @pPromoRE THEN 1 ELSE 0 END), 0), ");
          _sb.AppendLine("         @pCollectedPromoNrTicketCount = ISNULL(SUM(CASE WHEN TI_TYPE_ID = @pPromoNR OR (TI_TYPE_ID = @pOffline AND TI_STATUS = @pDiscarded) THEN 1 ELSE 0 END), 0), ");
          _sb.AppendLine("         @pCollectedTicketCount = @pCollectedReTicketCount + @pCollectedPromoReTicketCount + @pCollectedPromoNrTicketCount ");
          _sb.AppendLine("FROM     TICKETS ");
          _sb.AppendLine("WHERE    TI_CAGE_MOVEMENT_ID = @pCageMovementId ; ");
        }

        UpdateCancelFromCashier(ref _sb);

        // The bill amount sums TOTAL over national-currency rows with a positive denomination or
        // denomination -100. The count sums QUANTITY over positive denominations only, so -100
        // rows raise the amount but not the count.
        _v_bill_amount = (this.TableCurrencies.Compute("Sum(TOTAL)", "ISO_CODE = '" + _national_currency_code + "' AND (DENOMINATION > 0 OR DENOMINATION = -100)"));
        // DataTable.Compute returns DBNull when no row matches the filter, hence the reset to 0
        // before the Convert calls below.
        if (_v_bill_amount == null || Convert.IsDBNull(_v_bill_amount))
        {
          _v_bill_amount = 0;
        }

        _v_bill_count = (this.TableCurrencies.Compute("Sum(QUANTITY)", "ISO_CODE = '" + _national_currency_code + "' AND DENOMINATION > 0"));
        if (_v_bill_count == null || Convert.IsDBNull(_v_bill_count))
        {
          _v_bill_count = 0;
        }
      }
      else if (this.OperationType == CageOperationType.FromMoneyCollection2Cage)
      {
        UpdateCancelFromMoneyCollection(ref _sb);
      }

      // This UPDATE follows the totals query in the batch because that query finds tickets by
      // TI_CAGE_MOVEMENT_ID, which this clears. The former collection ID is kept in
      // TI_SAVED_MONEY_COLLECTION_ID.
      if (_is_tito_mode)
      {
        _sb.AppendLine("UPDATE   TICKETS ");
        _sb.AppendLine("SET   TI_COLLECTED_MONEY_COLLECTION = NULL, ");
        _sb.AppendLine("      TI_CAGE_MOVEMENT_ID = NULL, ");
        _sb.AppendLine("      TI_SAVED_MONEY_COLLECTION_ID = TI_COLLECTED_MONEY_COLLECTION ");
        _sb.AppendLine("WHERE   TI_CAGE_MOVEMENT_ID = @pCageMovementId ; ");
      }

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Every parameter is added whatever text was built. SQL Server accepts supplied
          // parameters that the batch never references, so one parameter set serves all branches.
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = m_type_new_collection.money_collection_id;
          _sql_cmd.Parameters.Add("@pMcStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.PENDING;
          _sql_cmd.Parameters.Add("@pCageMovementId", SqlDbType.BigInt).Value = this.MovementID;

          _sql_cmd.Parameters.Add("@pBillAmount", SqlDbType.Money).Value = Convert.ToDecimal(_v_bill_amount);
          _sql_cmd.Parameters.Add("@pBillCount", SqlDbType.Int).Value = Convert.ToInt32(_v_bill_count);

          _sql_cmd.Parameters.Add("@pCashable", SqlDbType.Int).Value = TITO_TICKET_TYPE.CASHABLE;
          _sql_cmd.Parameters.Add("@pHandpay", SqlDbType.Int).Value = TITO_TICKET_TYPE.HANDPAY;
          _sql_cmd.Parameters.Add("@pJackpot", SqlDbType.Int).Value = TITO_TICKET_TYPE.JACKPOT;
          _sql_cmd.Parameters.Add("@pOffline", SqlDbType.Int).Value = TITO_TICKET_TYPE.OFFLINE;
          _sql_cmd.Parameters.Add("@pPromoRE", SqlDbType.Int).Value = TITO_TICKET_TYPE.PROMO_REDEEM;
          _sql_cmd.Parameters.Add("@pPromoNR", SqlDbType.Int).Value = TITO_TICKET_TYPE.PROMO_NONREDEEM;
          _sql_cmd.Parameters.Add("@pRedeemed", SqlDbType.Int).Value = TITO_TICKET_STATUS.REDEEMED;
          _sql_cmd.Parameters.Add("@pDiscarded", SqlDbType.Int).Value = TITO_TICKET_STATUS.DISCARDED;
          _sql_cmd.Parameters.Add("@pPartialCollectionTypeBoth", SqlDbType.Int).Value = FileCollection.PartialCollectionType.Both;

          Log.Message(String.Format("CancelMoneyCollection MC_COLLECTED_BILL_AMOUNT: {0}, Collection id: {1}", _v_bill_amount, m_type_new_collection.money_collection_id));

          // Zero means no ticket or collection row changed. Otherwise FromMoneyCollection2Cage
          // goes on to reopen the cashier session, and that result becomes the return value.
          if (_sql_cmd.ExecuteNonQuery() == 0)
          {
            _should_be_one_row_gaff = false;
          }

          else if (this.OperationType == CageOperationType.FromMoneyCollection2Cage)
          {
            _should_be_one_row_gaff = RollbackCashierSessionInfo(SqlTrx);
          }
        }
      }
      catch (Exception _ex)
      {
        // The exception is logged and swallowed; the partly run batch stays in SqlTrx for the
        // caller to roll back.
        Log.Exception(_ex);

        return false;
      }

      return _should_be_one_row_gaff;
    }
  } // Cage_gui
}

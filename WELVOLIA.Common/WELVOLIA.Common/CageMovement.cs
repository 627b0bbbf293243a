// CageMovement: the cage movement of a terminal collection or refill (CAGE_MOVEMENTS, its details in
// CAGE_MOVEMENT_DETAILS and its pending row in CAGE_PENDING_MOVEMENTS), inside the caller's transaction.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.Common
{
  /// <summary>
  /// The methods keep no state between calls and all work on the caller's SqlTransaction without
  /// committing. Each returns false on failure, usually after logging, so the caller decides
  /// whether to roll back the whole set of changes.
  /// </summary>
  public class CageMovement
  {
    /// <summary>
    /// Creates the cage movement of the terminal's cashier session on its cage session (the open or default one of
    /// the gaming day), with one detail row per denomination counted, and leaves it pending (for the cage, or for
    /// the TITO collection) in CAGE_PENDING_MOVEMENTS.
    /// </summary>
    public Boolean InsertCageMovements(CashierSessionInfo TerminalCashierSession, TerminalDenominations TerminalDenominations,
                                       CageOperationType OperationType, CageStatus Status, PendingMovementType PendingType,
                                       Int64? MoneyCollectionId, out Int64 CageMovementId, SqlTransaction SqlTrx)
    {
      Int64 _cage_session_id;

      // Every early return starts from 0, but once CreateCageMovement succeeds a later failure
      // returns false with the new movement's id already in CageMovementId.
      CageMovementId = 0;

      try
      {
        // The cage session comes from the cashier session and its gaming day; without one, nothing
        // is written.
        if (!Cage.GetOpenOrDefaultCageSessionId(TerminalCashierSession.CashierSessionId, out _cage_session_id,
                                                TerminalCashierSession.GamingDay, SqlTrx, TerminalCashierSession.UserId))
        {
          Log.Error(String.Format("CageMovement.InsertCageMovements: no cage session for cashier session {0}",
                                  TerminalCashierSession.CashierSessionId));

          return false;
        }

        // A null MoneyCollectionId is passed as -1, and success also needs a non-zero id, so a
        // reported success that leaves 0 is treated as a failure.
        if (!Cage.CreateCageMovement(_cage_session_id, TerminalCashierSession, OperationType, Status,
                                     MoneyCollectionId.HasValue ? MoneyCollectionId.Value : -1, out CageMovementId,
                                     null, CASHIER_MOVEMENT.NOT_SET, 0, SqlTrx) || CageMovementId == 0)
        {
          Log.Error(String.Format("CageMovement.InsertCageMovements: cage movement of cashier session {0} not created",
                                  TerminalCashierSession.CashierSessionId));

          return false;
        }

        // Details are written after the movement exists because each row carries its id;
        // InsertMovementDetails logs its own failed row.
        if (!InsertMovementDetails(CageMovementId, TerminalDenominations, SqlTrx))
        {
          return false;
        }

        // The pending row comes last, so a movement becomes pending only once all its details are
        // in.
        if (!Cage.CreateCagePendingMovement(CageMovementId, SqlTrx))
        {
          Log.Error(String.Format("CageMovement.InsertCageMovements: pending movement {0} ({1}) not created", CageMovementId, PendingType));

          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // InsertCageMovements

    /// <summary>
    /// Sets the status of the movement and moves it to the cashier session given; the cage user and the money
    /// collection too when given. With PendingAgain it goes back to the cage's pending movements.
    /// </summary>
    public Boolean UpdateMovement(Int64 CageMovementId, Int64 CashierSessionId, Boolean PendingAgain, Int64? UserCageId,
                                  Int64? MoneyCollectionId, CageStatus Status, SqlTransaction SqlTrx)
    {
      // The SET list grows with the optional values, and each parameter below is added under the
      // same condition so the text and parameters match; for example, UserCageId null with
      // MoneyCollectionId 5 sets status, session and collection only.
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   CAGE_MOVEMENTS                               ");
        _sb.AppendLine("    SET   CGM_STATUS             = @pStatus            ");
        _sb.AppendLine("        , CGM_CASHIER_SESSION_ID = @pCashierSessionId  ");
        if (UserCageId.HasValue)
        {
          _sb.AppendLine("        , CGM_USER_CAGE_ID       = @pUserCageId        ");
        }
        if (MoneyCollectionId.HasValue)
        {
          _sb.AppendLine("        , CGM_MC_COLLECTION_ID   = @pCollectionId      ");
        }
        _sb.AppendLine("  WHERE   CGM_MOVEMENT_ID        = @pMovementId        ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Status;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = CageMovementId;
          if (UserCageId.HasValue)
          {
            _cmd.Parameters.Add("@pUserCageId", SqlDbType.BigInt).Value = UserCageId.Value;
          }
          if (MoneyCollectionId.HasValue)
          {
            _cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId.Value;
          }

          // An unknown movement id updates 0 rows and gives false.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("CageMovement.UpdateMovement: cage movement {0} not updated", CageMovementId));

            return false;
          }
        }

        // The new pending row is added after the update; if it fails, the update stays in the
        // transaction for the caller to keep or roll back.
        if (PendingAgain && !Cage.CreateCagePendingMovement(CageMovementId, SqlTrx))
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateMovement

    /// <summary>
    /// Deletes the detail rows (denominations) of the movement; a movement without details is no error.
    /// </summary>
    public Boolean DeleteMovementDetails(Int64 CageMovementId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" DELETE   CAGE_MOVEMENT_DETAILS           ");
        _sb.AppendLine("  WHERE   CMD_MOVEMENT_ID = @pMovementId  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = CageMovementId;
          // The deleted-row count is ignored, so deleting 0 rows still returns true; only an
          // exception gives false.
          _cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DeleteMovementDetails

    /// <summary>
    /// One CAGE_MOVEMENT_DETAILS row per denomination with a quantity: quantity, denomination, currency (its
    /// three-letter code) and cage currency type; no chip.
    /// </summary>
    private Boolean InsertMovementDetails(Int64 CageMovementId, TerminalDenominations TerminalDenominations, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      String _iso_code;

      // Null denominations mean a movement without details, which is not an error.
      if (TerminalDenominations == null)
      {
        return true;
      }

      // The statement text is built once and reused, with a new command and fresh parameters for
      // each denomination.
      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT INTO   CAGE_MOVEMENT_DETAILS    ");
      _sb.AppendLine("             ( CMD_MOVEMENT_ID          ");
      _sb.AppendLine("             , CMD_QUANTITY             ");
      _sb.AppendLine("             , CMD_DENOMINATION         ");
      _sb.AppendLine("             , CMD_ISO_CODE             ");
      _sb.AppendLine("             , CMD_CHIP_ID              ");
      _sb.AppendLine("             , CMD_CAGE_CURRENCY_TYPE ) ");
      _sb.AppendLine("      VALUES ( @pMovementId             ");
      _sb.AppendLine("             , @pQuantity               ");
      _sb.AppendLine("             , @pDenomination           ");
      _sb.AppendLine("             , @pIsoCode                ");
      _sb.AppendLine("             , NULL                     ");
      _sb.AppendLine("             , @pCageCurrencyType )     ");

      foreach (TerminalCurrencyItem _item in TerminalDenominations.DenominationsWithQuantity)
      {
        // The code falls back from the item's currency to the collection's and then to empty, and
        // is cut to the parameter's three characters; for example, "EURX" becomes "EUR".
        _iso_code = _item.IsoCode ?? TerminalDenominations.IsoCode ?? String.Empty;
        if (_iso_code.Length > 3)
        {
          _iso_code = _iso_code.Substring(0, 3);
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = CageMovementId;
          // Quantity.Value throws when the item has no quantity; with no try here,
          // InsertCageMovements catches and logs it and returns false.
          _cmd.Parameters.Add("@pQuantity", SqlDbType.Int).Value = (Int32)_item.Quantity.Value;
          _cmd.Parameters.Add("@pDenomination", SqlDbType.Money).Value = _item.Denomination;
          _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).Value = _iso_code;
          _cmd.Parameters.Add("@pCageCurrencyType", SqlDbType.BigInt).Value = (Int64)_item.CageCurrencyType;

          // The first row that fails stops the loop, and rows already inserted stay in the
          // caller's transaction.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("CageMovement.InsertMovementDetails: detail {0} {1} of movement {2} not inserted",
                                    _iso_code, _item.Denomination, CageMovementId));

            return false;
          }
        }
      }

      return true;
    } // InsertMovementDetails
  } // CageMovement
}

/*
 * Keeps cage meters and cage concept movement records in step with cashier sessions, cage sessions
 * and cage movements. Meter changes go through stored procedures (CageUpdateMeter,
 * CageUpdateSystemMeters, CageCreateMeters, CageStockOnCloseSession), while configuration, detail
 * and read queries use inline parameterized SQL, mostly inside the caller's SqlTransaction. When a
 * cashier session closes, its grouped movements are read, each row becomes a per-concept meter
 * update plus a CageConceptMovementDetail, and the details are merged by
 * GroupCageConceptMovementList. Such details can be stored under a cage movement with
 * CreateCageConceptsMovementDetails, and UndoCageMeters later reads stored details back and
 * applies their negated amounts. Many overloads take a VaultId, which reaches the database only
 * when gaming hall mode and the Cage Multicage.Enabled parameter are both on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using static WELVOLIA.Common.Catalog;
using Bralavia.Logger;
using Bralavia.Enums;
using Bralavia.Database;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.Constants.Legacy.CageMeters;

namespace WELVOLIA.Common
{
  public partial class CageMeters
  {

    #region Methods

    public static Boolean UpdateCageMeters(Decimal ValueIn, Decimal ValueOut, Int64? CageSessionId, Int64 SurceTargetId, Int64 ConceptId, String IsoCode, CageCurrencyType CageCurrencyType, UpdateCageMetersOperationType OperationType, UpdateCageMetersgetGetSessionMode SessionGetMode, out Decimal ResultMeters, out Decimal ResultSessionMeters, SqlTransaction Trx)
    {
      return UpdateCageMeters(ValueIn, ValueOut, CageSessionId, SurceTargetId, ConceptId, IsoCode, CageCurrencyType, OperationType,
                              SessionGetMode, out ResultMeters, out ResultSessionMeters, Trx, 0);
    }

    /// <summary>
    /// Runs CageUpdateMeter inside Trx and reads one row back: column 0 becomes ResultMeters and
    /// column 1 ResultSessionMeters. It returns false, with both outputs 0, when no row comes back
    /// or when anything throws; the exception is logged and not rethrown. Trx must carry an open
    /// connection, since the command is built from Trx.Connection.
    /// </summary>
    public static Boolean UpdateCageMeters(Decimal ValueIn, Decimal ValueOut, Int64? CageSessionId, Int64 SurceTargetId, Int64 ConceptId, String IsoCode, CageCurrencyType CageCurrencyType, UpdateCageMetersOperationType OperationType, UpdateCageMetersgetGetSessionMode SessionGetMode, out Decimal ResultMeters,
                               out Decimal ResultSessionMeters, SqlTransaction Trx, int VaultId)
    {
      SqlParameter _param;

      // Outputs start at zero so that every false return leaves defined values for callers that
      // read them anyway.
      ResultMeters = 0;
      ResultSessionMeters = 0;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("CageUpdateMeter", Trx.Connection, Trx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;

          _param         = _cmd.Parameters.Add("@pValueIn", SqlDbType.Money);
          _param.Value   = ValueIn;
          _param         = _cmd.Parameters.Add("@pValueOut", SqlDbType.Money);
          _param.Value   = ValueOut;

          // A null CageSessionId is sent as DBNull, so the procedure receives SQL NULL; the
          // callers here pass null when no cage session could be found for a cashier session.
          if (CageSessionId == null)
          {
            _param = _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt);
            _param.Value = System.DBNull.Value;
          }
          else
          {
            _param = _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt);
            _param.Value = CageSessionId;
          }

          _param         = _cmd.Parameters.Add("@pConceptId", SqlDbType.BigInt);
          _param.Value   = ConceptId;
          _param         = _cmd.Parameters.Add("@pSourceTagetId", SqlDbType.BigInt);
          _param.Value   = SurceTargetId;
          _param         = _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar);
          _param.Value   = IsoCode;
          _param         = _cmd.Parameters.Add("@pCageCurrencyType", SqlDbType.Int);
          // The enum values for currency type, operation and session mode go into Int parameters
          // as their underlying integers, so reordering those enums changes what the procedure
          // receives.
          _param.Value   = CageCurrencyType;
          _param         = _cmd.Parameters.Add("@pOperation", SqlDbType.Int);
          _param.Value   = OperationType;
          _param         = _cmd.Parameters.Add("@pSessionGetMode", SqlDbType.Int);
          _param.Value   = SessionGetMode;

          // The vault parameter is added only in multicage gaming hall mode; otherwise the call
          // carries no vault parameter at all.
          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false))
          {
            _param = _cmd.Parameters.Add("@pVaultId", SqlDbType.Int);
            _param.Value = VaultId;
          }

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            // An empty result means the meter row was not updated; the log line records concept,
            // currency and amounts so the failing combination can be traced.
            if (!_sql_reader.Read())
            {
              Log.Error("WELVOLIA.Common.Cage.UpdateCageMeters. Can't update table CAGE_METERS. Description:" + ConceptId
                       + ", IsoCode:" + IsoCode + ", OperationType:" + OperationType + ", ValueIn:" + ValueIn + ", ValueOut:" + ValueOut);

              ResultMeters = 0;
              ResultSessionMeters = 0;

              return false;
            }

            // GetDecimal needs both columns to be non-null decimals; a NULL or another type throws
            // and ends up in the catch below as a failure.
            ResultMeters = _sql_reader.GetDecimal(0);
            ResultSessionMeters = _sql_reader.GetDecimal(1);
          }

          return true;

        }
      }
      catch (Exception _ex)
      {
        // The exception does not propagate, so a failure reaches callers only through the false
        // return.
        Log.Exception(_ex);
      }

      return false;
    } //UpdateCageMeters

    /// <summary>
    /// Overload for callers without a vault; the 0 it passes is treated as no vault because the
    /// full overload checks VaultId &gt; 0.
    /// </summary>
    public static Boolean CashierSessionClose_UpdateCageSystemMeters(Int64 CashierSessionId, SqlTransaction Trx)
    {
      return CashierSessionClose_UpdateCageSystemMeters(CashierSessionId, Trx, 0);
    }

    /// <summary>
    /// Calls CageUpdateSystemMeters with the closing flag set to true. The result is true once the
    /// procedure runs without throwing; the number of rows it touched is not checked.
    /// </summary>
    public static Boolean CashierSessionClose_UpdateCageSystemMeters(Int64 CashierSessionId, SqlTransaction Trx, int VaultId)
    {
      SqlParameter _param;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("CageUpdateSystemMeters", Trx.Connection, Trx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;

          _param = _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt);
          _param.Value = CashierSessionId;
          _param = _cmd.Parameters.Add("@pIsClosingCashierSession", SqlDbType.Bit);
          _param.Value = true;

          // The vault is sent only when gaming hall mode and multicage are on and a positive
          // VaultId was given.
          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", true) && VaultId > 0)
          {
            _param = _cmd.Parameters.Add("@pVaultId", SqlDbType.Int);
            _param.Value = VaultId;
          }

          _cmd.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } //CashierSessionClose_UpdateCageSystemMeters

    /// <summary>
    /// Same procedure as the closing variant, but with the flag false for a reopened cashier
    /// session. It sends no vault id, whatever the multicage settings are.
    /// </summary>
    public static Boolean CashierSessionReopen_UpdateCageSystemMeters(Int64 CashierSessionId, SqlTransaction Trx)
    {
      SqlParameter _param;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("CageUpdateSystemMeters", Trx.Connection, Trx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;

          _param = _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt);
          _param.Value = CashierSessionId;
          _param = _cmd.Parameters.Add("@pIsClosingCashierSession", SqlDbType.Bit);
          _param.Value = false;

          _cmd.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } //CashierSessionReopen_UpdateCageSystemMeters

    //------------------------------------------------------------------------------
    // PURPOSE:   Insert new CageMeter for a Target Type and currency type
    //
    //  PARAMS:
    //      - INPUT:  
    //
    // RETURNS:
    //
    //   NOTES:
    public static Boolean CreateCageMeters(Int64 SourceTargetId, Int64 ConceptId, Int64 CageSessionId, CreateCageMetersOption CreateMetersOption, SqlTransaction Trx)
    {
      // Forwards with VaultId 0, so no vault parameter is sent.
      return CreateCageMeters(SourceTargetId, ConceptId, CageSessionId, CreateMetersOption, Trx, 0);
    }

    /// <summary>
    /// Runs CageCreateMeters for one source target and concept pair in a cage session.
    /// CreateMetersOption is sent as an integer and selects how the procedure treats meters (the
    /// callers here use NotUpdate, ResetToZero and ResetToSystem). Returns true whenever the call
    /// does not throw.
    /// </summary>
    public static Boolean CreateCageMeters(Int64 SourceTargetId, Int64 ConceptId, Int64 CageSessionId, CreateCageMetersOption CreateMetersOption, SqlTransaction Trx, int VaultId)
    {
      SqlParameter _param;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("CageCreateMeters", Trx.Connection, Trx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;

          _param = _cmd.Parameters.Add("@pSourceTargetId", SqlDbType.BigInt);
          _param.Value = SourceTargetId;
          _param = _cmd.Parameters.Add("@pConceptId", SqlDbType.BigInt);
          _param.Value = ConceptId;
          _param = _cmd.Parameters.Add("@pCageSessionId", SqlDbType.BigInt);
          _param.Value = CageSessionId;
          _param = _cmd.Parameters.Add("@CreateMetersOption", SqlDbType.Int);
          _param.Value = CreateMetersOption;

          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false) && VaultId > 0)
          {
            _param = _cmd.Parameters.Add("@pVaultId", SqlDbType.Int);
            _param.Value = VaultId;
          }

          _cmd.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } //CreateCageMeters

    //------------------------------------------------------------------------------
    // PURPOSE:   Method used to update cage meters when a cashier session is closed.
    //            returns a dictionary to complement the conceptsCashierMatrix
    //            with the cage's cashier session's updated meters tips.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CashierSessionId
    //          - SqlTransaction
    //
    //      - OUTPUT:
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean CashierSessionClose_UpdateCageMeters(Int64 CashierSessionId, out DataTable ConceptsCashierMovements, out List<CageConceptMovementDetail> cageConceptMovementDetails, SqlTransaction Trx)
    {
      // Forwards with VaultId 0, which selects the non-vault branch for every row.
      return CashierSessionClose_UpdateCageMeters(CashierSessionId, out ConceptsCashierMovements, out cageConceptMovementDetails, Trx, 0);
    }

    /// <summary>
    /// Reads the session's grouped concept movements, applies each row to the cage meters through
    /// UpdateCageMeters and builds one CageConceptMovementDetail per row, merged at the end. Both
    /// outputs are fresh objects even on failure, and ConceptsCashierMovements is replaced by the
    /// table read from the database. The return value is the success of the last meter update made.
    /// </summary>
    public static Boolean CashierSessionClose_UpdateCageMeters(Int64 CashierSessionId, out DataTable ConceptsCashierMovements, out List<CageConceptMovementDetail> cageConceptMovementDetails, SqlTransaction Trx, int VaultId)
    {
      Int32 _concept_id;
      Decimal _result;
      Decimal _total_amount;
      Boolean _concepts_exist;
      Int64 _cashier_concept_id;
      Boolean _no_session;
      Int64 _cage_session_id;
      Boolean _cage_auto;

      ConceptsCashierMovements = new DataTable();
      cageConceptMovementDetails = new List<CageConceptMovementDetail>();

      // If the movements cannot be read, no meter is touched and the method returns false with an
      // empty detail list.
      if (!CageMeters.GetCashierConceptMovements(CashierSessionId, out ConceptsCashierMovements, Trx))
      {

        return false;
      }

      // Auto mode is read once, before the loop, and decides the cancel type of every detail built
      // below.
      _cage_auto = Cage.IsCageAutoMode();

      try
      {
        _no_session = false;
        // A cashier session with no linked cage session is not an error; its meters are then
        // updated with a null session id.
        if (!Cage.GetCageSessionIdFromCashierSessionId(CashierSessionId, out _cage_session_id, Trx))
        {
          _no_session = true;
        }

        _concepts_exist = true;
        // The loop condition stops after the first failed meter update, so later rows are neither
        // applied nor turned into details.
        for (int _idx_row = 0; _concepts_exist && _idx_row < ConceptsCashierMovements.Rows.Count; _idx_row++)
        {
          DataRow _row;

          _row = ConceptsCashierMovements.Rows[_idx_row];

          // CM_TYPE is unboxed as Int32, so the column must hold an int; the value is then widened
          // into the Int64 variable.
          _cashier_concept_id = (Int32)_row["CM_TYPE"];

          // A movement type holds the concept as an offset from one of two bases. A type of
          // CONCEPT_INI + 7 and a type of CONCEPT_CLOSING_INI + 7 both give concept 7; this
          // comparison picks the base, so the opening range must lie wholly below
          // CONCEPT_CLOSING_INI.
          if (_cashier_concept_id < (Int64)CASHIER_MOVEMENT.CONCEPT_CLOSING_INI)
          {
            _concept_id = (Int32)_cashier_concept_id - (Int32)CASHIER_MOVEMENT.CONCEPT_INI;
          }
          else
          {
            _concept_id = (Int32)_cashier_concept_id - (Int32)CASHIER_MOVEMENT.CONCEPT_CLOSING_INI;
          }
          CageConceptMovementCancelType _cancel_type;
          // Both branches make the same meter update; only the multicage branch passes VaultId.
          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false) && VaultId > 0)
          {
            // CM_ADD_AMOUNT goes in as value in and CM_SUB_AMOUNT as value out, with operation ADD
            // and the current session mode. The meter totals returned through the out parameters
            // are not used here.
            _concepts_exist = UpdateCageMeters((Decimal)_row["CM_ADD_AMOUNT"], (Decimal)_row["CM_SUB_AMOUNT"],
                                           (_no_session ? (Int64?)null : _cage_session_id),
                                           (Int64)CageSystemSourceTarget.CashierSessionClosing, _concept_id,
                                           (String)_row["CM_CURRENCY_ISO_CODE"], (CageCurrencyType)_row["CM_CAGE_CURRENCY_TYPE"],
                                           UpdateCageMetersOperationType.ADD,
                                           UpdateCageMetersgetGetSessionMode.Current,
                                           out _total_amount, out _result, Trx, VaultId);
          }
          else
          {
            _concepts_exist = UpdateCageMeters((Decimal)_row["CM_ADD_AMOUNT"], (Decimal)_row["CM_SUB_AMOUNT"],
                                           (_no_session ? (Int64?)null : _cage_session_id),
                                           (Int64)CageSystemSourceTarget.CashierSessionClosing, _concept_id,
                                           (String)_row["CM_CURRENCY_ISO_CODE"], (CageCurrencyType)_row["CM_CAGE_CURRENCY_TYPE"],
                                           UpdateCageMetersOperationType.ADD,
                                           UpdateCageMetersgetGetSessionMode.Current,
                                           out _total_amount, out _result, Trx);
          }

          // The detail keeps one amount per row: the added amount when it is non-zero, otherwise
          // the subtracted one. For add 30 and sub 20 the detail is 30 in the added direction; for
          // add 0 and sub 50 it is 50 in the other direction.
          Boolean _total_add_amount = (Decimal)_row["CM_ADD_AMOUNT"] != 0;
          Decimal _total_amount_aux = _total_add_amount ? (Decimal)_row["CM_ADD_AMOUNT"] : (Decimal)_row["CM_SUB_AMOUNT"];
          // Outside auto mode details carry cancel type None, which UndoCageMeters skips. In auto
          // mode the direction of the amount picks Cage_To_CashierClose or Cage_From_CashierClose,
          // which UndoCageMeters later turns back into a negative value in or value out.
          if (!_cage_auto) _cancel_type= CageConceptMovementCancelType.None;
          else
          _cancel_type = _total_add_amount ? CageConceptMovementCancelType.Cage_To_CashierClose : CageConceptMovementCancelType.Cage_From_CashierClose;
          // The detail is added even for a row whose meter update just failed, because the loop
          // condition is checked only after this step.
          cageConceptMovementDetails.Add(new CageConceptMovementDetail()
          {
            TotalAmount = _total_amount_aux,
            CancelType = _cancel_type,
            ConceptId = _concept_id,
            SourceTargetId = (Int64)CageSystemSourceTarget.CashierSessionClosing,
            CurrencyType = (CageCurrencyType)_row["CM_CAGE_CURRENCY_TYPE"],
            ISOCode = (String)_row["CM_CURRENCY_ISO_CODE"]
          });

        }
        // Rows that share source target, concept, currency and cancel type, such as one concept
        // found in both the opening and the closing range, merge into a single detail with the
        // summed amount.
        cageConceptMovementDetails = GroupCageConceptMovementList(cageConceptMovementDetails);

        return _concepts_exist;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } //CashierSessionClose_UpdateCageMeters

    /// <summary>
    /// Uses concept 0 and the cashier-closing source target, with no vault.
    /// </summary>
    public static Boolean UpdateGlobalCageMeters_CashierSessionClose(Int64 CashierSessionId, CageDenominationsItems.CageDenominationsDictionary CageAmounts, out List<CageConceptMovementDetail> cageConceptMovementDetails, SqlTransaction Trx)
    {
      return UpdateCageMeters(CashierSessionId, CageAmounts, CageSystemSourceTarget.CashierSessionClosing,
        0, out cageConceptMovementDetails, Trx);
    }


    /// <summary>
    /// Forwards with VaultId 0.
    /// </summary>
    public static Boolean UpdateCageMeters(Int64 CashierSessionId, CageDenominationsItems.CageDenominationsDictionary CageAmounts, CageSystemSourceTarget sourceTarget, CageConceptId conceptId, 
      out List<CageConceptMovementDetail> cageConceptMovementDetails, SqlTransaction Trx)
    {
      return UpdateCageMeters(CashierSessionId, CageAmounts, sourceTarget, conceptId, out cageConceptMovementDetails, Trx, 0);
    }

    /// <summary>
    /// Adds each denomination total in CageAmounts to the meters of one source target and concept
    /// and returns one merged detail per currency key. A null CageAmounts returns true with an
    /// empty list and no meter change. The first failed update returns false; updates already made
    /// stay in the caller's transaction.
    /// </summary>
    public static Boolean UpdateCageMeters(Int64 CashierSessionId, CageDenominationsItems.CageDenominationsDictionary CageAmounts, CageSystemSourceTarget sourceTarget, CageConceptId conceptId, 
      out List<CageConceptMovementDetail> cageConceptMovementDetails, SqlTransaction Trx, int VaultId)
    {
      Decimal _total_amount;
      Decimal _result;
      Boolean _no_session;
      Int64 _cage_session_id;
      cageConceptMovementDetails = new List<CageConceptMovementDetail>();
      try
      {
        _no_session = false;
        // This lookup uses the overload without Trx, unlike the closing method above. When it
        // fails, the meters are updated with a null session id.
        if (!Cage.GetCageSessionIdFromCashierSessionId(CashierSessionId, out _cage_session_id))
        {
          _no_session = true;
        }
        if (CageAmounts == null)
        {
          return true;
        }
      foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _cage_amount in CageAmounts)
      {
        if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false) && VaultId > 0)
        {
          // Each denomination total is added only as money in. A failed meter update stops the
          // method with false before its detail is recorded.
          if (!UpdateCageMeters(_cage_amount.Value.TotalAmount, 0,
              (_no_session ? (Int64?)null : _cage_session_id),
              (Int64)sourceTarget, (Int64)conceptId, _cage_amount.Key.ISOCode, _cage_amount.Key.Type,
              UpdateCageMetersOperationType.ADD,
              UpdateCageMetersgetGetSessionMode.Current,
              out _total_amount, out _result, Trx, VaultId))
          {
            return false;
          }
        }
        else
        {
          if (!UpdateCageMeters(_cage_amount.Value.TotalAmount, 0,
              (_no_session ? (Int64?)null : _cage_session_id),
              (Int64)sourceTarget, (Int64)conceptId, _cage_amount.Key.ISOCode, _cage_amount.Key.Type,
              UpdateCageMetersOperationType.ADD,
              UpdateCageMetersgetGetSessionMode.Current,
              out _total_amount, out _result, Trx))
          {
            return false;
          }
        }
        // Every detail here is marked Cage_To_CashierClose, so undoing the movement later turns
        // each amount into a negative value in. Concept and source target ids are narrowed to
        // Int32 when placed in the detail.
        cageConceptMovementDetails.Add(new CageConceptMovementDetail()
          {
            TotalAmount = _cage_amount.Value.TotalAmount,
            CancelType = CageConceptMovementCancelType.Cage_To_CashierClose,
            ConceptId = (Int32)conceptId,
            SourceTargetId = (Int32)sourceTarget,
            CurrencyType = _cage_amount.Key.Type,
            ISOCode = _cage_amount.Key.ISOCode
          });
      }

      // Keys that repeat, meaning the same currency code and type, are summed into one detail.
      cageConceptMovementDetails = GroupCageConceptMovementList(cageConceptMovementDetails);
      return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } //UpdateCageMeters
    /// <summary>
    /// Add a CageConceptMovementDetail item to the list: if the object already in list => sum TotalAmout
    /// </summary>
    /// <param name="cageConceptMovementDetails"></param>
    public static List<CageConceptMovementDetail> GroupCageConceptMovementList(List<CageConceptMovementDetail> cageConceptMovementDetails)
    {
      // Builds a new list of new detail objects, so the input list and its items stay unchanged by
      // the summing. Each lookup is linear, so cost grows with the square of the list length.
      // Order follows first appearance: [A 100, B 20, A 50] becomes [A 150, B 20].
      List<CageConceptMovementDetail> newCageConceptsMovementDetails = new List<CageConceptMovementDetail>();
      foreach (CageConceptMovementDetail concept in cageConceptMovementDetails)
      {
        // All five fields must match; two details that differ only in cancel type stay separate.
        CageConceptMovementDetail conceptDetails = newCageConceptsMovementDetails.Find(x => x.SourceTargetId == concept.SourceTargetId && x.ConceptId == concept.ConceptId && x.ISOCode == concept.ISOCode && x.CurrencyType == concept.CurrencyType && x.CancelType == concept.CancelType);
        if (conceptDetails != null)
        {
          conceptDetails.TotalAmount += concept.TotalAmount;
        }
        else
        {
          newCageConceptsMovementDetails.Add(new CageConceptMovementDetail()
          {
            TotalAmount = concept.TotalAmount,
            CancelType = concept.CancelType,
            ConceptId = concept.ConceptId,
            SourceTargetId = concept.SourceTargetId,
            CurrencyType = concept.CurrencyType,
            ISOCode = concept.ISOCode
          });
        }
      }
      return newCageConceptsMovementDetails;
    }
    //------------------------------------------------------------------------------
    // PURPOSE:   Creates a cage source target concept.
    //
    //  PARAMS:
    //      - INPUT:
    //          - ConceptId
    //          - SourceTargetId
    //          - Type
    //          - OnlyNationalCurrency
    //          - CashierAction
    //          - Enabled
    //          - PriceFactor
    //          - SqlTransaction
    //
    //      - OUTPUT:
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean CreateCageSourceTargetConcepts(Int64 ConceptId, Int64 SourceTargetId, CageSourceTargetType Type, Boolean OnlyNationalCurrency, CageSourceTargetCashierAction CashierAction, Boolean Enabled, Decimal PriceFactor, SqlTransaction Trx)
    {
      // Inserts one configuration row and succeeds only if exactly one row was written; any other
      // count is logged and returns false. Enum values go into Int parameters as their integers.
      try
      {
        StringBuilder _sql_txt = new StringBuilder();

        _sql_txt.AppendLine("     INSERT INTO   CAGE_SOURCE_TARGET_CONCEPTS ");
        _sql_txt.AppendLine("                 ( CSTC_CONCEPT_ID ");
        _sql_txt.AppendLine("                 , CSTC_SOURCE_TARGET_ID ");
        _sql_txt.AppendLine("                 , CSTC_TYPE ");
        _sql_txt.AppendLine("                 , CSTC_ONLY_NATIONAL_CURRENCY ");
        _sql_txt.AppendLine("                 , CSTC_CASHIER_ACTION ");
        _sql_txt.AppendLine("                 , CSTC_ENABLED ");
        _sql_txt.AppendLine("                 , CSTC_PRICE_FACTOR) ");
        _sql_txt.AppendLine("          VALUES ");
        _sql_txt.AppendLine("                 ( @ConceptId ");
        _sql_txt.AppendLine("                 , @SourceTargetId ");
        _sql_txt.AppendLine("                 , @Type ");
        _sql_txt.AppendLine("                 , @OnlyNationalCurrency ");
        _sql_txt.AppendLine("                 , @CashierAction ");
        _sql_txt.AppendLine("                 , @Enabled ");
        _sql_txt.AppendLine("                 , @PriceFactor) ");
        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@ConceptId", SqlDbType.BigInt).Value = ConceptId;
          _cmd.Parameters.Add("@SourceTargetId", SqlDbType.BigInt).Value = SourceTargetId;
          _cmd.Parameters.Add("@Type", SqlDbType.Int).Value = Type;
          _cmd.Parameters.Add("@OnlyNationalCurrency", SqlDbType.Bit).Value = OnlyNationalCurrency;
          _cmd.Parameters.Add("@Enabled", SqlDbType.Bit).Value = Enabled;
          _cmd.Parameters.Add("@PriceFactor", SqlDbType.Decimal).Value = PriceFactor;
          // NotApply is stored as NULL in CSTC_CASHIER_ACTION instead of as its enum value.
          if (CashierAction == CageSourceTargetCashierAction.NotApply)
          {
            _cmd.Parameters.Add("@CashierAction", SqlDbType.Int).Value = DBNull.Value;
          }
          else
          {
            _cmd.Parameters.Add("@CashierAction", SqlDbType.Int).Value = CashierAction;
          }

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("CreateCageSourceTargetConcepts. Cage Meters relation has not been created. ConceptId={0} SourceTargetId={1} Type={2}",
              ConceptId, SourceTargetId, Type));

            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

      }

      return false;

    } // CreateCageSourceTargetConcepts

    //------------------------------------------------------------------------------
    // PURPOSE:   Gets cashier movements from a cashier session.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CashierSessionId
    //          - SqlTransaction
    //
    //      - OUTPUT:
    //          - DtCashierMovements
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean GetCashierConceptMovements(Int64 CashierSessionId, out DataTable DtCashierMovements, SqlTransaction SqlTrx)
    {
      // Reads the cashier session's movements that fall in the concept ranges, summed per movement
      // type, currency code and cage currency type. Column order matters: GetTipOfChips and
      // GetTaxesOfChips read the ISO code at index 1, the currency type at 2 and the added sum at
      // 4.
      DtCashierMovements = new DataTable();

      try
      {
        StringBuilder _sql_txt;

        _sql_txt = new StringBuilder();

        _sql_txt.AppendLine(" SELECT  CM_TYPE ");
        _sql_txt.AppendLine("	     , CM_CURRENCY_ISO_CODE ");
        _sql_txt.AppendLine("	     , CM_CAGE_CURRENCY_TYPE ");
        _sql_txt.AppendLine("	     , SUM(CM_SUB_AMOUNT) CM_SUB_AMOUNT ");
        _sql_txt.AppendLine("	     , SUM(CM_ADD_AMOUNT) CM_ADD_AMOUNT ");
        _sql_txt.AppendLine("    FROM CASHIER_MOVEMENTS_GROUPED_BY_SESSION_ID ");
        _sql_txt.AppendLine("   WHERE CM_SESSION_ID = @pCashierSessionId ");
        // Both ends of the first range are exclusive and the second includes CONCEPT_END, so types
        // equal to CONCEPT_INI or CONCEPT_CLOSING_INI are left out. ExistConceptsMovements counts
        // over an inclusive range instead.
        _sql_txt.AppendLine("     AND (  (CM_TYPE > @pCashierByConceptIn AND CM_TYPE < @pCashierByConceptOut) ");
        _sql_txt.AppendLine("          OR(CM_TYPE > @pCashierByConceptOut AND CM_TYPE <= @pCashierByConceptLast)) ");
        _sql_txt.AppendLine("GROUP BY CM_TYPE, CM_CURRENCY_ISO_CODE, CM_CAGE_CURRENCY_TYPE ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCashierByConceptOut", SqlDbType.Int).Value = CASHIER_MOVEMENT.CONCEPT_CLOSING_INI;
          _cmd.Parameters.Add("@pCashierByConceptIn", SqlDbType.Int).Value = CASHIER_MOVEMENT.CONCEPT_INI;
          _cmd.Parameters.Add("@pCashierByConceptLast", SqlDbType.Int).Value = CASHIER_MOVEMENT.CONCEPT_END;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            // A session with no matching movements yields a table without rows, and the method
            // still returns true.
            _da.Fill(DtCashierMovements);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } //GetCashierConceptMovements

    /// <summary>
    /// Builds a table shaped like the cashier query but taken from one cage session's meters for
    /// one source target, keeping only meters with some value in or out. The added and subtracted
    /// columns come from the details of one cage movement for the meter's cage currency type; the
    /// first column is CSM_CONCEPT_ID instead of CM_TYPE.
    /// </summary>
    public static Boolean GetCashierConceptMovements(long movementID, long cage_session_id, long type_id, out DataTable DtCashierMovements, SqlTransaction SqlTrx)
    {
      DtCashierMovements = new DataTable();

      try
      {
        StringBuilder _sql_txt;

        _sql_txt = new StringBuilder();

        _sql_txt.AppendLine(" SELECT M.CSM_CONCEPT_ID , ");
        _sql_txt.AppendLine(" M.CSM_CAGE_CURRENCY_TYPE CM_CAGE_CURRENCY_TYPE, ");
        _sql_txt.AppendLine(" M.CSM_ISO_CODE CM_CURRENCY_ISO_CODE, ");
        // A detail counts as quantity times denomination, with a quantity of -100 taken as one
        // unit: 3 × 20 gives 60, and -100 with denomination 500 gives 500. Movement types above 99
        // feed CM_ADD_AMOUNT and types below 100 feed CM_SUB_AMOUNT, the other column getting 0.
        // If the movement has no details of that currency type the subquery yields no row and the
        // column is NULL.
        _sql_txt.AppendLine("    (SELECT CASE WHEN C.CGM_TYPE > 99 THEN ISNULL(SUM((CASE WHEN CMD_QUANTITY = -100 THEN 1 ELSE CMD_QUANTITY END) * CMD_DENOMINATION), 0) ELSE 0 END ");
        _sql_txt.AppendLine("          FROM CAGE_MOVEMENT_DETAILS D ");
        _sql_txt.AppendLine("           INNER JOIN CAGE_MOVEMENTS C ON D.CMD_MOVEMENT_ID = C.CGM_MOVEMENT_ID ");
        _sql_txt.AppendLine("          WHERE CMD_MOVEMENT_ID = @pMovementId AND CMD_CAGE_CURRENCY_TYPE = CSM_CAGE_CURRENCY_TYPE");
        _sql_txt.AppendLine("          GROUP BY CMD_CAGE_CURRENCY_TYPE, CMD_ISO_CODE, C.CGM_TYPE ) CM_ADD_AMOUNT, ");
        _sql_txt.AppendLine("    (SELECT CASE WHEN C.CGM_TYPE < 100 THEN ISNULL(SUM((CASE WHEN CMD_QUANTITY = -100 THEN 1 ELSE CMD_QUANTITY END) * CMD_DENOMINATION), 0) ELSE 0 END ");
        _sql_txt.AppendLine("          FROM CAGE_MOVEMENT_DETAILS D ");
        _sql_txt.AppendLine("          INNER JOIN CAGE_MOVEMENTS C ON D.CMD_MOVEMENT_ID = C.CGM_MOVEMENT_ID ");
        _sql_txt.AppendLine("          WHERE CMD_MOVEMENT_ID = @pMovementId AND CMD_CAGE_CURRENCY_TYPE = CSM_CAGE_CURRENCY_TYPE");
        _sql_txt.AppendLine("          GROUP BY CMD_CAGE_CURRENCY_TYPE,CMD_ISO_CODE,  C.CGM_TYPE ) CM_SUB_AMOUNT ");
        _sql_txt.AppendLine(" FROM CAGE_SESSION_METERS M ");
        _sql_txt.AppendLine(" WHERE CSM_SOURCE_TARGET_ID = @pTargetId ");
        _sql_txt.AppendLine(" AND M.CSM_CAGE_SESSION_ID = @pCageSessionId ");
        _sql_txt.AppendLine(" AND ( M.CSM_VALUE_IN > 0 ");
        _sql_txt.AppendLine(" OR M.CSM_VALUE_OUT > 0 ) ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCageSessionId", SqlDbType.BigInt).Value = cage_session_id;
          // type_id is matched against CSM_SOURCE_TARGET_ID.
          _cmd.Parameters.Add("@pTargetId", SqlDbType.BigInt).Value = type_id;
          _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = movementID;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(DtCashierMovements);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } //GetCashierConceptMovements

    //------------------------------------------------------------------------------
    // PURPOSE:   Gets cage source target concepts.
    //
    //  PARAMS:
    //      - INPUT:
    //          - SqlTransaction
    //
    //      - OUTPUT:
    //          - DtCagetSourceTargetConcepts
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean GetCageSourceTargetConcepts(out DataTable DtCageSourceTargetConcepts, SqlTransaction SqlTrx)
    {
      // Reads every configured source target and concept pair with no filter; a NULL enabled flag
      // comes back as 0. Callers unbox CSTC_SOURCE_TARGET_ID and CSTC_CONCEPT_ID as Int64.
      DtCageSourceTargetConcepts = new DataTable();

      try
      {
        StringBuilder _sql_txt = new StringBuilder();

        _sql_txt.AppendLine(" SELECT  CSTC_CONCEPT_ID ");
        _sql_txt.AppendLine(" 	    ,  CSTC_SOURCE_TARGET_ID ");
        _sql_txt.AppendLine(" 	    ,  CSTC_TYPE ");
        _sql_txt.AppendLine(" 	    ,  CSTC_ONLY_NATIONAL_CURRENCY ");
        _sql_txt.AppendLine(" 	    ,  CSTC_CASHIER_ACTION ");
        _sql_txt.AppendLine(" 	    ,  ISNULL(CSTC_ENABLED, 0) CSTC_ENABLED ");
        _sql_txt.AppendLine(" 	    ,  CSTC_PRICE_FACTOR ");
        _sql_txt.AppendLine("   FROM  CAGE_SOURCE_TARGET_CONCEPTS ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(DtCageSourceTargetConcepts);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }


      return false;
    } //GetCageSourceTargetConcepts

    //------------------------------------------------------------------------------
    // PURPOSE:   Updates and creates cage session meters.
    //
    //  PARAMS:
    //      - INPUT:
    //          - SqlTransaction
    //
    //      - OUTPUT:
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean UpdateAndCreateCageSessionMeters(SqlTransaction SqlTrx)
    {
      // Creates meters without a cage session for every configured pair. A pair that fails is
      // logged and ends the loop with a false result; an empty configuration returns true.
      DataTable _dt_cage_concepts;
      Boolean _result;
      DataRow _row;

      _dt_cage_concepts = new DataTable();
      _result = true;

      try
      {
        // 1.Get the Cage concepts.
        if (!CageMeters.GetCageSourceTargetConcepts(out _dt_cage_concepts, SqlTrx))
        {
          Log.Error("Error in UpdateAndCreateCageSessionMeters() ==> GetCageSourceTargetConcepts()");
          return false;
        }

        // 2.Create the cage session meters for unclosed sessions.
        for (int _idx = 0; _result && _idx < _dt_cage_concepts.Rows.Count; _idx++)
        {
          _row = _dt_cage_concepts.Rows[_idx];

          // Cage session 0 and NotUpdate are passed, through the overload without a vault.
          _result = CreateCageMeters((Int64)_row["CSTC_SOURCE_TARGET_ID"], (Int64)_row["CSTC_CONCEPT_ID"],
                                    0/*CageSessionId*/, CreateCageMetersOption.NotUpdate, SqlTrx);
          if (!_result)
          {
            Log.Error(String.Format("Error in UpdateAndCreateCageSessionMeters() ==> CreateCageMeters(). SourceTargetId: {0}; ConceptId: {1}; CreateMetersOption: {2}",
              ((Int64)_row["CSTC_SOURCE_TARGET_ID"]).ToString(), ((Int64)_row["CSTC_CONCEPT_ID"]).ToString(), CreateCageMetersOption.NotUpdate.ToString()));
          }
        }

        return _result;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // UpdateAndCreateCageSessionMeters

    //------------------------------------------------------------------------------
    // PURPOSE:   Method to create a cage session meters when the cage session is 
    //            created after closing a previous ongoing (or not) session.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageSessionId
    //          - SqlTransaction
    //
    //      - OUTPUT:
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean OpenCage_CreateCageSessionMeters(Int64 CageSessionId, SqlTransaction SqlTrx)
    {
      return OpenCage_CreateCageSessionMeters(CageSessionId, SqlTrx, 0);
    }

    /// <summary>
    /// For a newly opened cage session, creates meters for every configured pair, stopping at the
    /// first failure. It returns false without logging when the configuration read or a creation
    /// fails; an empty configuration returns true.
    /// </summary>
    public static Boolean OpenCage_CreateCageSessionMeters(Int64 CageSessionId, SqlTransaction SqlTrx, int VaultId)
    {
      DataTable _dt_cage_concepts;
      Boolean _result;
      DataRow _row;

      _dt_cage_concepts = new DataTable();
      _result = true;

      try
      {
        if (!CageMeters.GetCageSourceTargetConcepts(out _dt_cage_concepts, SqlTrx))
        {

          return false;
        }
        for (int _idx = 0; _result && _idx < _dt_cage_concepts.Rows.Count; _idx++)
        {
          _row = _dt_cage_concepts.Rows[_idx];

          // In multicage mode with a vault the meters start at zero for that vault; otherwise
          // ResetToSystem is used and no vault is sent.
          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false) && VaultId > 0)
          {
            _result = CreateCageMeters((Int64)_row["CSTC_SOURCE_TARGET_ID"], (Int64)_row["CSTC_CONCEPT_ID"],
                                    CageSessionId, CreateCageMetersOption.ResetToZero, SqlTrx, VaultId);
          }
          else
          {
            _result = CreateCageMeters((Int64)_row["CSTC_SOURCE_TARGET_ID"], (Int64)_row["CSTC_CONCEPT_ID"],
                                  CageSessionId, CreateCageMetersOption.ResetToSystem, SqlTrx);
          }

        }

        return _result;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } //OpenCage_CreateCageSessionMeters

    //------------------------------------------------------------------------------
    // PURPOSE:   Delete a cage source target concept.
    //
    //  PARAMS:
    //      - INPUT:
    //          - ConceptId
    //          - SqlTransaction
    //
    //      - OUTPUT:
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean DeleteCageSourceTargetConcepts(Int64 ConceptId, SqlTransaction Trx)
    {
      // Returns true only when exactly one row is deleted. Zero or several rows give false, and
      // rows already deleted remain deleted within the caller's transaction until it is rolled
      // back.
      try
      {
        StringBuilder _sql_txt;

        _sql_txt = new StringBuilder();

        _sql_txt.AppendLine("DELETE FROM   CAGE_SOURCE_TARGET_CONCEPTS");
        _sql_txt.AppendLine("      WHERE   CSTC_SOURCE_TARGET_ID = @pConcept_Id");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pConcept_Id", SqlDbType.BigInt).Value = ConceptId;

          if (_cmd.ExecuteNonQuery() != 1)
          {

            return false;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } //DeleteCageSourceTargetConcepts

    //------------------------------------------------------------------------------
    // PURPOSE:   Delete cage meters.
    //
    //  PARAMS:
    //      - INPUT:
    //          - ConceptId
    //          - SqlTransaction
    //
    //      - OUTPUT:
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean DeleteCageMeters(Int64 ConceptId, SqlTransaction Trx)
    {
      return DeleteCageMeters(ConceptId, Trx, 0);
    }

    /// <summary>
    /// Returns true only when exactly one meter row is deleted; zero or several rows give false,
    /// with the deletion still inside the caller's transaction.
    /// </summary>
    public static Boolean DeleteCageMeters(Int64 ConceptId, SqlTransaction Trx, int VaultId)
    {
      try
      {
        StringBuilder _sql_txt;

        _sql_txt = new StringBuilder();

        _sql_txt.AppendLine("DELETE FROM   CAGE_METERS                       ");
        _sql_txt.AppendLine("      WHERE   CM_SOURCE_TARGET_ID = @pConcept_Id");

        // In multicage mode the delete is narrowed to one vault, so the VaultId 0 from the short
        // overload matches only rows whose CM_VAULT_ID is 0.
        if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false))
        {
          _sql_txt.AppendLine("        AND CM_VAULT_ID = @pVaultId");
        }

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pConcept_Id", SqlDbType.BigInt).Value = ConceptId;
          // The vault parameter is bound in both modes; the SQL text refers to it only when the
          // clause above was appended.
          _cmd.Parameters.Add("@pVaultId", SqlDbType.Int).Value = VaultId;

          if (_cmd.ExecuteNonQuery() != 1)
          {

            return false;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } //DeleteCageMeters

    //------------------------------------------------------------------------------
    // PURPOSE:   Gets the Tip amounts grouped by currencies
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTable
    //
    //      - OUTPUT:
    //          - SortedDictionary <Bralavia.CommonExtended.IsoCurrency, Decimal>
    // 
    // RETURNS: table with the Tips by currencies
    public static SortedDictionary<CurrencyIsoType, Decimal> GetTipOfChips(DataTable ConceptsCashierMovements)
    {
      Int32 _tip_concept_id;
      CurrencyIsoType _iso_code;
      Decimal _currencyAmount;
      SortedDictionary<CurrencyIsoType, Decimal> _dictionaryToReturn;

      // The tips type is CONCEPT_INI plus the Tips concept, so only rows in the opening range are
      // matched; a tips row typed in the closing range is not picked up.
      _tip_concept_id = (Int32)CASHIER_MOVEMENT.CONCEPT_INI + (Int32)CageConceptId.Tips;
      // SortedDictionary orders keys with CurrencyIsoType.SortComparer, and that comparer also
      // decides when two keys count as the same entry.
      _dictionaryToReturn = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());

      // The table must have a CM_TYPE column for the filter. row[1], row[2] and row[4] follow the
      // column order of the first GetCashierConceptMovements query: ISO code, cage currency type
      // read as CurrencyExchangeType, and the summed added amount.
      foreach (DataRow row in ConceptsCashierMovements.Select("CM_TYPE = " + _tip_concept_id))
      {
        _iso_code = new CurrencyIsoType((String)row[1], (CurrencyExchangeType)row[2]);
        _currencyAmount = (Decimal)row[4];

        if (_dictionaryToReturn.ContainsKey(_iso_code))
        {
          _dictionaryToReturn[_iso_code] += _currencyAmount;
        }
        else
        {
          _dictionaryToReturn.Add(_iso_code, _currencyAmount);
        }
      }

      return _dictionaryToReturn;
    }

    //------------------------------------------------------------------------------
    // PURPOSE:   Calculates the TIP amounts of chips
    //
    //  PARAMS:
    //      - INPUT:
    //          - SortedDictionary <Bralavia.CommonExtended.IsoCurrency, Decimal>
    //
    //      - OUTPUT:
    //          - Decimal
    // 
    // RETURNS: the Tip amount of chips converted
    public static Decimal CalculateTips(SortedDictionary<CurrencyIsoType, Decimal> Tips)
    {
      // Converts every tip to national currency and sums the results; an empty dictionary gives 0.
      // Keys whose type is CASINO_CHIP_COLOR and accepted by IsChipsType are skipped. Amounts
      // already in the national code are added unchanged; others go through the CURRENCY exchange
      // for their code and add its gross result.
      Decimal _calculated_amount;
      String _national_currency;

      WELVOLIA.CommonA.CurrencyExchange _exchange;
      CurrencyExchangeResult _ex_result;

      // The national code comes from RegionalOptions.CurrencyISOCode; a key matches it only when
      // its ISO code string is equal.
      _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      _calculated_amount = 0;

      foreach (KeyValuePair<CurrencyIsoType, Decimal> _tip in Tips)
      {

        if (FeatureChips.IsChipsType(_tip.Key.Type) && _tip.Key.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
        {
          continue;
        }

        if (_tip.Key.IsoCode == _national_currency)
        {
          _calculated_amount += _tip.Value;
        }
        else
        {
          _exchange = new WELVOLIA.CommonA.CurrencyExchange();
          _ex_result = new CurrencyExchangeResult();
          // Each foreign-currency entry opens its own DB_TRX to read the rate, separate from any
          // transaction the caller holds. Only the ISO code is passed, so a chip key is converted
          // with the CURRENCY rate for its code.
          using (DB_TRX _db_trx = new DB_TRX())
          {
            WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, _tip.Key.IsoCode, out _exchange, _db_trx.SqlTransaction);
          }
          _exchange.ApplyExchange(_tip.Value, out _ex_result);

          _calculated_amount = _calculated_amount + _ex_result.GrossAmount;
        }

      }

      return _calculated_amount;
    }

    //------------------------------------------------------------------------------
    // PURPOSE:   Gets the Tax amounts grouped by currencies
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTable
    //
    //      - OUTPUT:
    //          - SortedDictionary <Bralavia.CommonExtended.IsoCurrency, Decimal>
    // 
    // RETURNS: table with the Taxes by currencies
    public static SortedDictionary<CurrencyIsoType, Decimal> GetTaxesOfChips(DataTable ConceptsCashierMovements)
    {
      Int32 _tax_concept_id;
      CurrencyIsoType _iso_code;
      Decimal _currencyAmount;
      SortedDictionary<CurrencyIsoType, Decimal> _dictionaryToReturn;

      // Same lookup as for tips but with the ExciseTax concept; again only the opening-range type
      // is matched and index 4, the added sum, is used.
      _tax_concept_id = (Int32)CASHIER_MOVEMENT.CONCEPT_INI + (Int32)CageConceptId.ExciseTax;
      _dictionaryToReturn = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());

      foreach (DataRow row in ConceptsCashierMovements.Select("CM_TYPE = " + _tax_concept_id))
      {
        _iso_code = new CurrencyIsoType((String)row[1], (CurrencyExchangeType)row[2]);
        _currencyAmount = (Decimal)row[4];

        if (_dictionaryToReturn.ContainsKey(_iso_code))
        {
          _dictionaryToReturn[_iso_code] += _currencyAmount;
        }
        else
        {
          _dictionaryToReturn.Add(_iso_code, _currencyAmount);
        }
      }

      return _dictionaryToReturn;
    }

    //------------------------------------------------------------------------------
    // PURPOSE:   Calculates the Tax amounts of chips
    //
    //  PARAMS:
    //      - INPUT:
    //          - SortedDictionary <Bralavia.CommonExtended.IsoCurrency, Decimal>
    //
    //      - OUTPUT:
    //          - Decimal
    // 
    // RETURNS: the Tax amount of chips converted
    public static Decimal CalculateTaxes(SortedDictionary<CurrencyIsoType, Decimal> Taxes)
    {
      // Same conversion as CalculateTips, applied to tax amounts: colour chips skipped, national
      // amounts added as they are, others converted with the CURRENCY rate of their code.
      Decimal _calculated_amount;
      String _national_currency;

      WELVOLIA.CommonA.CurrencyExchange _exchange;
      CurrencyExchangeResult _ex_result;

      _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      _calculated_amount = 0;

      foreach (KeyValuePair<CurrencyIsoType, Decimal> _tax in Taxes)
      {

        if (FeatureChips.IsChipsType(_tax.Key.Type) && _tax.Key.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
        {
          continue;
        }

        if (_tax.Key.IsoCode == _national_currency)
        {
          _calculated_amount += _tax.Value;
        }
        else
        {
          _exchange = new WELVOLIA.CommonA.CurrencyExchange();
          _ex_result = new CurrencyExchangeResult();
          // One DB_TRX per foreign entry, independent of the caller's transaction.
          using (DB_TRX _db_trx = new DB_TRX())
          {
            WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, _tax.Key.IsoCode, out _exchange, _db_trx.SqlTransaction);
          }
          _exchange.ApplyExchange(_tax.Value, out _ex_result);

          _calculated_amount = _calculated_amount + _ex_result.GrossAmount;
        }

      }

      return _calculated_amount;
    }

    /// <summary>
    /// Counts the cashier session's movements of one currency code and cage type whose type lies
    /// from CONCEPT_INI to CONCEPT_END inclusive. Returns true with Exists set once the count is
    /// read; on an error it returns false with Exists still false.
    /// </summary>
    public static Boolean ExistConceptsMovements(Int64 CashierSessionId, String IsoCode, CageCurrencyType CageCurrencyType, out Boolean Exists, SqlTransaction SqlTrx)
    {
      Exists = false;
      try
      {
        StringBuilder _sql_txt;
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine(" SELECT  COUNT(*) ");
        _sql_txt.AppendLine("         FROM CASHIER_MOVEMENTS_GROUPED_BY_SESSION_ID ");
        _sql_txt.AppendLine("        WHERE CM_SESSION_ID = @pCashierSessionId ");
        _sql_txt.AppendLine("          AND CM_TYPE >= @pCashierByConceptIn ");
        _sql_txt.AppendLine("          AND CM_TYPE <= @pCashierByConceptLast ");
        _sql_txt.AppendLine("          AND CM_CURRENCY_ISO_CODE = @pIsoCode ");
        _sql_txt.AppendLine("          AND CM_CAGE_CURRENCY_TYPE = @pCageCurrencyType ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.Parameters.Add("@pCashierByConceptIn", SqlDbType.BigInt).Value   = CASHIER_MOVEMENT.CONCEPT_INI;
          _cmd.Parameters.Add("@pCashierByConceptLast", SqlDbType.BigInt).Value = CASHIER_MOVEMENT.CONCEPT_END;
          _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = IsoCode;
          _cmd.Parameters.Add("@pCageCurrencyType", SqlDbType.Int).Value = CageCurrencyType;
          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              // COUNT(*) is read as Int32; any count above zero sets Exists.
              Exists = (_sql_reader.GetInt32(0) > 0);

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
    } // ExistConceptsMovements

    /// <summary>
    /// Inserts every detail under movementId and stops at the first failed insert with false; rows
    /// inserted before it stay in the transaction. An empty list returns true without touching the
    /// database.
    /// </summary>
    public static Boolean CreateCageConceptsMovementDetails(Int64 movementId, List<CageConceptMovementDetail> cageConceptsMovementDetails, SqlTransaction sqlTrx)
    {
      foreach (CageConceptMovementDetail _cageConceptMovementDetail in cageConceptsMovementDetails)
      {
        if (!ExecuteInsertCageConceptMovementDetail(movementId, _cageConceptMovementDetail.TotalAmount,
          _cageConceptMovementDetail.ISOCode, _cageConceptMovementDetail.CurrencyType, _cageConceptMovementDetail.ConceptId, _cageConceptMovementDetail.SourceTargetId, _cageConceptMovementDetail.CancelType, sqlTrx))
        {
          return false;
        }
      }
      return true;
    }
    //------------------------------------------------------------------------------
    // PURPOSE:   Gets cage concept movement details from a list and also considering the cashier session conceptsCashierMovements table.
    //
    //  PARAMS:
    //      - INPUT:
    //          - SourceTargetId
    //          - ItemsValuesTable
    //          - TotalTable
    //          - CurrencyAccepted
    //          - TicketsAmount
    //          - Trx
    //
    //      - OUTPUT:
    //          - List<CageConceptMovementDetail>
    // 
    // RETURNS: the cage concept movement details list.
    public static List<CageConceptMovementDetail> GetCageConceptMovementDetails(Int64 SourceTargetId, DataTable ItemsValuesTable, DataTable TotalTable, DataTable CurrenciesAcepted, SqlTransaction Trx)
    {
      // Forwards with a tickets amount of 0; a national-currency detail of 0 is still produced.
      return GetCageConceptMovementDetails(SourceTargetId, ItemsValuesTable, TotalTable, CurrenciesAcepted, 0, Trx);
    }
    /// <summary>
    /// Builds details from two sources: per-currency totals from TotalTable with concept 0, then
    /// per-concept amounts from ItemsValuesTable. TotalTable is read by position: column 0 is the
    /// ISO code, column 2 the cage currency type, column 11 the row total as text, and column 1 is
    /// parsed only for the skip test. TicketsAmount is always added to the national-currency total,
    /// creating that entry when missing.
    /// </summary>
    public static List<CageConceptMovementDetail> GetCageConceptMovementDetails(Int64 SourceTargetId, DataTable ItemsValuesTable, DataTable TotalTable, DataTable CurrenciesAcepted, Decimal TicketsAmount, SqlTransaction Trx)
    {
      List<CageConceptMovementDetail> _cageConceptMovementsDetails;
      String _currencyCode;
      Decimal _total;

      CurrencyExchangeType _currencyType;

      Dictionary<CurrencyIsoType, Decimal> _currencyTotals;

      CurrencyIsoType _nationalCurrency;
      CurrencyIsoType _currentCurrency;

      CageCurrencyType _cageType;

      _cageConceptMovementsDetails = new List<CageConceptMovementDetail>();
      _nationalCurrency = new CurrencyIsoType(CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.CURRENCY);
      _currentCurrency = new CurrencyIsoType(CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.CURRENCY);

      // The starting Bill value is replaced by each concept row's type before it is used.
      _cageType = CageCurrencyType.Bill;
      _currencyTotals = new Dictionary<CurrencyIsoType, Decimal>();

      // First -- Cage Main table. CAGE_MOVEMENT_DETAILS

      foreach (DataRow row in TotalTable.Rows)
      {
        _currencyCode = row[0].ToString();
        // The cage currency type is mapped to a CurrencyExchangeType for the dictionary key and
        // mapped back with ConvertToCageCurrencyType when details are built, so the two
        // conversions must round-trip.
        _currencyType = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)row[2]);
        _total = 0;

        try
        {
          // An empty total leaves 0, and rows whose total is 0 or negative are ignored.
          if (!String.IsNullOrEmpty(row[11].ToString()))
          {
            _total = Format.ParseCurrency(row[11].ToString());
          }

          if (_total > 0)
          {
            // Skip chips and mielleros for not having a currency code and the chips amount unsigned is 100.
            if ((_currencyCode != "X01" && !FeatureChips.IsChipsType(_currencyType)) || Format.ParseCurrency(row[1].ToString()) != -100)
            {
              // Totals are keyed by code and exchange type; two rows of the same code and type
              // with 100 and 50 give one total of 150.
              if (_currencyTotals.ContainsKey(new CurrencyIsoType(_currencyCode, _currencyType)))
              {
                _currencyTotals[new CurrencyIsoType(_currencyCode, _currencyType)] = _currencyTotals[new CurrencyIsoType(_currencyCode, _currencyType)] + _total;
              }
              else
              {
                _currencyTotals.Add(new CurrencyIsoType(_currencyCode, _currencyType), _total);
              }
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Message("Cage.GetItemsMovementDetails: cannot get data " + _ex);
          // A parse failure is logged and rethrown, so one bad row aborts the whole build instead
          // of being skipped.
          throw _ex;
        }
      }

      // With no national rows and a TicketsAmount of 0, the list still gets a national detail of
      // 0.
      if (_currencyTotals.ContainsKey(_nationalCurrency))
      {
        _currencyTotals[_nationalCurrency] = _currencyTotals[_nationalCurrency] + TicketsAmount;
      }
      else
      {
        _currencyTotals.Add(_nationalCurrency, TicketsAmount);
      }

      // Dictionary enumeration order is not specified, so the order of these details should not be
      // relied on.
      foreach (KeyValuePair<CurrencyIsoType, Decimal> _currency in _currencyTotals)
      {
        _cageConceptMovementsDetails.Add(new CageConceptMovementDetail()
        {
          TotalAmount = _currency.Value,
          CancelType = CageConceptMovementCancelType.None,
          ConceptId = 0,
          SourceTargetId = SourceTargetId,
          CurrencyType = FeatureChips.ConvertToCageCurrencyType(_currency.Key.Type),
          ISOCode = _currency.Key.IsoCode
        });
      }

      // Second -- From Concepts.

      foreach (DataRow row in ItemsValuesTable.Rows)
      {
        _currencyCode = row["CONCEPT_ISO_CODE"].ToString();
        _cageType = (CageCurrencyType)row["CONCEPT_CAGE_CURRENCY_TYPE"];
        // Only non-zero concept amounts become details, so negative amounts are kept. ConceptId is
        // parsed from column 0 as text.
        if (Format.ParseCurrency(row["CONCEPT_AMOUNT"].ToString()) != 0)
        {
          _total = Format.ParseCurrency(row["CONCEPT_AMOUNT"].ToString());
          _cageConceptMovementsDetails.Add(new CageConceptMovementDetail()
          {
            TotalAmount = _total,
            CancelType = CageConceptMovementCancelType.None,
            ConceptId = Int64.Parse(row[0].ToString()),
            SourceTargetId = SourceTargetId,
            CurrencyType = _cageType,
            ISOCode = _currencyCode
          });
        }
      }

      return _cageConceptMovementsDetails;


    } // GetCageConceptMovementDetails
    //------------------------------------------------------------------------------
    // PURPOSE:   Gets items from a movements details and also considering the cashier session conceptsCashierMovements table.
    //
    //  PARAMS:
    //      - INPUT:
    //          - MovementId
    //          - CurrencyAccepted
    //          - ItemsValuesTable
    //
    //      - OUTPUT:
    // 
    // RETURNS: Items values table with the correct amounts.
    public static DataTable GetItemsTableFromMovementsDetails(Int64 MovementId, DataTable ItemsValuesTable, DataTable CurrenciesAccepted)
    {
      // Opens its own DB_TRX for the read and disposes it after the result is produced.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetItemsTableFromMovementsDetails(MovementId, ItemsValuesTable, CurrenciesAccepted, _db_trx.SqlTransaction);
      }
    }
    /// <summary>
    /// Overwrites CONCEPT_AMOUNT in the given table with the stored detail sums of the movement,
    /// matched by concept, ISO code and cage type; the table returned is the same object that was
    /// passed in. Rows with no stored detail keep their amount. If the details cannot be read the
    /// table is returned untouched; an exception midway is logged and leaves rows already changed
    /// as they are.
    /// </summary>
    public static DataTable GetItemsTableFromMovementsDetails(Int64 MovementId, DataTable ItemsValuesTable, DataTable CurrenciesAccepted, SqlTransaction SqlTrx)
    {
      DataTable _details_table;
      DataTable _items_values_table = ItemsValuesTable;
      _details_table = new DataTable();
      String _sql_where;

      if (!CageMeters.GetCageMovementDetailsInfo(MovementId, out _details_table, SqlTrx))
      {

        return _items_values_table;
      }

      try
      {
        String _iso_code;
        Int32 _cage_type;

        foreach (DataRow _row in _items_values_table.Rows)
        {
          _iso_code = _row["CONCEPT_ISO_CODE"].ToString();
          _cage_type = (Int32)_row["CONCEPT_CAGE_CURRENCY_TYPE"];

          // The filter is a DataTable expression, not SQL. GetCageMovementDetailsInfo groups by
          // these three columns, so at most one detail row matches.
          _sql_where = "CCMD_CONCEPT_ID = " + _row["CONCEPT_ID"].ToString()
                       + " AND CCMD_ISO_CODE = '" + _iso_code
                       + "' AND CCMD_CAGE_CURRENCY_TYPE = " + _cage_type.ToString() + " ";

          foreach (DataRow _total_row in _details_table.Select(_sql_where, "CCMD_CONCEPT_ID ASC"))
          {
            // CCMD_VALUE is unboxed directly; a NULL sum would throw and be logged by the catch
            // below.
            _row["CONCEPT_AMOUNT"] = (Decimal)_total_row["CCMD_VALUE"];
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _items_values_table;
    } //GetItemsTableFromMovementsDetails

    //------------------------------------------------------------------------------
    // PURPOSE:   Updates the cage session meters when undo a cage movement.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageMovementId
    //          - OnlyUndoGlobal
    //          - SqlTransaction
    //
    //      - OUTPUT:
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean UndoCageMeters(Int64 CageMovementId, Boolean OnlyUndoGlobal, SqlTransaction SqlTrx)
    {
      return UndoCageMeters(CageMovementId, OnlyUndoGlobal, SqlTrx, 0);
    }

    /// <summary>
    /// Reverses the meter effect of a stored cage movement: it reads the movement's cage session
    /// and default source target, then applies each stored detail that has a cancel type as a
    /// negated ADD. The loop stops at the first failed update and that result is returned. A
    /// movement whose type is not in GetCageMovementInfo's list returns false before any meter
    /// changes.
    /// </summary>
    public static Boolean UndoCageMeters(Int64 CageMovementId, Boolean OnlyUndoGlobal, SqlTransaction SqlTrx, int VaultId)
    {
      Int64 _cage_session_id;
      Int64 _source_target_id;
      CageConceptMovementCancelType _cancel_type;
      DataTable _details_table;
      Int32 _type;
      Int64 _session_id;
      DateTime? _collection_datetime;
      Decimal _result;
      Decimal _total_amount;
      String _iso_code;
      CageCurrencyType _cage_currency_type;
      Int64 _concept_id;

      if (!GetCageMovementInfo(CageMovementId, out _cage_session_id, out _source_target_id, out _type,
                              out _session_id, out _collection_datetime, SqlTrx))
      {

        return false;
      }

      if (!GetCageMovementDetails(CageMovementId, out _details_table, SqlTrx))
      {

        return false;
      }

      try
      {
        Boolean _concepts_exist;

        _cancel_type = CageConceptMovementCancelType.None;

        _concepts_exist = true;
        for (int _idx_row = 0; _concepts_exist && _idx_row < _details_table.Rows.Count; _idx_row++)
        {
          Decimal _in;
          Decimal _out;

          _in = 0;
          _out = 0;

          DataRow _row;
          _row = _details_table.Rows[_idx_row];

          _iso_code = (String)_row["CCMD_ISO_CODE"];
          _concept_id = (Int64)_row["CCMD_CONCEPT_ID"];
          _cage_currency_type = (CageCurrencyType)_row["CCMD_CAGE_CURRENCY_TYPE"];
          // A non-null cancel type also replaces the source target with the one stored on the
          // detail; NULL is treated as None and the row is skipped below.
          if (_row["CCMD_CANCEL_TYPE"] != DBNull.Value)
          {
            _source_target_id = (Int64)_row["CCMD_SOURCETARGET_ID"];
            _cancel_type = (CageConceptMovementCancelType)_row["CCMD_CANCEL_TYPE"];
          }
          else
            _cancel_type = CageConceptMovementCancelType.None;

          // A cancel type other than None that matches neither branch below still reaches
          // UpdateCageMeters, with both amounts 0.
          if (_cancel_type != CageConceptMovementCancelType.None)
          {
            if (_cancel_type == CageConceptMovementCancelType.Cage_To_CashierClose)
            {
              // Only positive stored values are reversed, as a negative value in: a
              // Cage_To_CashierClose detail of 150 gives in -150 and out 0. A NULL or non-positive
              // value gives 0, and the meter call still runs with zero amounts.
              _in = (_row["CCMD_VALUE"]) != DBNull.Value ? (Decimal)_row["CCMD_VALUE"] > 0 ? (Decimal)_row["CCMD_VALUE"] * -1 : 0 : 0;
            }
            if (_cancel_type == CageConceptMovementCancelType.Cage_From_CashierClose)
            {
              // Cage_From_CashierClose reverses the value out the same way: a stored 80 gives out
              // -80.
              _out = (_row["CCMD_VALUE"]) != DBNull.Value ? (Decimal)_row["CCMD_VALUE"] > 0 ? (Decimal)_row["CCMD_VALUE"] * -1 : 0 : 0;
            }

            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false) && VaultId > 0)
            {
              // The update uses the movement's own cage session with session mode NotGet.
              _concepts_exist = UpdateCageMeters(_in, _out, _cage_session_id,
                              _source_target_id,
                              _concept_id,
                              _iso_code, _cage_currency_type,
                              UpdateCageMetersOperationType.ADD,
                              UpdateCageMetersgetGetSessionMode.NotGet,
                              out _total_amount, out _result, SqlTrx, VaultId);
            }
            else
            {
              _concepts_exist = UpdateCageMeters(_in, _out, _cage_session_id,
                                _source_target_id,
                                _concept_id,
                                _iso_code, _cage_currency_type,
                                UpdateCageMetersOperationType.ADD,
                                UpdateCageMetersgetGetSessionMode.NotGet,
                                out _total_amount, out _result, SqlTrx);
            }

          }

        } // for

        // False is returned if a meter update failed and stopped the loop.
        return _concepts_exist;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }

    } //UndoCageMeters

    //------------------------------------------------------------------------------
    // PURPOSE:   Get cage movement information from a cage movement (CAGE_MOVEMENTS).
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageMovementId
    //          - SqlTransaction
    //
    //      - OUTPUT:
    //          - CageSessionId
    //          - SourceTargetId
    //          - CashierSesionId
    //          - Type
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean GetCageMovementInfo(Int64 CageMovementId, out Int64 CageSessionId, 
      out Int64 SourceTargetId, out Int32 Type, out Int64 CashierSessionId, out DateTime? CollectionDateTime, SqlTransaction SqlTrx)
    {
      // Outputs start at defaults so that a false return leaves zeros and a null date.
      CageSessionId = 0;
      SourceTargetId = 0;
      Type = 0;
      CashierSessionId = 0;
      CollectionDateTime = null;

      try
      {
        StringBuilder _sql_txt = new StringBuilder();

        _sql_txt.AppendLine(" SELECT  CGM_CAGE_SESSION_ID ");
        _sql_txt.AppendLine("          , CGM_TYPE ");
        _sql_txt.AppendLine("          , CGM_SOURCE_TARGET_ID ");
        _sql_txt.AppendLine("          , CGM_CASHIER_SESSION_ID ");
        _sql_txt.AppendLine("          , CGM_COLLECTION_DATETIME  ");
        _sql_txt.AppendLine("   FROM  CAGE_MOVEMENTS ");
        _sql_txt.AppendLine("  WHERE  CGM_MOVEMENT_ID = @pMovementId ");
        // Only the listed operation types are matched; a movement of any other type gives no row
        // and a false result.
        _sql_txt.AppendLine("    AND  CGM_TYPE IN(@pToCashier,@pToCustom,@pToGamingTable,@pToTerminal,@pFromCashier,@pFromCashierClosing,@pFromCustom,@pFromGamingTable,@pFromGamingTableClosing,@pFromTerminal, @FromGamingTableDropbox, @FromGamingTableDropboxWithExpected, @pFromCashierTips, @pFromGamingTableTips, @pFromGamingTableTax) ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = CageMovementId;

          _cmd.Parameters.Add("@pToCashier", SqlDbType.BigInt).Value = CageOperationType.FromCashierToCage;
          _cmd.Parameters.Add("@pToCustom", SqlDbType.BigInt).Value = CageOperationType.FromCustomToCage;
          _cmd.Parameters.Add("@pToGamingTable", SqlDbType.BigInt).Value = CageOperationType.FromGamingTableToCage;
          _cmd.Parameters.Add("@pToTerminal", SqlDbType.BigInt).Value = CageOperationType.FromTerminalToCage;

          _cmd.Parameters.Add("@pFromCashier", SqlDbType.BigInt).Value = CageOperationType.FromCageToCashier;
          _cmd.Parameters.Add("@pFromCashierClosing", SqlDbType.BigInt).Value = CageOperationType.FromCageToCashierClosing;
          _cmd.Parameters.Add("@pFromCustom", SqlDbType.BigInt).Value = CageOperationType.FromCageToCustom;
          _cmd.Parameters.Add("@pFromGamingTable", SqlDbType.BigInt).Value = CageOperationType.FromCageToGamingTable;
          _cmd.Parameters.Add("@pFromGamingTableClosing", SqlDbType.BigInt).Value = CageOperationType.FromCageToGamingTableClosing;
          _cmd.Parameters.Add("@FromGamingTableDropbox", SqlDbType.BigInt).Value = CageOperationType.FromCageToGamingTableDropbox;
          _cmd.Parameters.Add("@FromGamingTableDropboxWithExpected", SqlDbType.BigInt).Value = CageOperationType.FromCageToGamingTableDropboxWithExpected;
          _cmd.Parameters.Add("@pFromCashierTips", SqlDbType.Int).Value = CageOperationType.FromCageToCashierTips;
          _cmd.Parameters.Add("@pFromGamingTableTips", SqlDbType.Int).Value = CageOperationType.FromCageToGamingTableTips;
          _cmd.Parameters.Add("@pFromGamingTableTax", SqlDbType.Int).Value = CageOperationType.FromCageToGamingTableTax;
          _cmd.Parameters.Add("@pFromTerminal", SqlDbType.BigInt).Value = CageOperationType.FromCageToTerminal;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              // GetInt64 and GetInt32 throw on NULL, so a movement with no cage or cashier session
              // id ends in the catch and returns false.
              CageSessionId = _sql_reader.GetInt64(0);
              Type = _sql_reader.GetInt32(1);
              CashierSessionId = _sql_reader.GetInt64(3);
              if(!_sql_reader.IsDBNull(4))
              {
                CollectionDateTime = _sql_reader.GetDateTime(4);
              }

              // Cashier, gaming-table and terminal operations get a fixed system source target
              // instead of the stored one. FromCustomToCage and FromCageToCustom fall to the
              // default and keep CGM_SOURCE_TARGET_ID.
              switch ((CageOperationType)Type)
              {
                case CageOperationType.FromCashierToCage:
                case CageOperationType.FromCageToCashier:
                case CageOperationType.FromCageToCashierClosing:
                case CageOperationType.FromCageToCashierTips:
                  SourceTargetId = (Int64)CageSystemSourceTarget.CashierSessionClosing;
                  break;
                case CageOperationType.FromGamingTableToCage:
                case CageOperationType.FromCageToGamingTable:
                case CageOperationType.FromCageToGamingTableClosing:
                case CageOperationType.FromCageToGamingTableDropbox:
                case CageOperationType.FromCageToGamingTableDropboxWithExpected:
                case CageOperationType.FromCageToGamingTableTips:
                case CageOperationType.FromCageToGamingTableTax:
                  SourceTargetId = (Int64)CageSystemSourceTarget.GamingTables;
                  break;
                case CageOperationType.FromTerminalToCage:
                case CageOperationType.FromCageToTerminal:
                  SourceTargetId = (Int64)CageSystemSourceTarget.TerminalsCage;
                  break;
                default:
                  SourceTargetId = _sql_reader.GetInt64(2);
                  break;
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
    } //GetCageMovementInfo

    //------------------------------------------------------------------------------
    // PURPOSE:   Gets cage movement details information that means, the total value grouped by
    //            iso code, cage currency, concept and currency.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageMovementId
    //          - SqlTransaction
    //
    //      - OUTPUT:
    //          - CageMovementDetails
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean GetCageMovementDetailsInfo(Int64 CageMovementId, out DataTable CageMovementDetails, SqlTransaction SqlTrx)
    {
      // Sums CCMD_VALUE per ISO code, cage currency type and concept for one movement, giving at
      // most one row per combination; GetItemsTableFromMovementsDetails filters on these columns.
      CageMovementDetails = new DataTable();
      try
      {
        StringBuilder _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("   SELECT  SUM(CCMD_VALUE) AS CCMD_VALUE   ");
        _sql_txt.AppendLine("            , CCMD_ISO_CODE                ");
        _sql_txt.AppendLine("            , CCMD_CAGE_CURRENCY_TYPE      ");
        _sql_txt.AppendLine("            , CCMD_CONCEPT_ID              ");
        _sql_txt.AppendLine("     FROM  CAGE_CONCEPT_MOVEMENT_DETAIL    ");
        _sql_txt.AppendLine("    WHERE  CCMD_MOVEMENT_ID = @pMovementId ");
        _sql_txt.AppendLine(" GROUP BY  CCMD_ISO_CODE, CCMD_CAGE_CURRENCY_TYPE, CCMD_CONCEPT_ID  ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = CageMovementId;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(CageMovementDetails);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }


      return false;
    } // GetCageMovementDetailsInfo

    //------------------------------------------------------------------------------
    // PURPOSE:   Gets cage movement details information as complete as possible.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageMovementId
    //          - SqlTransaction
    //
    //      - OUTPUT:
    //          - CageMovementDetails
    // 
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean GetCageMovementDetails(Int64 CageMovementId, out DataTable CageMovementDetails, SqlTransaction SqlTrx)
    {
      // Returns the stored detail rows unsummed, each with its own source target and cancel type,
      // as UndoCageMeters needs them row by row.
      CageMovementDetails = new DataTable();
      try
      {
        StringBuilder _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("   SELECT			CCMD_VALUE								   ");
        _sql_txt.AppendLine("            , CCMD_ISO_CODE                ");
        _sql_txt.AppendLine("            , CCMD_CONCEPT_ID              ");
        _sql_txt.AppendLine("            , CCMD_CAGE_CURRENCY_TYPE      ");
        _sql_txt.AppendLine("            , CCMD_SOURCETARGET_ID				 ");
        _sql_txt.AppendLine("            , CCMD_CANCEL_TYPE						 ");
        _sql_txt.AppendLine("     FROM  CAGE_CONCEPT_MOVEMENT_DETAIL    ");
        _sql_txt.AppendLine("    WHERE  CCMD_MOVEMENT_ID = @pMovementId ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = CageMovementId;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(CageMovementDetails);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetCageMovementDetails
    //------------------------------------------------------------------------------
    // PURPOSE:   Returns if a concept has been used in a cage in progress.
    //
    //  PARAMS:
    //      - INPUT:
    //          - ConceptId
    //
    //      - OUTPUT: 
    //          - IsConceptInUse
    //
    // RETURNS: True if ok, false otherwise.
    //   
    // NOTES:
    public static Boolean IsConceptInUse(Int64 ConceptId, out Boolean IsConceptInUse)
    {

      // Runs in its own DB_TRX rather than a caller's transaction. The script sets @Exists when
      // any session meter of the concept has a non-zero value; only if none does, and the
      // cashier-closing target has configuration rows, it looks for cashier movements of type
      // 1000000 or 2000000 plus the concept id. Returns true with the flag whenever the query
      // runs.
      IsConceptInUse = false;
      try
      {
        StringBuilder _sql_txt;

        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine(" DECLARE @Exists AS BIT ");
        _sql_txt.AppendLine(" SET @Exists = 0 ");
        _sql_txt.AppendLine(" SELECT top 1 @Exists = 1 ");
        _sql_txt.AppendLine("   FROM CAGE_SESSION_METERS ");
        _sql_txt.AppendLine("  WHERE CSM_CONCEPT_ID = @pConceptId ");
        _sql_txt.AppendLine("    AND (CSM_VALUE <> 0 OR CSM_VALUE_IN <> 0 OR CSM_VALUE_OUT <> 0) ");

        // Only if it's opened a group session
        _sql_txt.AppendLine(" IF @Exists = 0 BEGIN ");
        // This test looks for any configuration row of the cashier-closing target, whatever its
        // concept.
        _sql_txt.AppendLine("     IF EXISTS(SELECT 1 FROM CAGE_SOURCE_TARGET_CONCEPTS WHERE CSTC_SOURCE_TARGET_ID = @pSourceTargetCashier) BEGIN ");

        // And has used for a cashier session
        _sql_txt.AppendLine("         SELECT TOP 1 @Exists = 1 ");
        _sql_txt.AppendLine("           FROM CASHIER_MOVEMENTS_GROUPED_BY_SESSION_ID ");
        _sql_txt.AppendLine("          WHERE CM_TYPE in (1000000 + @pConceptId, 2000000 + @pConceptId)");
        
        _sql_txt.AppendLine("     END ");
        _sql_txt.AppendLine(" END ");

        _sql_txt.AppendLine(" SELECT @Exists ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection,
                                                         _db_trx.SqlTransaction))
          {
            _sql_command.Parameters.Add("@pConceptId",              SqlDbType.BigInt).Value = ConceptId;
            _sql_command.Parameters.Add("@pSourceTargetCashier",    SqlDbType.BigInt).Value = CageSystemSourceTarget.CashierSessionClosing;

            using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
            {
              if (_sql_reader.Read())
              {
                // @Exists is declared BIT, so it is read with GetBoolean.
                IsConceptInUse = _sql_reader.GetBoolean(0);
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
    } // IsConceptInUse

    /// <summary>
    /// Runs CageStockOnCloseSession for the cage session. Returns false when the reported row count
    /// is below 1, which includes the -1 ADO.NET reports when the procedure suppresses row counts,
    /// and when the call throws.
    /// </summary>
    public static Boolean CageSessionClose_SaveStock(Int64 CageSessionId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand("CageStockOnCloseSession", SqlTrx.Connection, SqlTrx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;

          _cmd.Parameters.Add("@pCageSessionId", SqlDbType.BigInt).Value = CageSessionId;

          if (_cmd.ExecuteNonQuery() < 1)
          {
            return false;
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
    /// Turns the session's CGS_CAGE_STOCK text into rows. An empty table comes back when the text
    /// is NULL, the session does not exist, or the query fails.
    /// </summary>
    public static DataTable CageSessionGetStockTable(Int64 CageSessionId, SqlTransaction SqlTrx)
    {
      DataTable _dt;

      _dt = new DataTable ();

      try
      {
        StringBuilder _sql_txt;

        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("   DECLARE @List VARCHAR(MAX)                                                                                                       ");
        _sql_txt.AppendLine("   SELECT @List = CGS_CAGE_STOCK FROM CAGE_SESSIONS WHERE CGS_CAGE_SESSION_ID = @pCageSessionId                                     ");
        _sql_txt.AppendLine("   IF @List IS NOT NULL                                                                                                             ");
        _sql_txt.AppendLine("   BEGIN                                                                                                                            ");
        // The stock text is split on '|' into one row per entry.
        _sql_txt.AppendLine("    SELECT SST_VALUE AS STOCK_ROW INTO #TMP_STOCK_ROWS FROM [SplitStringIntoTable] (@List, '|', 1)                                  ");
        
        // Each entry holds four ';'-separated fields. Dots are first swapped for '|' to protect
        // decimal points, ';' becomes '.', PARSENAME takes parts 4 to 1 counting from the right,
        // and '|' is turned back into '.'. For "USD;20.00;3;0" this yields ISO code USD,
        // denomination 20.00, quantity 3 and cage currency type 0. An entry with more than four
        // fields gives NULL from PARSENAME.
        _sql_txt.AppendLine("    SELECT REPLACE(PARSENAME(REPLACE(REPLACE(STOCK_ROW, '.', '|'), ';', '.'), 4), '|', '.') AS CGS_ISO_CODE,                        ");
        _sql_txt.AppendLine("           CAST(REPLACE(PARSENAME(REPLACE(REPLACE(STOCK_ROW, '.', '|'), ';', '.'), 3), '|', '.') AS MONEY) AS CGS_DENOMINATION,     ");
        _sql_txt.AppendLine("           CAST(REPLACE(PARSENAME(REPLACE(REPLACE(STOCK_ROW, '.', '|'), ';', '.'), 2), '|', '.') AS DECIMAL(18,2)) AS CGS_QUANTITY, ");
        _sql_txt.AppendLine("           CAST(REPLACE(PARSENAME(REPLACE(REPLACE(STOCK_ROW, '.', '|'), ';', '.'), 1), '|', '.') AS INT) AS CGS_CAGE_CURRENCY_TYPE  ");
        _sql_txt.AppendLine("      INTO #TMP_STOCK                                                                                                               ");
        _sql_txt.AppendLine("      FROM #TMP_STOCK_ROWS                                                                                                          ");

        _sql_txt.AppendLine("    SELECT * FROM #TMP_STOCK                                                                                                        ");

        // To sort denominations (last will be the smallest, Y07 -> 700000 / B07 -> 7 / X07 -> -700)
        _sql_txt.AppendLine("  ORDER BY CGS_ISO_CODE                                                                                                             ");
        // A negative denomination sorts by its value times -100000, so -2 sorts as 200000, after
        // every positive denomination below that value.
        _sql_txt.AppendLine("         , CASE WHEN CGS_DENOMINATION >= 0 THEN CGS_DENOMINATION                                                                    ");
        _sql_txt.AppendLine("                ELSE CGS_DENOMINATION * (-100000) END                                                                               ");

        // Both temp tables are dropped so that a later call on the same connection can create them
        // again with SELECT INTO.
        _sql_txt.AppendLine("    DROP TABLE #TMP_STOCK_ROWS                                                                                                      ");
        _sql_txt.AppendLine("    DROP TABLE #TMP_STOCK                                                                                                           ");
        _sql_txt.AppendLine("   END                                                                                                                              ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCageSessionId", SqlDbType.BigInt).Value = CageSessionId;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(_dt);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _dt;

    } // CageSessionGetStockTable

    /// <summary>
    /// Inserts one detail row, where currency holds the amount. Returns false if nothing was
    /// inserted or the insert throws; only the exception message is logged. The ISO code parameter
    /// has size 3, so a longer code is cut to three characters before it is sent.
    /// </summary>
    private static Boolean ExecuteInsertCageConceptMovementDetail(Int64 movementID, Decimal currency, String isoCode, CageCurrencyType currencyType, Int64 conceptID, Int64 sourceTargetId, CageConceptMovementCancelType cancelType, SqlTransaction sqlTrx)
    {
      Boolean _result = true;
      StringBuilder _sql_str;

      _sql_str = new StringBuilder();
      _sql_str.AppendLine("   INSERT INTO   CAGE_CONCEPT_MOVEMENT_DETAIL   ");
      _sql_str.AppendLine("               ( CCMD_MOVEMENT_ID               ");
      _sql_str.AppendLine("               , CCMD_VALUE                     ");
      _sql_str.AppendLine("               , CCMD_ISO_CODE                  ");
      _sql_str.AppendLine("               , CCMD_CAGE_CURRENCY_TYPE        ");
      _sql_str.AppendLine("               , CCMD_CONCEPT_ID                ");
      _sql_str.AppendLine("               , CCMD_SOURCETARGET_ID           ");
      _sql_str.AppendLine("               , CCMD_CANCEL_TYPE               ");
      _sql_str.AppendLine("               )                                ");
      _sql_str.AppendLine("        VALUES                                  ");
      _sql_str.AppendLine("               ( @pMovementId                   ");
      _sql_str.AppendLine("               , @pValue                        ");
      _sql_str.AppendLine("               , @pIsoCode                      ");
      _sql_str.AppendLine("               , @pIsoType                      ");
      _sql_str.AppendLine("               , @ConceptId                     ");
      _sql_str.AppendLine("               , @pSourceTargetId               ");
      _sql_str.AppendLine("               , @pCancelTypeId                 ");
      _sql_str.AppendLine("               )                                ");
      using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), sqlTrx.Connection, sqlTrx))
      {
        _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = movementID;
        _cmd.Parameters.Add("@pValue", SqlDbType.Money).Value = currency;
        _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).Value = isoCode;
        _cmd.Parameters.Add("@pIsoType", SqlDbType.Int).Value = currencyType;
        _cmd.Parameters.Add("@ConceptId", SqlDbType.BigInt).Value = conceptID;
        _cmd.Parameters.Add("@pSourceTargetId", SqlDbType.BigInt).Value = sourceTargetId;
        _cmd.Parameters.Add("@pCancelTypeId", SqlDbType.Int).Value = cancelType;

        try
        {
          if (_cmd.ExecuteNonQuery() < 1)
          {
            Log.Message("Cage.CreateCageConceptsMovementDetails: Not all data has been updated");
            _result = false;
          }
        }
        catch (Exception _ex)
        {
          Log.Message("Cage.CreateCageConceptsMovementDetails: Not all data has been updated");
          Log.Message(_ex.Message);
          _result = false;
        }
      }
      return _result;
    }

    /// <summary>
    /// Deletes every detail row of the movement. Returns true even when there were none, and false
    /// only when the delete throws.
    /// </summary>
    public static Boolean ExecuteDeleteCageConceptMovementDetail(Int64 movementId, SqlTransaction sqlTrx)
    {
      StringBuilder _sql_str = new StringBuilder();
      _sql_str.AppendLine("      DELETE FROM CAGE_CONCEPT_MOVEMENT_DETAIL ");
      _sql_str.AppendLine("            WHERE CCMD_MOVEMENT_ID = @pMovementId ");
      using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), sqlTrx.Connection, sqlTrx))
      {
        _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = movementId;
        try
        {
          _cmd.ExecuteNonQuery();

          return true;
        }
        catch (Exception _ex)
        {
          Log.Message("Cage.CreateCageConceptsMovementDetails: cannot delete data " + _ex);

          return false;
        }
      }
    }

    #endregion

  }
}

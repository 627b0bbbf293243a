/*
 * Static data-access helpers for gaming-hall mode. They resolve which venue ids a user or cage
 * vault can reach through the organization hierarchy and check whether terminals have money
 * collections still in progress. They record add/subtract amounts against a money collection, with
 * per-denomination detail rows, read them back, and group money collections under a shared group
 * number. They also identify collector users and sessions and write the movements and voucher for
 * a session opening. Most public methods come in pairs: one opens its own DB_TRX and delegates to
 * an overload that takes a transaction, so callers that already hold one keep all reads and writes
 * on it. Many methods catch exceptions, log them and return false, null or an empty list, while
 * others let them reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using WELVOLIA.Common.Domain.DTO;
using WELVOLIA.Common.Domain.General;
using WELVOLIA.Common.Entrances.Entities;
using SpreadsheetGear.Formulas.Functions;
using WELVOLIA.Common;
using WELVOLIA.Common.GamingHall;
using WELVOLIA.Common.TITO;
using MoneyCollection = WELVOLIA.Common.GamingHall.MoneyCollection; // the GamingHall collections, not the TITO one
using WELVOLIA.Common.Utilities;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Bralavia.Drawings.Application;
using Bralavia.Operations.Application.BusinessLayer.Dtos;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;
using Bralavia.Constants.Legacy;
using Cages = Bralavia.Constants.Legacy.Cages;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Core.Crypto;
using Bralavia.Vouchers.Application;
using CurrencyDenomination = WELVOLIA.Common.Domain.DTO.CurrencyDenomination;
using DenominationItem = WELVOLIA.Common.Domain.General.DenominationItem;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants;
using Bralavia.Enums.TerminalConfiguration.Entities;
using GU_USER_TYPE = Bralavia.Enums.GU_USER_TYPE;
using CageCurrencyType = Bralavia.Enums.CageCurrencyType;
using CASHIER_MOVEMENT = Bralavia.Enums.CASHIER_MOVEMENT;
using CASHIER_SESSION_STATUS = Bralavia.Enums.CASHIER_SESSION_STATUS;
using CurrencyExchangeType = Bralavia.Enums.CurrencyExchangeType;
using Bralavia.Permissions.Application.Controllers;
using Bralavia.Utilities;

namespace WELVOLIA.CommonA.GamingHall
{
  /// <summary>
  /// Holds only static members and two constants, so there is no instance state; any order
  /// dependence lives in the transaction a caller passes to the overloads that take one.
  /// </summary>
  public class GamingHallBL
  {
    public const string EMPTY_RESULT_TEXT = "---";
    /// <summary>
    /// Passed as the FormId when isCollector asks the profile-form controller for collector users,
    /// so the collector list is tied to this one profile form.
    /// </summary>
    public const int GAMINGHALLCOLLECTOR_PROFILE = 201;

    #region Functions

    /// <summary>
    /// Refill by Cashier
    /// </summary>
    public static Boolean IsRefillToCashier()
    {
        // Returns a constant true; nothing is read from configuration or the database.
        return true;
    }

    /// <summary>
    /// Collect by Cashier
    /// </summary>
    public static Boolean IsCollectToCashier()
    {
        // Like IsRefillToCashier, a constant true with no lookup.
        return true;
    }

    /// <summary>
    /// Wrapper that opens its own DB_TRX and delegates to the transaction overload; the transaction
    /// is only read from and never committed. Any exception is logged and false is returned with an
    /// empty list.
    /// </summary>
    public static Boolean GetVenuesIdForUser(Int64 idUser, out List<Int64> ListVenues)
    {
      // Assigned before the try so the out parameter holds an empty list even when the catch path
      // returns false.
      ListVenues = new List<Int64>();

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          return GetVenuesIdForUser(idUser, out ListVenues, _trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetVenuesIdForUser

    /// <summary>
    /// User id 0 takes the stored-procedure path and returns every venue in the hierarchy; any
    /// other id goes through the user-filtered query. The IDbTransaction must be a SqlTransaction,
    /// since it is cast without a check and an InvalidCastException is not caught here.
    /// </summary>
    public static Boolean GetVenuesIdForUser(Int64 idUser, out List<Int64> ListVenues, IDbTransaction DbTransaction)
    {
      ListVenues = new List<long>();
      DataTable _venues;

      if (idUser == 0)
      {
        if (!GetVenuesIdInHierarchy((SqlTransaction)DbTransaction, out ListVenues)) return false;

        return true;
      }

      // On failure the inner call has already logged the error, so this only reports false with
      // the empty list.
      if (!GetVenuesByUserIdToDataTable(idUser, (SqlTransaction)DbTransaction, out _venues)) return false;


      // Rows with a null HV_VENUE_ID come from the LEFT JOIN to HIERARCHY.VENUES, where a tree
      // node has no venue. They appear for global admins, whose query has no further join, and are
      // skipped here. Each other value goes through ToString and Int64.Parse.
      foreach (DataRow dr in _venues.Rows)
      {
        if (dr["HV_VENUE_ID"] != DBNull.Value)
          ListVenues.Add(Int64.Parse(dr["HV_VENUE_ID"].ToString()));
      }

      return true;
    }

    /// <summary>
    /// Collects the enabled venue ids attached to one cage vault. The DataTable is filled while the
    /// transaction is open and iterated after it is disposed, which works because the adapter has
    /// already copied the rows into memory.
    /// </summary>
    public static Boolean GetVenuesIdByVault(Int32 VaultId, out List<Int64> ListVenues)
    {
      ListVenues = new List<Int64>();

      try
      {
        DataTable _venues;
        using (DB_TRX _trx = new DB_TRX())
        {
          if (!GetVenuesByVaultIdToDataTable(VaultId, _trx.SqlTransaction, out _venues))
          {
            return false;
          }
        }

        foreach (DataRow dr in _venues.Rows)
        {
          // No DBNull check is needed: the inner join from HV_VENUE_ID to VENUES drops rows where
          // that column is null. A parse failure would still be caught, leaving the ids added so
          // far in the list and returning false.
          ListVenues.Add(Int64.Parse(dr["HU_VENUE_ID"].ToString()));
        }

        return true;
      }

      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Own-transaction wrapper with no try block, so a failure while creating DB_TRX reaches the
    /// caller; failures inside the query are logged by the overload and give false.
    /// </summary>
    public static Boolean GetVenuesIdInHierarchy(out List<long> VenuesList)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        if (!GetVenuesIdInHierarchy(_trx.SqlTransaction, out VenuesList)) return false;
      }

      return true;
    }

    /// <summary>
    /// Joins the hierarchy venue ids into one comma-separated string; for example, ids 3, 7 and 12
    /// give "3,7,12".
    /// </summary>
    public static Boolean GetVenuesIdInHierarchyString(SqlTransaction Trx, out string VenuesList)
    {
      List<Int64> _venues = new List<long>();

      VenuesList = String.Empty;

      try
      {

        // The boolean result is not checked: if the procedure call fails, the list stays empty and
        // this method returns true with an empty string.
        GetVenuesIdInHierarchy(Trx, out _venues);

        VenuesList = String.Join(",", _venues.ConvertAll<string>(delegate (Int64 i) { return i.ToString(); }).ToArray());

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Runs the parameterless stored procedure GetIdVenuesInHierarchy, which has no user filter,
    /// and reads its ID column with GetInt64. That column has to come back as bigint, or GetInt64
    /// throws and the method logs and returns false.
    /// </summary>
    public static Boolean GetVenuesIdInHierarchy(SqlTransaction Trx, out List<long> VenuesList)
    {
      const string _SP_GET_VENUE_ID_IN_HIERARCHY = "GetIdVenuesInHierarchy";

      VenuesList = new List<Int64>();

      try
      {
        using (SqlCommand _sql_cmmd = new SqlCommand(_SP_GET_VENUE_ID_IN_HIERARCHY, Trx.Connection, Trx))
        {
          _sql_cmmd.CommandType = CommandType.StoredProcedure;

          using (SqlDataReader _reader = _sql_cmmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              VenuesList.Add(_reader.GetInt64(_reader.GetOrdinal("ID")));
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
    }

    /// <summary>
    /// Own-transaction wrapper; like GetVenuesIdInHierarchy it has no try block, so only errors
    /// raised inside the overload are logged and turned into false.
    /// </summary>
    public static Boolean GetVenuesByUserIdToDataTable(Int64 UserId, out DataTable Dt)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        if (!GetVenuesByUserIdToDataTable(UserId, _trx.SqlTransaction, out Dt)) return false;
      }

      return true;
    }

    /// <summary>
    /// Own-transaction wrapper for the vault query, with the same error handling as the user
    /// wrapper above.
    /// </summary>
    public static Boolean GetVenuesByVaultIdToDataTable(Int32 VaultId, out DataTable Dt)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        if (!GetVenuesByVaultIdToDataTable(VaultId, _trx.SqlTransaction, out Dt)) return false;
      }

      return true;
    }

    /// <summary>
    /// Returns hierarchy rows with venue ids for one user. The base query lists every organization
    /// tree node with its venue, and a user who is not a global admin also gets an inner join to
    /// HIERARCHY.USERS limited to that user. HU_VENUE_ID is an alias of HV_VENUE_ID, so callers can
    /// read either name and get the same value.
    /// </summary>
    public static Boolean GetVenuesByUserIdToDataTable(Int64 UserId, SqlTransaction Trx, out DataTable Dt)
    {
      Dt = new DataTable();

      try
      {
        StringBuilder _sql_sb = new StringBuilder();
        _sql_sb.Append("     SELECT DISTINCT HV_VENUE_ID AS HU_VENUE_ID           ");
        _sql_sb.Append("            , HT_ORG_ID             ");
        _sql_sb.Append("            , HT_ID                 ");
        _sql_sb.Append("            , HV_VENUE_ID           ");
        _sql_sb.Append("       FROM   [HIERARCHY.ORGANIZATION]     ");
        _sql_sb.Append(" INNER JOIN   [HIERARCHY.TREE]      ");
        _sql_sb.Append("         ON   HT_ORG_ID = HO_ID    ");
        _sql_sb.Append(" LEFT JOIN   [HIERARCHY.VENUES]    ");
        _sql_sb.Append("         ON   HV_TREE_ID = HT_ID   ");

        int idGlobalAdminUser;
        // IsGlobalAdminUser takes an Int32, so the Int64 id is narrowed through TryParse before
        // the admin check.
        if (int.TryParse(UserId.ToString(), out idGlobalAdminUser))
        {
          if (!IsGlobalAdminUser(idGlobalAdminUser, Trx))
          {
            _sql_sb.Append("  INNER JOIN   [HIERARCHY.USERS]    ");
            _sql_sb.Append("         ON   HV_ID = HU_VENUE_ID   ");
            _sql_sb.Append("      WHERE   HU_USER_ID = @pUserId ");
          }
        }

        using (SqlCommand _sql_cmmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {

          // IsGlobalAdminUser is queried a second time on the same transaction so that @pUserId is
          // bound exactly when the WHERE clause that uses it was appended above.
          if (!IsGlobalAdminUser(idGlobalAdminUser, Trx))
          {
            _sql_cmmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId;
          }

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmmd))
          {
            _sql_da.Fill(Dt);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Returns the ids of enabled venues as strings, read with GetInt32, so VE_VENUE_ID must be an
    /// int column. Errors are logged and whatever was read before the error is returned, so an
    /// empty list can mean either no enabled venues or a failure.
    /// </summary>
    public static List<string> GetVenues()
    {
      StringBuilder _sb;
      List<string> _list = new List<string>();

      try
      {
        _sb = new StringBuilder();
        _sb.Append(" SELECT VE_VENUE_ID  ");
        _sb.Append(" FROM   VENUES       ");
        _sb.Append(" WHERE VE_ENABLE = 1 ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataReader _reader = _sql_cmmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                _list.Add(_reader.GetInt32(_reader.GetOrdinal("VE_VENUE_ID")).ToString());
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _list;
    }

    /// <summary>
    /// Same hierarchy query as the user version, narrowed to venues whose VE_VAULT_ID matches the
    /// cage vault and whose VE_ENABLE is 1. The Int32 vault id is bound as BigInt.
    /// </summary>
    public static Boolean GetVenuesByVaultIdToDataTable(Int32 VaultId, SqlTransaction Trx, out DataTable Dt)
    {
      Dt = new DataTable();

      try
      {

        StringBuilder _sql_sb = new StringBuilder();
        _sql_sb.Append("     SELECT DISTINCT HV_VENUE_ID AS HU_VENUE_ID           ");
        _sql_sb.Append("            , HT_ORG_ID             ");
        _sql_sb.Append("            , HT_ID                 ");
        _sql_sb.Append("            , HV_VENUE_ID           ");
        _sql_sb.Append("       FROM   [HIERARCHY.ORGANIZATION]     ");
        _sql_sb.Append(" INNER JOIN   [HIERARCHY.TREE]      ");
        _sql_sb.Append("         ON   HT_ORG_ID = HO_ID    ");
        _sql_sb.Append(" LEFT JOIN   [HIERARCHY.VENUES]    ");
        _sql_sb.Append("         ON   HV_TREE_ID = HT_ID   ");
        _sql_sb.Append(" INNER JOIN   [VENUES]      ");
        _sql_sb.Append("         ON   HV_VENUE_ID = VE_VENUE_ID    ");
        _sql_sb.Append(" INNER JOIN   [CAGE_VAULT]      ");
        _sql_sb.Append("         ON   VE_VAULT_ID = CGVA_ID    ");
        _sql_sb.Append("      WHERE   CGVA_ID = @pVaultId ");
        _sql_sb.Append("      AND     VE_ENABLE = 1 ");


        using (SqlCommand _sql_cmmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmmd.Parameters.Add("@pVaultId", SqlDbType.BigInt).Value = VaultId;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmmd))
          {
            _sql_da.Fill(Dt);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }


    /// <summary>
    /// Reads distinct venue ids straight from VENUES by vault, without the hierarchy joins and
    /// without the VE_ENABLE filter, so disabled venues are included, unlike
    /// GetVenuesByVaultIdToDataTable.
    /// </summary>
    public static Boolean GetVenuesByVaultToDataTable(Int64 VaultId, SqlTransaction Trx, out DataTable Dt)
    {
      Dt = new DataTable();

      try
      {

        StringBuilder _sql_sb = new StringBuilder();
        _sql_sb.Append("     SELECT DISTINCT VE_VENUE_ID ");
        _sql_sb.Append("       FROM   [VENUES]     ");
        _sql_sb.Append("       WHERE  VE_VAULT_ID =  @VaultId  ");

        using (SqlCommand _sql_cmmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmmd.Parameters.Add("@VaultId", SqlDbType.BigInt).Value = VaultId;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmmd))
          {
            _sql_da.Fill(Dt);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Own-transaction wrapper; neither overload has a try block, so database errors reach the
    /// caller.
    /// </summary>
    public static Boolean IsGlobalAdminUser(Int32 UserId)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        return IsGlobalAdminUser(UserId, _trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Reads GUV_IS_GLOBAL_ADMIN from the first GUI_USER_VENUES row for the user; with no ORDER BY,
    /// which row comes first is up to the database when several exist. No row gives false. The
    /// value is unboxed directly to Boolean, so it must be a non-null bit.
    /// </summary>
    public static Boolean IsGlobalAdminUser(Int32 UserId, IDbTransaction dbTransaction)
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine(" SELECT GUV_IS_GLOBAL_ADMIN FROM GUI_USER_VENUES WHERE GUV_USER_ID = @pUserId ");
      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), ((SqlTransaction)dbTransaction).Connection, (SqlTransaction)dbTransaction))
      {
        _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          // The loop body always returns, so at most one row is read.
          while (_reader.Read())
          {
            if ((Boolean)_reader[0])
              return true;
            else
              return false;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Reports whether any of the given terminals has a money collection still pending from upload
    /// or selected to collect. Result is CANCELLED when at least one does, with their distinct
    /// names in EgmsInProgressList; OK when none do; and FAILED with a false return on any error
    /// inside the try.
    /// </summary>
    public static Boolean CheckEGMsInProgress(List<Int32> TerminalsId, out ProcessResult Result, out List<String> EgmsInProgressList)
    {
      StringBuilder _sb;
      String _terminals;
      List<String> _terminal_params;

      // One named parameter per terminal keeps the IN list parameterized: ids [5, 9] produce
      // "@pTerminalId0, @pTerminalId1", bound to 5 and 9 below. The loop runs outside the try, so
      // a null list throws to the caller. An empty list leaves "IN ()", which SQL Server rejects;
      // that error is logged and Result stays FAILED.
      _terminal_params = new List<String>();
      for (Int32 _idx = 0; _idx < TerminalsId.Count; _idx++)
      {
        _terminal_params.Add("@pTerminalId" + _idx);
      }
      _terminals = String.Join(", ", _terminal_params.ToArray());

      EgmsInProgressList = new List<String>();
      // Set before the try so FAILED is what the caller sees if the query throws.
      Result = ProcessResult.FAILED;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("     SELECT   T.TE_NAME AS TE_NAME                                          ");
        _sb.AppendLine("       FROM   MONEY_COLLECTIONS M                                           ");
        _sb.AppendLine(" INNER JOIN   TERMINALS T                                                   ");
        _sb.AppendLine("         ON   M.MC_TERMINAL_ID=T.TE_TERMINAL_ID                             ");
        _sb.AppendLine("     WHERE   MC_TERMINAL_ID IN (" + _terminals + ")                           ");
        _sb.AppendLine("       AND   MC_STATUS IN ( @pStatusPending, @pStatusSelectedToCollect )  ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmmd = new SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            // Bound with the same index as the placeholder names built above, so the two loops
            // have to stay in step.
            for (Int32 _idx = 0; _idx < TerminalsId.Count; _idx++)
            {
              _sql_cmmd.Parameters.Add("@pTerminalId" + _idx, SqlDbType.Int).Value = TerminalsId[_idx];
            }
            _sql_cmmd.Parameters.Add("@pStatusPending", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.PENDING_FROM_UPLOAD;
            _sql_cmmd.Parameters.Add("@pStatusSelectedToCollect", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.SELECTED_TO_COLLECT;

            using (SqlDataReader _reader = _sql_cmmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                // A terminal with several matching collections is listed once.
                if (!EgmsInProgressList.Contains(_reader.GetString(_reader.GetOrdinal("TE_NAME"))))
                  EgmsInProgressList.Add(_reader.GetString(_reader.GetOrdinal("TE_NAME")));
              }
            }
          }
        }

        if (EgmsInProgressList.Count > 0)
        {
          Result = ProcessResult.CANCELLED;
        }
        else
        {
          Result = ProcessResult.OK;
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Looks up the SYS_TITO system user, then that user's open cashier session for the terminal,
    /// then the open money collection for that terminal and session. All three lookups run in one
    /// transaction that is not committed. Exceptions are not caught here.
    /// </summary>
    public static Boolean GetTerminalCurrentMoneyCollectionInfo(int TerminalId, CashierSessionInfo CashierSession, out MoneyCollectionInfo MoneyCollectionInfo)
    {
      MoneyCollectionInfo _money_collection_info;

      MoneyCollectionInfo = new MoneyCollectionInfo();

      using (DB_TRX _db_trx = new DB_TRX())
      {
        int _user_id;
        string _user_name;

        if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_TITO, _db_trx.SqlTransaction, out _user_id, out _user_name))
        {
          Log.Message("Error on GetSystemUser: Error getting the user (SYS_TITO) for the Terminal");

          return false;
        }

        // CashierSession is an ordinary by-value parameter passed on as out, so the session found
        // replaces only the local copy and the caller's argument is unchanged. A missing open
        // session is only logged; the money-collection lookup still runs with whatever the call
        // wrote to CashierSession.
        if (!Cashier.GetCashierSessionFromTerminal(TerminalId, _user_id, CASHIER_SESSION_STATUS.OPEN, out CashierSession, _db_trx.SqlTransaction))
        {
          Log.Message(string.Format("There is not a cashier's session in Open status for the TerminalId {0}", TerminalId));
        }

        if (!MoneyCollection.GetMoneyCollection(TerminalId, CashierSession.CashierSessionId, TITO_MONEY_COLLECTION_STATUS.OPEN, out _money_collection_info, _db_trx.SqlTransaction))
        {
          Log.Message(string.Format("Error on GetMoneyCollection: Could not Find and open money collection for the terminal"));

          return false;
        }
      }

      // Copied only after every lookup succeeded; on a false return the out value is the empty
      // MoneyCollectionInfo created above.
      MoneyCollectionInfo = _money_collection_info;

      return true;
    }

    /// <summary>
    /// Writes one add/subtract header row for a money collection and one detail row per currency
    /// item, all on the caller's transaction; the terminal's collection type decides how details
    /// are stored. On an exception the caller's transaction is rolled back before logging, so the
    /// caller must not keep using it. A missing identity returns false without a rollback.
    /// </summary>
    public static Boolean InsertMoneyCollectionsAddSubAmount(MoneyCollectionAddSubAmount MoneyCollectionAddSubAmount, SqlTransaction Trx)
    {
      try
      {
        // Stays false when no money collection row matches the id.
        Boolean _show_in_hadcoded_denoms = false;
        using (SqlCommand _sql_cmd = new SqlCommand(GetSqlSelectTerminalCollectionTypeByMoneyCollection(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.Int).Value = MoneyCollectionAddSubAmount.MoneyCollectionId;
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              // te_collection_type is read with GetInt16, so it must be a smallint column. Either
              // hardcoded-denomination type turns hardcoded storage on; a null type falls back to
              // the system-wide cage denomination show mode.
              if (!_reader.IsDBNull(0))
              {
                _show_in_hadcoded_denoms = (_reader.GetInt16(0) == (int)CollectionType.COLLECTION_BY_BILL_HARCODED_DENOMINATION_TITO_TICKET_QUANTITY ||
                  _reader.GetInt16(0) == (int)CollectionType.COLLECTION_HARCODED_DENOMINATION);
              }
              else
              {
                _show_in_hadcoded_denoms = Misc.CageDenominationsShowMode() == Cages.ShowDenominationsMode.ShowHardcodedDenominations;
              }
            }
          }
        }

        using (SqlCommand _sql_cmd = new SqlCommand(GetSqlInsertMoneyCollectionsAddSubAmount(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionAddSubAmount.MoneyCollectionId;
          _sql_cmd.Parameters.Add("@pCashierMovementId", SqlDbType.BigInt).Value = MoneyCollectionAddSubAmount.CashierMovementId;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (int)MoneyCollectionAddSubAmount.AddSubAmountType;
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = MoneyCollectionAddSubAmount.Amount.Decimal;
          
          // The insert text ends with SET @pMcasaId = SCOPE_IDENTITY(), so this output returns the
          // new header's id from the same scope.
          SqlParameter _outputMcasaId = _sql_cmd.Parameters.Add("@pMcasaId", SqlDbType.BigInt);
          _outputMcasaId.Direction = ParameterDirection.Output;

          _sql_cmd.ExecuteNonQuery();

          // A null identity means no header id is available, so no detail rows are written.
          if (_outputMcasaId.Value == DBNull.Value)
          {
            return false;
          }

          // The parameter is BigInt, so its value comes back as a boxed long and this unboxing
          // cast matches.
          long mcasaId = (long)_outputMcasaId.Value;          

          foreach (TerminalCurrencyItem detailItem in MoneyCollectionAddSubAmount.Details)
          {
            using (SqlCommand _sql_cmd_details = new SqlCommand(GetSqlInsertMoneyCollectionsAddSubAmountDetails(), Trx.Connection, Trx))
            {
              // mcasad_id receives the header id, so every detail row of one header shares that
              // value; the select that reads them back filters on the same column.
              _sql_cmd_details.Parameters.Add("@pMoneyCollectionAddSubAmountId", SqlDbType.BigInt).Value = mcasaId;
              // With hardcoded denominations each row stores the face value and the count;
              // otherwise it stores face value 1 and the item's Total as the quantity. A 20 note
              // counted 5 times with a Total of 100 is stored as (20, 5) in the first case and (1,
              // 100) in the second.
              _sql_cmd_details.Parameters.Add("@pFaceValue", SqlDbType.Money).Value = _show_in_hadcoded_denoms ? detailItem.Denomination : 1;
              _sql_cmd_details.Parameters.Add("@pCageCurrencyType", SqlDbType.Int).Value = detailItem.CageCurrencyType;
              _sql_cmd_details.Parameters.Add("@pQuantity", SqlDbType.Money).Value = _show_in_hadcoded_denoms ? detailItem.Quantity : detailItem.Total;
              
              _sql_cmd_details.ExecuteNonQuery();
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Trx.Rollback();
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Loads every add/subtract header of the given type for the terminal's money collection, then
    /// fills each header's Details. Errors are logged and give false, leaving the headers read so
    /// far in the list.
    /// </summary>
    public static Boolean SelectMoneyCollectionsAddSubAmountByMoneyCollectionIdType(GamingHallTerminal Item, MoneyCollectionAddSubAmountType Type, SqlTransaction SqlTrx, out List<MoneyCollectionAddSubAmount> MoneyCollectionsAddSubAmountFound)
    {
      MoneyCollectionsAddSubAmountFound = new List<MoneyCollectionAddSubAmount>();
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(GetSqlSelectMoneyCollectionsAddSubAmountByMoneyCollectionIdCashierMovementId(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.Int).Value = Item.MoneyCollectionId;
          // Only the money collection id and the type filter the query; no cashier movement id is
          // bound.
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;

          using (SqlDataReader _sql_rd = _sql_cmd.ExecuteReader())
          {
            while (_sql_rd.Read())
            {
              // Ordinals 0 to 4 follow the column order of the select text. CollectionType is
              // copied from the terminal item so the details below are decoded with the terminal's
              // type.
              MoneyCollectionsAddSubAmountFound.Add(new MoneyCollectionAddSubAmount
              {
                Id = _sql_rd.GetInt64(0),
                MoneyCollectionId = _sql_rd.GetInt64(1),
                CashierMovementId = _sql_rd.GetInt64(2),
                AddSubAmountType = (MoneyCollectionAddSubAmountType)_sql_rd.GetInt32(3),
                Amount = _sql_rd.GetDecimal(4),
                CollectionType = Item.CollectionType,
              });
            }
          }

          using (SqlCommand _sql_cmd_details = new SqlCommand(GetSqlSelectMoneyCollectionsAddSubAmountDetailsById(), SqlTrx.Connection, SqlTrx))
          {
            // Details are loaded only after the header reader is disposed, because a SqlConnection
            // without multiple active result sets cannot run another reader while one is open.
            foreach (MoneyCollectionAddSubAmount item in MoneyCollectionsAddSubAmountFound)
            {
              item.Details = SelectMoneyCollectionsAddSubAmountDetailsById(item.Id, item.CollectionType, SqlTrx);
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
    }

    /// <summary>
    /// Reads the detail rows of one add/subtract header and rebuilds them as national-currency
    /// items marked Bill_In. Errors are logged and the items read so far are returned, so an empty
    /// list can also mean a failure.
    /// </summary>
    public static List<TerminalCurrencyItem> SelectMoneyCollectionsAddSubAmountDetailsById(Int64 MoneyCollectionAddSubAmountId, CollectionType TerminalCollectionType, SqlTransaction SqlTrx)
    {
      List<TerminalCurrencyItem> _detailItemsFound = new List<TerminalCurrencyItem>();
      try
      {
        using (SqlCommand _sql_cmd_details = new SqlCommand(GetSqlSelectMoneyCollectionsAddSubAmountDetailsById(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd_details.Parameters.Add("@pMoneyCollectionAddSubAmountId", SqlDbType.Int).Value = MoneyCollectionAddSubAmountId;
          using (SqlDataReader _sql_rd_details = _sql_cmd_details.ExecuteReader())
          {
            // Read once for the whole loop; every item gets the national currency.
            String nationalCurrency = CurrencyExchange.GetNationalCurrency();
            // Either hardcoded-denomination type reads the stored quantity column as Quantity;
            // every other type reads it as Total. This matches how the insert stored it.
            Boolean _isShowQuantity = (TerminalCollectionType == CollectionType.COLLECTION_BY_BILL_HARCODED_DENOMINATION_TITO_TICKET_QUANTITY
                                      || TerminalCollectionType == CollectionType.COLLECTION_HARCODED_DENOMINATION);

            while (_sql_rd_details.Read())
            {
              TerminalCurrencyItem item = new TerminalCurrencyItem(nationalCurrency, CurrencyExchangeType.CURRENCY, _isShowQuantity);
              // These unboxing casts need the face value and quantity as money or decimal columns
              // and the cage currency type as an int column; any other type throws and ends the
              // loop through the catch.
              item.Denomination = (decimal)_sql_rd_details[1];
              item.CollectionType = TerminalCollectionType;
              Int32 mccaType = (Int32)_sql_rd_details[2];
              decimal qty = (decimal)_sql_rd_details[3];

              // Unlike the insert, no system-wide show mode is consulted here, so the choice
              // depends only on the TerminalCollectionType passed in.
              if (_isShowQuantity)
              {
                item.Quantity = qty;
              }
              else
              {
                item.Total = qty;
              }

              item.TerminalCashDirection = TerminalCashDirection.Bill_In;
              item.CageCurrencyType = (CageCurrencyType)mccaType;
              _detailItemsFound.Add(item);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _detailItemsFound;
    }

    /// <summary>
    /// Runs the grouping on its own DB_TRX and commits it. The inner method has no try block, so an
    /// exception skips the Commit and propagates to the caller.
    /// </summary>
    public static Boolean InsertMoneyCollectionGrouped(List<long> ListMoneyCollectionFromTerminalsToCollected)
    {
      bool _success = false;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        _success = InsertMoneyCollectionGrouped(ListMoneyCollectionFromTerminalsToCollected, _db_trx.SqlTransaction);

        _db_trx.Commit();
      }

      return _success;
    }

    /// <summary>
    /// Gives every listed money collection the same new group number, one above the highest in
    /// money_collections_grouped. With a current maximum of 4 and ids [10, 11], both rows get group
    /// 5, and an empty table gives group 1. An empty list inserts nothing and still returns true;
    /// the method returns true on every path that doesn't throw.
    /// </summary>
    public static Boolean InsertMoneyCollectionGrouped(List<long> ListMoneyCollectionFromTerminalsToCollected, SqlTransaction Trx)
    {
      int _maxGrouped = 0;

      using (SqlCommand _sql_cmd = new SqlCommand(GetSqlMaxGroupedId(), Trx.Connection, Trx))
      {
        using (SqlDataReader _sql_rd = _sql_cmd.ExecuteReader())
        {
          while (_sql_rd.Read())
          {
            // MAX over an empty table returns one NULL row, mapped to 0 here. The unboxing cast
            // needs mcg_grouped to be an int column.
            _maxGrouped = _sql_rd[0] == DBNull.Value ? 0 : (int)_sql_rd[0];
          }
        }
      }

      foreach (long moneyCollectionId in ListMoneyCollectionFromTerminalsToCollected)
      {
        using (SqlCommand _sql_cmd = new SqlCommand(GetSqlInsertMoneyCollectionGrouped(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = moneyCollectionId;
          // The same value for every id is what ties the collections into one group.
          _sql_cmd.Parameters.Add("@pGroupedId", SqlDbType.Int).Value = _maxGrouped + 1;

          _sql_cmd.ExecuteNonQuery();
        }
      }

      return true;
    }

    #endregion

    #region Private Functions

    private static string GetSqlInsertMoneyCollectionsAddSubAmount()
    {
      StringBuilder _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("  INSERT INTO   money_collections_add_sub_amount  ");
      _sql_txt.AppendLine("              ( mcasa_money_collection_id         ");
      _sql_txt.AppendLine("              , mcasa_cashier_movement_id         ");
      _sql_txt.AppendLine("              , mcasa_type                        ");
      _sql_txt.AppendLine("              , mcasa_amount                      ");
      _sql_txt.AppendLine("              )                                   ");
      _sql_txt.AppendLine("       VALUES                                     ");
      _sql_txt.AppendLine("              (  @pMoneyCollectionId              ");
      _sql_txt.AppendLine("              ,  @pCashierMovementId              ");
      _sql_txt.AppendLine("              ,  @pType                           ");
      _sql_txt.AppendLine("              ,  @pAmount                         ");
      _sql_txt.AppendLine("              )                                   ");
      _sql_txt.AppendLine(" SET @pMcasaId   = SCOPE_IDENTITY() ");
      return _sql_txt.ToString();
    }

    /// <summary>
    /// Filters on money collection id and type; the column order is what the reader in
    /// SelectMoneyCollectionsAddSubAmountByMoneyCollectionIdType indexes by ordinal.
    /// </summary>
    private static string GetSqlSelectMoneyCollectionsAddSubAmountByMoneyCollectionIdCashierMovementId()
    {
      StringBuilder _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("  SELECT                                                    ");
      _sql_txt.AppendLine("      mcasa_id                                              ");
      _sql_txt.AppendLine("    , mcasa_money_collection_id                             ");
      _sql_txt.AppendLine("    , mcasa_cashier_movement_id                             ");
      _sql_txt.AppendLine("    , mcasa_type                                            ");
      _sql_txt.AppendLine("    , mcasa_amount                                          ");
      _sql_txt.AppendLine("    FROM   money_collections_add_sub_amount                 ");
      _sql_txt.AppendLine("   WHERE   mcasa_money_collection_id = @pMoneyCollectionId  ");
      _sql_txt.AppendLine("     AND   mcasa_type = @pType                              ");

      return _sql_txt.ToString();
    }

    /// <summary>
    /// mcasad_id here is filled with the header id, not a key of its own.
    /// </summary>
    private static string GetSqlInsertMoneyCollectionsAddSubAmountDetails()
    {
      StringBuilder _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("  INSERT INTO   money_collections_add_sub_amount_details  ");
      _sql_txt.AppendLine("              ( mcasad_id                                 ");
      _sql_txt.AppendLine("              , mcasad_face_value                         ");
      _sql_txt.AppendLine("              , mcasad_cage_currency_type                 ");
      _sql_txt.AppendLine("              , mcasad_quantity                           ");
      _sql_txt.AppendLine("              )                                           ");
      _sql_txt.AppendLine("       VALUES                                             ");
      _sql_txt.AppendLine("              (  @pMoneyCollectionAddSubAmountId          ");
      _sql_txt.AppendLine("              ,  @pFaceValue                              ");
      _sql_txt.AppendLine("              ,  @pCageCurrencyType                       ");
      _sql_txt.AppendLine("              ,  @pQuantity                               ");
      _sql_txt.AppendLine("              )                                           ");

      return _sql_txt.ToString();
    }

    /// <summary>
    /// Returns every detail row whose mcasad_id equals the header id, with face value, cage
    /// currency type and quantity at ordinals 1 to 3.
    /// </summary>
    private static string GetSqlSelectMoneyCollectionsAddSubAmountDetailsById()
    {
      StringBuilder _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("  SELECT																");
      _sql_txt.AppendLine("  		mcasad_id														");
      _sql_txt.AppendLine("  	, mcasad_face_value													");
      _sql_txt.AppendLine("  	, mcasad_cage_currency_type											");
      _sql_txt.AppendLine("  	, mcasad_quantity													");
      _sql_txt.AppendLine("  FROM money_collections_add_sub_amount_details							");
      _sql_txt.AppendLine("  WHERE 1=1															");
      _sql_txt.AppendLine("  	AND mcasad_id = @pMoneyCollectionAddSubAmountId						");
      return _sql_txt.ToString();
    }

    /// <summary>
    /// Returns the collection type of the terminal that owns the money collection, or no row when
    /// the collection id matches nothing.
    /// </summary>
    private static string GetSqlSelectTerminalCollectionTypeByMoneyCollection()
    {
      StringBuilder _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("SELECT															");
      _sql_txt.AppendLine("	te_collection_type											");
      _sql_txt.AppendLine("FROM	money_collections										");
      _sql_txt.AppendLine("INNER JOIN terminals											");
      _sql_txt.AppendLine("	ON te_terminal_id = mc_terminal_id							");
      _sql_txt.AppendLine("WHERE	1=1														");
      _sql_txt.AppendLine("	AND mc_collection_id = @pMoneyCollectionId					");
      return _sql_txt.ToString();
    }

    /// <summary>
    /// One row per money collection, pairing it with a group number.
    /// </summary>
    private static string GetSqlInsertMoneyCollectionGrouped()
    {
      StringBuilder _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("  INSERT INTO   money_collections_grouped  ");
      _sql_txt.AppendLine("              ( mcg_money_collection_id    ");
      _sql_txt.AppendLine("              , mcg_grouped                ");
      _sql_txt.AppendLine("              )                            ");
      _sql_txt.AppendLine("       VALUES                              ");
      _sql_txt.AppendLine("              (  @pMoneyCollectionId       ");
      _sql_txt.AppendLine("              ,  @pGroupedId               ");
      _sql_txt.AppendLine("              )                            ");

      return _sql_txt.ToString();
    }

    /// <summary>
    /// One row holding the highest group number, or NULL when the table is empty.
    /// </summary>
    private static string GetSqlMaxGroupedId()
    {
      StringBuilder _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("  SELECT  MAX(mcg_grouped)                ");
      _sql_txt.AppendLine("   FROM   money_collections_grouped       ");

      return _sql_txt.ToString();
    }

    /// <summary>
    /// Wrapper that opens a DB_TRX and passes its transaction to the overload, which does not use
    /// it.
    /// </summary>
    public static DataTable GetUsersCollectors(int FormId, int GuiId)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        return GetUsersCollectors(FormId, GuiId, _trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Asks the profile-form business logic for the collector users of a form and GUI and converts
    /// the result to a DataTable. Its columns are renamed to GU_USER_ID, GU_USERNAME and
    /// GU_PROFILE_ID for readers of those names, such as isCollector. The DbTransaction argument is
    /// not used: the lookup runs on a new DB_TRX, outside the caller's transaction.
    /// </summary>
    public static DataTable GetUsersCollectors(int FormId, int GuiId, IDbTransaction DbTransaction)
    {
      var _profileFormController = new ProfileFormController(Log.GetLogger());

      var _request = new FindUsersCollectorsRequestDto
      {
        FormId = FormId,
        GuiId = (Bralavia.Constants.Legacy.ENUM_GUI)GuiId
      };

      using (DB_TRX _trx = new DB_TRX())
      {
        var _result = _profileFormController.ProfileFormBusinessLogic.FindUsersCollectors(_request, _trx.SqlTransaction);

        var _result2 =  Tools.ConvertLinqResultToDatatable(_result);

        // A null or column-less table is returned unchanged, since there are no columns to rename.
        if (_result2 != null && _result2.Columns.Count > 0)
        {
          _result2.Columns["UserId"].ColumnName = "GU_USER_ID";
          _result2.Columns["UserName"].ColumnName = "GU_USERNAME";
          _result2.Columns["ProfileId"].ColumnName = "GU_PROFILE_ID";
        }

        return _result2;
      }
    }

    public static Boolean isCollector(Int32 userId)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        return isCollector(userId, _trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Scans the collector list for the profile form GAMINGHALLCOLLECTOR_PROFILE with GuiId 15 and
    /// returns true on the first GU_USER_ID equal to userId. Because GetUsersCollectors ignores the
    /// transaction, each call runs a separate query.
    /// </summary>
    public static Boolean isCollector(Int32 userId, IDbTransaction DbTransaction)
    {
      DataTable Collectors = WELVOLIA.CommonA.GamingHall.GamingHallBL.GetUsersCollectors(GAMINGHALLCOLLECTOR_PROFILE, 15, DbTransaction);

      foreach (DataRow collector in Collectors.Rows)
      {
        if (Convert.ToInt32(collector["GU_USER_ID"]) == userId)
        {
          return true;
        }
      }
      return false;
    }

    public static Boolean isGamingHallAndNotCollector(Int32 userId)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        return isGamingHallAndNotCollector(userId, _trx.SqlTransaction);
      }
    }

    /// <summary>
    /// True only when gaming-hall mode is enabled, a transaction is given and the user is not a
    /// collector; a null transaction gives false before any collector lookup.
    /// </summary>
    public static Boolean isGamingHallAndNotCollector(Int32 userId, IDbTransaction DbTransaction)
    {
      if (Misc.IsGamingHallModeEnabled())
      {
        if (DbTransaction != null)
        {
          if (!isCollector(userId, DbTransaction)) return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Sums CM_INITIAL_BALANCE over every CAGE_CLOSE_SESSION movement of the session, grouped by
    /// denomination and cage currency type, and returns one national-currency denomination entry
    /// per group. Exceptions are not caught.
    /// </summary>
    public static void GetLastCashierCloseMovement(Int64 CashierSessionId,
      out List<CurrencyDenomination> CurrencyDenominations, SqlTransaction SqlTrx)
    {

      CurrencyDenominations = new List<CurrencyDenomination>();

      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("SELECT  SUM(CM_INITIAL_BALANCE) AS CM_INITIAL_BALANCE      ");
      _sb.AppendLine("       ,CM_CURRENCY_DENOMINATION                           ");
      _sb.AppendLine("       ,CM_CAGE_CURRENCY_TYPE                              ");
      _sb.AppendLine("  FROM   CASHIER_MOVEMENTS                                 ");
      _sb.AppendLine(" WHERE   CM_SESSION_ID = @pCashierSessionId                ");
      _sb.AppendLine("   AND   CM_TYPE = @pCageCloseSession                      ");
      _sb.AppendLine("  GROUP BY CM_CURRENCY_DENOMINATION, CM_CAGE_CURRENCY_TYPE ");
       
      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
        _cmd.Parameters.Add("@pCageCloseSession", SqlDbType.Int).Value = CASHIER_MOVEMENT.CAGE_CLOSE_SESSION;
        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          while ((_reader).Read())
          {

            // Quantity is total over denomination, converted with Convert.ToInt16, which rounds to
            // nearest with ties to even and throws OverflowException above 32767. A total of 500
            // at denomination 20 gives 25, and 50 at 20 gives 2.5, rounded to 2. A zero or
            // negative denomination gives quantity 1, with the sum kept as Total.
            Int16 _items = 0;
            if ((decimal)_reader["CM_CURRENCY_DENOMINATION"] > 0)
            {
              _items = Convert.ToInt16(((decimal)_reader["CM_INITIAL_BALANCE"]) / ((decimal)_reader["CM_CURRENCY_DENOMINATION"]));
            }
            else
            {
              _items = 1;
            }

            DenominationItem _item = new DenominationItem()
            {
              Type = (CageCurrencyType)_reader["CM_CAGE_CURRENCY_TYPE"],
              ISOCode = WELVOLIA.Common.CurrencyExchange.GetNationalCurrency(),
              Denominacion = (decimal)_reader["CM_CURRENCY_DENOMINATION"],
              Quantity = _items,
              Total = (decimal)_reader["CM_INITIAL_BALANCE"],
            };

            CurrencyDenomination _currency_denominaciones = new CurrencyDenomination();
            _currency_denominaciones.Currency = new Bralavia.CommonExtended.CurrencyIsoType(_item.ISOCode, Bralavia.Enums.CurrencyExchangeType.CURRENCY);
            _currency_denominaciones.Denomination = _item;
            CurrencyDenominations.Add(_currency_denominaciones);
          }
        }
      }
    }

    /// <summary>
    /// Records a session opening from cage amounts. The amounts go into cashier movements as
    /// CAGE_OPEN_SESSION, and the caller's movement table gets an OPEN_SESSION row for
    /// TotalDenominations plus a row for any difference from CageTotalValue. A cash-desk-open
    /// voucher is built, added to Voucher_list and saved under the operation id. The movement table
    /// is only added to here; nothing in this method saves it.
    /// </summary>
    public static void MovementsforGHOpenSession(CageDenominationsItems.CageDenominationsDictionary _cageAmounts, CashierSessionInfo CashierSessionInfo, Int64 _operation_id, SqlTransaction Trx, decimal CageTotalValue, decimal TotalDenominations
      , ref CashierMovementsTable _cm_mov_table, ref CageDenominationsItems.CageDenominationsDictionary Amounts_for_voucher_denominations, ref ArrayList Voucher_list)
    {
        Cage.InsertCageCurrenciesIntoCashierMovements(_cageAmounts, CASHIER_MOVEMENT.CAGE_OPEN_SESSION, 0, CashierSessionInfo, _operation_id, Trx);
        Decimal _diff;
        _diff = 0;
        // (CASHIER_MOVEMENT)(-1) marks equal totals, where no difference row is written.
        CASHIER_MOVEMENT _operation = ((CASHIER_MOVEMENT)(- 1));
        // A cage total of 1000 against 950 in denominations gives 50 and a CAGE_OPEN_SESSION_MORE
        // row of 50; 900 against 950 gives -50 and a CAGE_OPEN_SESSION_LESS row of Math.Abs(-50) =
        // 50.
        _diff = (CageTotalValue - TotalDenominations);
        if ((_diff < 0))
        {
            _operation = CASHIER_MOVEMENT.CAGE_OPEN_SESSION_LESS;
        }
        else
        {
            if ((_diff > 0))
            {
                _operation = CASHIER_MOVEMENT.CAGE_OPEN_SESSION_MORE;
            }
        }

        _cm_mov_table.Add(_operation_id, CASHIER_MOVEMENT.OPEN_SESSION, TotalDenominations, 0, "");
        if ((_operation != ((CASHIER_MOVEMENT)(- 1))))
        {
            _cm_mov_table.Add(_operation_id, _operation, Math.Abs(_diff), 0, "");
        }

        WELVOLIA.Common.VoucherBusinessLogic.Factories.VoucherCashDeskOpenFactory _cashDeskOpenFactory;
        _cashDeskOpenFactory = new WELVOLIA.Common.VoucherBusinessLogic.Factories.VoucherCashDeskOpenFactory();
        Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCashDeskOpen _open;
        _open = new Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCashDeskOpen(_cashDeskOpenFactory.Create(PrintMode.Print, CASHIER_MOVEMENT.OPEN_SESSION, Trx), Trx);
        // The cage amounts are copied into the caller's voucher dictionary before the body is
        // built, because the body factory reads that dictionary.
        foreach (KeyValuePair<WELVOLIA.Common.CageDenominationsItems.CageDenominationKey, WELVOLIA.Common.CageDenominationsItems.CageDenominationsItem> _item in _cageAmounts)
        {
            Amounts_for_voucher_denominations.Add(_item.Key, _item.Value);
        }
          
        WELVOLIA.Common.VoucherBusinessLogic.Factories.VoucherCageFillInFillOutBodyFactory _bodyFactory;
        _bodyFactory = new WELVOLIA.Common.VoucherBusinessLogic.Factories.VoucherCageFillInFillOutBodyFactory();
        Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCageFillInFillOutBody _bodyDeom;
        // The body is a preview-mode fill-in/fill-out voucher whose HTML is set into the open
        // voucher's body parameter before Save, so the saved voucher carries that body.
        _bodyDeom = new Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCageFillInFillOutBody(_bodyFactory.Create(_operation_id, PrintMode.Preview, CASHIER_MOVEMENT.OPEN_SESSION, Amounts_for_voucher_denominations, Trx), Trx);
        _open.SetParameterValue("@VOUCHER_CASH_DESK_OPEN_BODY", _bodyDeom.VoucherHTML);
        Voucher_list.Add(_open);
        _open.Save(_operation_id, Trx);
    }

    /// <summary>
    /// Returns the venue's id, external id and names, or null when no row matches or a read fails.
    /// GetString throws on a null column, so a venue with a null name or external id is also logged
    /// and gives null.
    /// </summary>
    internal static VenueInfo GetVenueInfoByVenueId(int venueId, SqlTransaction sqlTrx)
    {
      VenueInfo venue = new VenueInfo();
      StringBuilder _sql_sb;
      _sql_sb = new StringBuilder();

      try
      {
        _sql_sb.Append("     SELECT VE_VENUE_ID ");
        _sql_sb.Append("           ,VE_EXTERNAL_VENUE_ID ");
        _sql_sb.Append("           ,VE_SHORTNAME ");
        _sql_sb.Append("           ,VE_FULLNAME ");
        _sql_sb.Append("       FROM   [VENUES]     ");
        _sql_sb.Append("       WHERE  VE_VENUE_ID =  @pVenueId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_cmd.Parameters.Add("@pVenueId", SqlDbType.Int).Value = venueId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              venue.Id = _reader.GetInt32(_reader.GetOrdinal("VE_VENUE_ID"));
              venue.ExternalVenueId = _reader.GetString(_reader.GetOrdinal("VE_EXTERNAL_VENUE_ID"));
              venue.ShortName = _reader.GetString(_reader.GetOrdinal("VE_SHORTNAME"));
              venue.FullName = _reader.GetString(_reader.GetOrdinal("VE_FULLNAME"));

              return venue;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    }
    
    /// <summary>
    /// ExecuteScalar gives null when the session doesn't exist and DBNull when the flag is null;
    /// both return false, as do errors. A present value is unboxed to bool, so the column must be
    /// bit.
    /// </summary>
    internal static bool isSessionCollector(long sessionId, SqlTransaction sqlTrx)
    {
      StringBuilder _sql_sb;
      _sql_sb = new StringBuilder();

      try
      {
        _sql_sb.Append("     SELECT CS_IS_SESSION_COLLECTOR           ");
        _sql_sb.Append("       FROM   [CASHIER_SESSIONS]              ");
        _sql_sb.Append("       WHERE  CS_SESSION_ID =  @pSessionId   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = sessionId;

          object result = _sql_cmd.ExecuteScalar();
          if (result != null && result != DBNull.Value)
          {
            return (bool)result;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Maps an operation to its cashier session through ACCOUNT_OPERATIONS and returns that
    /// session's collector flag. A missing operation, a null session id or a session id of 0 gives
    /// false. The unboxing cast needs AO_CASHIER_SESSION_ID to be bigint.
    /// </summary>
    internal static bool isCollectorByOperationId(long operationId, SqlTransaction sqlTrx)
    {
      StringBuilder _sql_sb;
      object result;
      long sessionId = 0;

      _sql_sb = new StringBuilder();

      try
      {
        _sql_sb.Append("     SELECT AO_CASHIER_SESSION_ID                 ");
        _sql_sb.Append("       FROM   [ACCOUNT_OPERATIONS]                ");
        _sql_sb.Append("       WHERE  AO_OPERATION_ID =  @pOperationId   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = operationId;

          result = _sql_cmd.ExecuteScalar();
          if (result != null && result != DBNull.Value)
          {
            sessionId = (long)result;
          }
        }

        
        if (sessionId > 0)
        {
          return isSessionCollector(sessionId, sqlTrx);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion

    /// <summary>
    /// Counts the session only when it is flagged as a collector session, has no closing date and
    /// has CS_STATUS 0, and its cashier is a terminal named COLLECTOR_DEVICE. These conditions sit
    /// in the ON clause of an inner join, where they filter exactly as they would in WHERE.
    /// </summary>
    public static Boolean IsSessionOpenInBralaviaCollect(long IdSession, SqlTransaction SqlTrx)
    {
        StringBuilder _sql_str;

        Boolean Result = false;

        try
        {
            _sql_str = new StringBuilder();
            _sql_str.AppendLine(" SELECT COUNT(*)	AS IS_OPEN_SESSION_IN_APP         ");
            _sql_str.AppendLine(" FROM  CASHIER_SESSIONS 	AS	CS						      ");
            _sql_str.AppendLine(" INNER JOIN CASHIER_TERMINALS AS CT                 ");
            _sql_str.AppendLine(" ON CS.CS_CASHIER_ID = CT.CT_CASHIER_ID             ");
            _sql_str.AppendLine(" AND CT.CT_NAME = 'COLLECTOR_DEVICE'                ");
            _sql_str.AppendLine(" AND CS.CS_IS_SESSION_COLLECTOR = 1                 ");
            _sql_str.AppendLine(" AND CS.CS_CLOSING_DATE IS NULL                     ");
            _sql_str.AppendLine(" AND CS.CS_STATUS = 0                               ");
            _sql_str.AppendLine(" WHERE   CS.CS_SESSION_ID= @SessionId               ");

            Boolean _IsOpenSessionInBralaviaCollect= false;    

            using (SqlCommand cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
            {
                cmd.Parameters.Add("@SessionId", SqlDbType.Int).Value = IdSession;

                using (SqlDataReader Reader = cmd.ExecuteReader())
                {
                    if (Reader.Read())
                    {
                        // True only for a count of exactly 1; errors are logged and give false.
                        _IsOpenSessionInBralaviaCollect = Reader.GetInt32(0) == 1;
                    }
                }
            }

            return _IsOpenSessionInBralaviaCollect;
        }
        catch (Exception e)
        {
            Log.Exception(e);
        }

        return Result;
    }
  }
}

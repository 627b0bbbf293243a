/*
 * Runs the stored procedure CageGetGlobalReportData inside a DB_TRX transaction and packs its
 * result sets into a TYPE_CAGE_GLOBAL_SESSION_REPORT: six become DataTables and the first cell of
 * the seventh becomes a stored-stock flag. Both ReadCageGlobalReport overloads and the
 * two-argument ReadCageGlobalSessionsReport pass their work to the four-argument overload. When no
 * session list is given they pass "ALL", and when no vault is given they pass an empty vault id.
 * On a SqlException the error is logged and the six tables are reset to empty, so the caller still
 * gets a report object.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using Bralavia.Database;
  using Bralavia.Logger;

  /// <summary>
  /// Read global info for cage session
  /// </summary>
  public class CageSessionReport
  {
    public TYPE_CAGE_GLOBAL_SESSION_REPORT ReadCageGlobalReport()
    {
      CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT _cage_global_report;
      bool _one_session_status;

      _cage_global_report = ReadCageGlobalSessionsReport("ALL", out _one_session_status);

      return _cage_global_report;
    }

    /// <summary>
    /// Works like the parameterless form, but VaultId reaches the procedure only if it parses as a
    /// positive long.
    /// </summary>
    public TYPE_CAGE_GLOBAL_SESSION_REPORT ReadCageGlobalReport(string VaultId)
    {
      TYPE_CAGE_GLOBAL_SESSION_REPORT _cage_global_report;
      bool _one_session_status;

      _cage_global_report = ReadCageGlobalSessionsReport("ALL", out _one_session_status, VaultId);

      return _cage_global_report;
    }

    /// <summary>
    /// Read information from procedure CageGetGlobalReportData
    /// </summary>
    public TYPE_CAGE_GLOBAL_SESSION_REPORT ReadCageGlobalSessionsReport(String CageIdList, out bool OneSessionStatus)
    {
      // An empty VaultId fails the IsNullOrEmpty test in the vault check, so no vault filter is
      // sent.
      return ReadCageGlobalSessionsReport(CageIdList, out OneSessionStatus, "");
    }

    /// <summary>
    /// Read only one vault from a Cage Session
    /// </summary>
    public TYPE_CAGE_GLOBAL_SESSION_REPORT ReadCageGlobalSessionsReport(String CageIdList, out bool OneSessionStatus, String VaultId)
    {
      // Set before the try because an out parameter must be assigned on every path, including the
      // catch.
      OneSessionStatus = false;
      DataSet _ds;
      TYPE_CAGE_GLOBAL_SESSION_REPORT _result;
      _ds = new DataSet();
      _result = new TYPE_CAGE_GLOBAL_SESSION_REPORT();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // The command runs on the DB_TRX transaction's connection and inside that transaction.
          using (SqlCommand _sql_cmd = new SqlCommand("CageGetGlobalReportData", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.CommandType = System.Data.CommandType.StoredProcedure;

            //// CAGE SESSION ID
            if (CageIdList != "ALL")
            {
              // Any value other than the exact string "ALL", including an empty string, is sent
              // unchanged as a VarChar list.
              _sql_cmd.Parameters.Add("@pCageSessionIds", System.Data.SqlDbType.VarChar).Value = CageIdList;
            }

            long _result_vaultId;

            // The vault filter applies only when no explicit session list is given. With "ALL",
            // VaultId "12" adds @pVaultId, but "0", "-3" or "abc" add nothing. The original string
            // is sent, not the parsed number.
            if (!string.IsNullOrEmpty(VaultId) && CageIdList == "ALL" && long.TryParse(VaultId, out _result_vaultId) && _result_vaultId > 0)
            {
              _sql_cmd.Parameters.Add("@pVaultId", System.Data.SqlDbType.VarChar).Value = VaultId;
            }

            using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_cmd))
            {
              // Fill Dataset
              _sql_adapter.Fill(_ds);

              // Tables are read by position, so the procedure's result-set order must match these
              // indices. Fewer than seven sets raises an IndexOutOfRangeException, which the
              // SqlException catch does not handle.
              _result.CageDtStock = _ds.Tables[0];
              _result.CageDtTransactions = _ds.Tables[1];
              _result.CageDtCustomLiabilities = _ds.Tables[2];
              _result.CageDtSessionSummary = _ds.Tables[3];
              _result.CageDtSessionOtherSystemConcepts = _ds.Tables[4];
              _result.CageDtCounts = _ds.Tables[5];

              // If the seventh set has no rows, both StockIsStored and OneSessionStatus keep their
              // false default. The cast expects a bit value in the first cell, and a DBNull there
              // would throw.
              if (_ds.Tables[6].Rows.Count > 0)
              {
                _result.StockIsStored = (bool)_ds.Tables[6].Rows[0][0];
                OneSessionStatus = _result.StockIsStored;
              }
            }
          }
        }
      }
      catch (SqlException _ex)
      {
        // Any tables already assigned from a partial read are replaced with empty ones.
        // StockIsStored and the currency fields are left as they were.
        Log.Exception(_ex);
        _result.CageDtStock = new DataTable();
        _result.CageDtTransactions = new DataTable();
        _result.CageDtCustomLiabilities = new DataTable();
        _result.CageDtSessionSummary = new DataTable();
        _result.CageDtSessionOtherSystemConcepts = new DataTable();
        _result.CageDtCounts = new DataTable();
      }

      return _result;
    }

    /// <summary>
    /// Holds one report's data. The reader above does not fill deposits or withdraws, so they stay
    /// zero unless a caller sets them.
    /// </summary>
    public class TYPE_CAGE_GLOBAL_SESSION_REPORT
    {
      #region "Attributes"
      private Currency m_cage_deposits;
      private Currency m_cage_withdraws;

      private DataTable m_cage_stock;
      private DataTable m_cage_transactions;
      private DataTable m_cage_custom_liabilities;
      private DataTable m_cage_session_summary;
      private DataTable m_cage_session_other_system_concepts;
      private DataTable m_cage_counts;
      private bool m_stock_is_stored;
      #endregion

      #region "Properties"
      /// <summary>
      /// Cage Deposits
      /// </summary>
      public Currency CageDeposits
      {
        get
        {
          return this.m_cage_deposits;
        }
        set
        {
          this.m_cage_deposits = value;
        }
      }

      /// <summary>
      /// Cage Withdraws
      /// </summary>
      public Currency CageWithdraws
      {
        get
        {
          return this.m_cage_withdraws;
        }
        set
        {
          this.m_cage_withdraws = value;
        }
      }

      /// <summary>
      /// Cage Stock
      /// </summary>
      public DataTable CageDtStock
      {
        get
        {
          return this.m_cage_stock;
        }
        set
        {
          this.m_cage_stock = value;
        }
      }

      /// <summary>
      /// Cage Transactions
      /// </summary>
      public DataTable CageDtTransactions
      {
        get
        {
          return this.m_cage_transactions;
        }
        set
        {
          this.m_cage_transactions = value;
        }
      }

      /// <summary>
      /// Cage Custom Liabilities
      /// </summary>
      public DataTable CageDtCustomLiabilities
      {
        get
        {
          return this.m_cage_custom_liabilities;
        }
        set
        {
          this.m_cage_custom_liabilities = value;
        }
      }

      /// <summary>
      /// Cage Session Summary
      /// </summary>
      public DataTable CageDtSessionSummary
      {
        get
        {
          return this.m_cage_session_summary;
        }
        set
        {
          this.m_cage_session_summary = value;
        }
      }
      
      /// <summary>
      /// Cage Session Other System Concepts
      /// </summary>
      public DataTable CageDtSessionOtherSystemConcepts
      {
        get
        {
          return this.m_cage_session_other_system_concepts;
        }
        set
        {
          this.m_cage_session_other_system_concepts = value;
        }
      }

      /// <summary>
      /// Cage Counts
      /// </summary>
      public DataTable CageDtCounts
      {
        get
        {
          return this.m_cage_counts;
        }
        set
        {
          this.m_cage_counts = value;
        }
      }

      /// <summary>
      /// Cage Result
      /// </summary>
      public Currency CageResult
      {
        get
        {
          // Computed on each read and never stored. For example, deposits of 150 and withdraws of
          // 40 give 110. This relies on Currency converting to and from decimal.
          return (Currency)((decimal)this.m_cage_deposits - (decimal)m_cage_withdraws);
        }
      }

      /// <summary>
      /// Stock is Stored in data base.
      /// </summary>
      public Boolean StockIsStored
      {
        get
        {
          return this.m_stock_is_stored;
        }
        set
        {
          this.m_stock_is_stored = value;
        }
      }
      #endregion

      #region "Constructor"
      /// <summary>
      /// Constructor
      /// </summary>
      public TYPE_CAGE_GLOBAL_SESSION_REPORT()
      {
        // Tables start empty rather than null, so callers can read their Rows before any query is
        // made.
        this.m_cage_deposits = 0;
        this.m_cage_withdraws = 0;
        this.m_cage_stock = new DataTable();
        this.m_cage_transactions = new DataTable();
        this.m_cage_custom_liabilities = new DataTable();
        this.m_cage_session_summary = new DataTable();
        this.m_cage_session_other_system_concepts = new DataTable();
        this.m_cage_counts = new DataTable();
      }
      #endregion
    }
  }
}

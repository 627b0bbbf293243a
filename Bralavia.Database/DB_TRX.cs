using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace Bralavia.Database
{
  // The database transaction of Bralavia.Database: one WGDB connection with one open transaction.
  // Commit keeps the object usable (the next transaction starts on the same connection); Dispose
  // rolls back what was not committed and closes the connection.
  public class DB_TRX : IDisposable
  {
    public enum ISOLATIONLEVEL
    {
      READ_COMMITTED = 0,
    }

    private SqlConnection m_sql_conn;
    private SqlTransaction m_sql_trx;
    private IsolationLevel m_isolation_level;
    private Boolean m_disposed;

    #region Properties

    // Null when WGDB gave no open connection (database down or not initialized).
    public SqlTransaction SqlTransaction
    {
      get
      {
        return m_sql_trx;
      }
    } // SqlTransaction

    public SqlConnection SqlConnection
    {
      get
      {
        return m_sql_conn;
      }
    } // SqlConnection

    #endregion

    #region Constructors

    public DB_TRX()
      : this(WGDB.DbConnection.Main, null, IsolationLevel.Unspecified)
    {
    } // DB_TRX

    public DB_TRX(String TXName)
      : this(WGDB.DbConnection.Main, TXName, IsolationLevel.Unspecified)
    {
    } // DB_TRX

    public DB_TRX(WGDB.DbConnection Db)
      : this(Db, null, IsolationLevel.Unspecified)
    {
    } // DB_TRX

    public DB_TRX(WGDB.DbConnection Db, String TXName)
      : this(Db, TXName, IsolationLevel.Unspecified)
    {
    } // DB_TRX

    // DbId: the number of a WGDB.DbConnection (0 main database, 1 local payment system).
    public DB_TRX(Int32 DbId, String TXName)
      : this((WGDB.DbConnection)DbId, TXName, IsolationLevel.Unspecified)
    {
    } // DB_TRX

    public DB_TRX(ISOLATIONLEVEL Level)
      : this(WGDB.DbConnection.Main, null, IsolationLevel.ReadCommitted)
    {
    } // DB_TRX

    public DB_TRX(SNAPSHOT_SCOPE_TRX Scope)
      : this(WGDB.DbConnection.Main, null, Scope == SNAPSHOT_SCOPE_TRX.READ_COMMITTED ? IsolationLevel.ReadCommitted : IsolationLevel.Snapshot)
    {
    } // DB_TRX

    private DB_TRX(WGDB.DbConnection Db, String TXName, IsolationLevel Level)
    {
      m_isolation_level = Level;
      m_disposed = false;

      m_sql_conn = WGDB.Connection(Db, TXName);
      if (m_sql_conn == null)
      {
        return;
      }

      try
      {
        Begin();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        WGDB.Close(m_sql_conn);
        m_sql_conn = null;
        m_sql_trx = null;
      }
    } // DB_TRX

    #endregion

    #region Public Methods

    // Commits the open transaction and starts the next one on the same connection.
    public Boolean Commit()
    {
      if (m_sql_trx == null)
      {
        return false;
      }

      try
      {
        m_sql_trx.Commit();
        m_sql_trx.Dispose();
        m_sql_trx = null;

        Begin();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Commit

    // Undoes the open transaction and starts the next one on the same connection.
    public void Rollback()
    {
      if (m_sql_trx == null)
      {
        return;
      }

      try
      {
        if (m_sql_trx.Connection != null)
        {
          m_sql_trx.Rollback();
        }
        m_sql_trx.Dispose();
        m_sql_trx = null;

        Begin();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // Rollback

    public SqlDataReader ExecuteReader(SqlCommand SqlCmd)
    {
      Attach(SqlCmd);

      return SqlCmd.ExecuteReader();
    } // ExecuteReader

    public Int32 ExecuteNonQuery(SqlCommand SqlCmd)
    {
      Attach(SqlCmd);

      return SqlCmd.ExecuteNonQuery();
    } // ExecuteNonQuery

    public Object ExecuteScalar(SqlCommand SqlCmd)
    {
      Attach(SqlCmd);

      return SqlCmd.ExecuteScalar();
    } // ExecuteScalar

    public Int32 Fill(SqlDataAdapter SqlDa, DataTable Table)
    {
      AttachAdapter(SqlDa);

      return SqlDa.Fill(Table);
    } // Fill

    public Int32 Fill(SqlDataAdapter SqlDa, DataSet DataSet)
    {
      AttachAdapter(SqlDa);

      return SqlDa.Fill(DataSet);
    } // Fill

    // Rolls back what was not committed and closes the connection.
    public void Dispose()
    {
      if (m_disposed)
      {
        return;
      }
      m_disposed = true;

      if (m_sql_trx != null)
      {
        WGDB.RollbackTransaction(m_sql_trx);
        m_sql_trx = null;
      }

      WGDB.Close(m_sql_conn);
      m_sql_conn = null;
    } // Dispose

    #endregion

    #region Private Methods

    private void Begin()
    {
      if (m_isolation_level == IsolationLevel.Unspecified)
      {
        m_sql_trx = m_sql_conn.BeginTransaction();
      }
      else
      {
        m_sql_trx = m_sql_conn.BeginTransaction(m_isolation_level);
      }
    } // Begin

    private void Attach(SqlCommand SqlCmd)
    {
      if (m_sql_trx == null)
      {
        throw new InvalidOperationException("DB_TRX: no open database transaction.");
      }

      SqlCmd.Connection = m_sql_trx.Connection;
      SqlCmd.Transaction = m_sql_trx;
    } // Attach

    private void AttachAdapter(SqlDataAdapter SqlDa)
    {
      foreach (SqlCommand _cmd in new SqlCommand[] { SqlDa.SelectCommand, SqlDa.InsertCommand, SqlDa.UpdateCommand, SqlDa.DeleteCommand })
      {
        if (_cmd != null)
        {
          Attach(_cmd);
        }
      }
    } // AttachAdapter

    #endregion
  } // DB_TRX
}

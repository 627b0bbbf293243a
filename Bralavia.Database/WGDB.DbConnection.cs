using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace Bralavia.Database
{
  // The part of WGDB that opens connections by kind: the main database, the local payment system
  // (LPS) database on this machine, and read connections to the main servers.
  public static partial class WGDB
  {
    public enum DbConnection
    {
      Main = 0,
      LPS = 1,
      ConnectionLPS = LPS,
      ReadOnly = 2,
      ReadConn1 = 3,
    }

    // The local payment system database stands on this machine.
    private const String LPS_DATA_SOURCE = "localhost";

    public static Boolean IsMainDatabaseConnected
    {
      get
      {
        return m_conn_state == ConnectionState.Open;
      }
    } // IsMainDatabaseConnected

    // The connection string of a kind of connection, or null when there is none.
    public static String ConnectionString(DbConnection Db)
    {
      SqlConnectionStringBuilder _builder;
      String _server_1;
      String _server_2;

      switch (Db)
      {
        case DbConnection.Main:
          return m_connection_string;

        case DbConnection.LPS:
          _server_1 = LPS_DATA_SOURCE;
          _server_2 = null;

          return InternalConnectionString(m_client_id, ref _server_1, ref _server_2, m_username);

        case DbConnection.ReadOnly:
        case DbConnection.ReadConn1:
          if (String.IsNullOrEmpty(m_connection_string))
          {
            return null;
          }
          try
          {
            _builder = new SqlConnectionStringBuilder(m_connection_string);
            _builder.ApplicationIntent = ApplicationIntent.ReadOnly;

            return _builder.ConnectionString;
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }

          return m_connection_string;
      }

      return null;
    } // ConnectionString

    // An opened connection of the given kind, or null when it can't be opened.
    public static SqlConnection Connection(DbConnection Db)
    {
      return Connection(Db, null);
    } // Connection

    public static SqlConnection Connection(DbConnection Db, String TXName)
    {
      String _conn_string;
      SqlConnection _conn;

      if (Db == DbConnection.Main)
      {
        return Connection(TXName);
      }

      _conn_string = ConnectionString(Db);
      if (String.IsNullOrEmpty(_conn_string))
      {
        Log.Error("Not connected to Database " + Db.ToString() + " --> no connection string.");

        return null;
      }

      _conn = null;
      try
      {
        _conn = new SqlConnection(_conn_string);
        _conn.Open();

        return _conn;
      }
      catch (Exception _ex)
      {
        Log.Error("Exception on Bralavia.Database.WGDB.Connection " + Db.ToString());
        Log.Exception(_ex);
        Close(_conn);
      }

      return null;
    } // Connection

    // True when a connection of the given kind opens now.
    public static Boolean TestConnection(DbConnection Db)
    {
      if (Db == DbConnection.Main && !IsMainDatabaseConnected)
      {
        return false;
      }

      using (SqlConnection _conn = Connection(Db, null))
      {
        return _conn != null && _conn.State == ConnectionState.Open;
      }
    } // TestConnection
  } // WGDB
}

using System;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace Bralavia.Database
{
  // WGDB (connection string by kind): the working connection string to a database given by its
  // servers, for a kind of connection (a read-only one asks for read intent), as SCLM opens them.
  public static partial class WGDB
  {
    public static String InternalConnectionString(int ClientId, ref string DbServer1, ref string DbServer2, string UserName, DbConnection Db, String ApplicationName)
    {
      String _connection_string;
      SqlConnectionStringBuilder _builder;

      _connection_string = InternalConnectionString(ClientId, ref DbServer1, ref DbServer2, UserName);
      if (String.IsNullOrEmpty(_connection_string))
      {
        return _connection_string;
      }

      try
      {
        _builder = new SqlConnectionStringBuilder(_connection_string);

        if (Db == DbConnection.ReadOnly || Db == DbConnection.ReadConn1)
        {
          _builder.ApplicationIntent = ApplicationIntent.ReadOnly;
        }

        if (!String.IsNullOrEmpty(ApplicationName))
        {
          _builder.ApplicationName = ApplicationName;
        }

        return _builder.ConnectionString;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _connection_string;
    } // InternalConnectionString
  } // WGDB
}

/*
 * Reports and shares Internet reachability, gated by the PinPad RequiredInternetConnection general
 * parameter. When that parameter is false, each method returns true without touching the network
 * or the database. CheckForInternetConnection probes by opening a web stream.
 * UpdateServiceInternetConnectionStatus stores one row per service and machine, and
 * GetServiceInternetConnectionStatus reads those rows. Among machines running the same service,
 * only the alphabetically first connected one counts as having the connection when IsService is
 * set.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
   public static class InternetConnection
   {
      #region Properties

      //------------------------------------------------------------------------------
      // PURPOSE: Get the general param value that marks if there should be an Internet 
      //          connection.
      // 
      //  PARAMS:
      //      - None
      // RETURN:
      //      - It returns TRUE if the pinpad requires Internet connection and FALSE in other case.
      // 
      public static Boolean RequiredInternetConnection
      {
         get
         {
            // false is passed as the fallback for this parameter.
            return GeneralParam.GetBoolean("PinPad", "RequiredInternetConnection", false);
         }
      }

      #endregion

      #region Public methods

      /// <summary>
      /// Return the result (TRUE or FALSE) of checking the Internet connection, depending on the general param value
      /// </summary>
      /// <returns>It returns TRUE if there is an Internet connection and FALSE in other case</returns>
      public static Boolean CheckForInternetConnection()
      {
        
         // INTERNET_CHECK CONNECTION
         if (!RequiredInternetConnection) { return true; }

         try
         {
            using (System.Net.WebClient _client = new System.Net.WebClient())
            {
               // Success only needs the stream to open, and nothing is read. Any exception, such
               // as no network, a name-resolution failure or an HTTP error, gives false.
               using (System.IO.Stream _stream = _client.OpenRead("http://www.google.com"))
               { return true; }
            }
         }
         catch { return false; }
      }

      //------------------------------------------------------------------------------
      // PURPOSE: Update Bird Service Internet Connetion Status.
      // 
      //  PARAMS:
      //      - INPUT:
      //           - ServiceName:              Service Name.
      //           - HasInternetConnection:    Has internet connection. 
      //      - OUTPUT:
      //           - None
      //
      // RETURNS:
      //      - Accepted:    True.
      // 
      public static Boolean UpdateServiceInternetConnectionStatus(String ServiceName, Boolean HasInternetConnection)
      {
         // INTERNET_CHECK CONNECTION
         if (!RequiredInternetConnection) { return true; }

         try
         {
            StringBuilder _sb = new StringBuilder();
            // Inserts the row for this service and machine, or updates its flag and time if it
            // exists.
            _sb.AppendLine("IF NOT EXISTS (SELECT * FROM SERVICE_INTERNET_CONNECTION WHERE SIC_PROTOCOL = @pServiceName AND SIC_SERVER_NAME = @pServerName) ");
            _sb.AppendLine("BEGIN ");
            _sb.AppendLine("	INSERT INTO   SERVICE_INTERNET_CONNECTION                       ");
            _sb.AppendLine("                ( SIC_PROTOCOL                                    ");
            _sb.AppendLine("                , SIC_SERVER_NAME                                 ");
            _sb.AppendLine("                , SIC_HAS_INTERNET_CONNECTION                     ");
            _sb.AppendLine("                , SIC_LAST_UPDATE)                                ");
            _sb.AppendLine("         VALUES                                                   ");
            _sb.AppendLine("                ( @pServiceName                                   ");
            _sb.AppendLine("                , @pServerName                                    ");
            _sb.AppendLine("                , @pHasInternetConnection                         ");
            _sb.AppendLine("                , GETDATE())                                      ");
            _sb.AppendLine("END                                                               ");
            _sb.AppendLine("ELSE                                                              ");
            _sb.AppendLine("BEGIN                                                             ");
            _sb.AppendLine("	UPDATE   SERVICE_INTERNET_CONNECTION                            ");
            _sb.AppendLine("	   SET   SIC_HAS_INTERNET_CONNECTION = @pHasInternetConnection  ");
            _sb.AppendLine("		     , SIC_LAST_UPDATE  = GETDATE()                           ");
            _sb.AppendLine("	 WHERE   SIC_PROTOCOL     = @pServiceName                       ");
            _sb.AppendLine("	   AND   SIC_SERVER_NAME  = @pServerName                        ");
            _sb.AppendLine("END                                                               ");
            _sb.AppendLine("                                                                  ");
            // Afterwards, clears the connected flag on every row, for any service or server, whose
            // last update falls outside the DATEADD window. A server that stops reporting is then
            // treated as disconnected.
            _sb.AppendLine("  UPDATE SERVICE_INTERNET_CONNECTION                              ");
            _sb.AppendLine("     SET SIC_HAS_INTERNET_CONNECTION = 0                          ");
            _sb.AppendLine("   WHERE DATEADD(MINUTE , +1.2 , SIC_LAST_UPDATE) <=  GETDATE()   ");
            _sb.AppendLine("     AND SIC_HAS_INTERNET_CONNECTION = 1                          ");

            using (DB_TRX _sql_trx = new DB_TRX())
            {
               using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
               {
                  // The server name is always this machine's name, so each machine maintains only
                  // its own row.
                  _sql_command.Parameters.Add("@pHasInternetConnection", SqlDbType.Bit).Value = HasInternetConnection;
                  _sql_command.Parameters.Add("@pServiceName", System.Data.SqlDbType.NVarChar).Value = ServiceName;
                  _sql_command.Parameters.Add("@pServerName", System.Data.SqlDbType.NVarChar).Value = Environment.MachineName;

                  // ExecuteNonQuery reports the rows affected across the whole batch. Commit
                  // happens only when that is above zero; otherwise the transaction is disposed
                  // without Commit and false is returned.
                  if (_sql_command.ExecuteNonQuery() > 0)
                  {
                     _sql_trx.Commit();

                     return true;
                  }
               }
            }
         }
         catch (Exception _ex)
         {
            // Errors are logged and give false rather than propagating.
            Log.Warning("InternetConnection. Exception in function: UpdateServiceInternetConnectionStatus");
            Log.Exception(_ex);
         }

         return false;
      }

       /// <summary>
       /// Finds the connected server with the lowest name for the service. With IsService false,
       /// returns true whenever any such server exists. With IsService true, returns true only if
       /// that server is this machine: with A and B connected, machine B gets false. No connected
       /// row, or an exception, gives false.
       /// </summary>
       public static Boolean GetServiceInternetConnectionStatus(String ServiceName, Boolean IsService = false)
      {
         // INTERNET_CHECK CONNECTION
         if (!RequiredInternetConnection) { return true; }
            try
            {
               StringBuilder _sb = new StringBuilder();
               _sb.AppendLine("    SELECT  TOP(1) SIC_SERVER_NAME          ");
               _sb.AppendLine("      FROM  SERVICE_INTERNET_CONNECTION     ");
               _sb.AppendLine("     WHERE  SIC_PROTOCOL  = @pServiceName   ");
               _sb.AppendLine("       AND  SIC_HAS_INTERNET_CONNECTION = 1 ");
               _sb.AppendLine("  ORDER BY  SIC_SERVER_NAME ASC             ");
   
               using (DB_TRX _sql_trx = new DB_TRX())
               {
                  using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
                  {
                     _sql_command.Parameters.Add("@pServiceName", System.Data.SqlDbType.NVarChar).Value = ServiceName;


                     Object _obj_server_name = _sql_command.ExecuteScalar();
                     
                     if (_obj_server_name != null && _obj_server_name != DBNull.Value)
                     {
                        String _server_name = _obj_server_name.ToString();
                        // The stored name is trimmed, and both names are lower-cased before
                        // comparing.
                        Boolean _has_internet_connection = _server_name.ToLower().Trim().Equals(Environment.MachineName.ToLower());

                        // if is a service, then check "_has_internet_connection" value else return true
                        return !IsService || _has_internet_connection;
                     }

                  }
               }
            }
            catch (Exception _ex)
            {
               Log.Warning("InternetConnection. Exception in function: GetServiceInternetConnectionStatus");
               Log.Exception(_ex);
            }

         return false;
      }
      #endregion

   }
}

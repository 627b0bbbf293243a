/*
 * Static helpers that read and delete route assignments within a transaction the caller already
 * holds. Each method builds a parameterized command on Trx.Connection and enlists it in Trx, so it
 * sees the transaction's uncommitted changes, and the caller decides whether to commit or roll
 * back. Exceptions are logged and never rethrown: they come back as false or as a table that is
 * empty or partly filled. GetRouteCollectorIdFromUserIdForVaultId returns rc_id values, the same
 * key DeleteRouteCollectorByRouteCollectorId deletes by.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Logger;

namespace WELVOLIA.CommonA.GamingHall
{
  public static class GamingHallRoutes
  {
    /// <summary>
    /// Determine if user have assigned routes for vault
    /// </summary>
    /// <returns>True if have any coincidence</returns>
    public static Boolean UserHasRoutesAssignedInVaultId(Int32 UserId, Int32 VaultId, SqlTransaction Trx)
    {
      Int32 _result = 0;

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        // Counts this user's route_collector rows whose route has the given ro_vault_id; a user on
        // two routes in that vault gives 2.
        _sb.AppendLine("     SELECT count(rc.rc_route_id)                                                    ");
        _sb.AppendLine("     FROM   route_collector rc                                                       ");
        _sb.AppendLine("     INNER JOIN routes r ON rc.rc_route_id = r.ro_id                                 ");
        _sb.AppendLine("     WHERE rc.rc_user_collector_id = @UserId AND r.ro_vault_id = @VaultId            ");

        // The command takes Trx as well as its connection, because SqlClient will not run a
        // command on a connection with a pending local transaction unless the command is enlisted
        // in it.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@UserId", SqlDbType.BigInt).Value = UserId;
          _sql_cmd.Parameters.Add("@VaultId", SqlDbType.BigInt).Value = VaultId;

          // COUNT always returns exactly one row, so ExecuteScalar yields 0 rather than null when
          // nothing matches.
          _result = (Int32)_sql_cmd.ExecuteScalar();
        }

        return (_result > 0);
      }
      catch (Exception _ex)
      {
        // A logged failure falls through to false, so callers get the same answer for an error as
        // for no assigned routes.
        Log.Exception(_ex);
      }

      return false;
    } // UserHasRoutesAssignedInVaultId

    /// <summary>
    /// Delete Route Collector by Route Collector Id
    /// </summary>
    public static Boolean DeleteRouteCollectorByRouteCollectorId(Int32 RouteCollectorId, SqlTransaction Trx)
    {
      try
      {

        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine("     DELETE FROM route_collector             ");
        _sb.AppendLine("     WHERE  rc_id = @RouteCollectorId        ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {

          _sql_cmd.Parameters.Add("@RouteCollectorId", SqlDbType.NVarChar).Value = RouteCollectorId;

          // Returns true only when exactly one row was removed; an unknown id deletes nothing and
          // returns false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DeleteRouteCollectorByRouteCollectorId

    /// <summary>
    /// Get Route Collector by user Id and by Vault id
    /// </summary>
    public static DataTable GetRouteCollectorIdFromUserIdForVaultId(Int32 UserId, Int32 VaultId, SqlTransaction Trx)
    {
      // Created before the try, so callers always get a table back, even when the query fails.
      DataTable _result = new DataTable();
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        // Uses the same join and filter as UserHasRoutesAssignedInVaultId, but returns one rc_id
        // row per assignment instead of a count.
        _sb.AppendLine("     SELECT rc.rc_id FROM route_collector rc                                         ");
        _sb.AppendLine("     INNER JOIN routes r ON rc.rc_route_id = r.ro_id                                 ");
        _sb.AppendLine("     WHERE rc.rc_user_collector_id = @UserId AND r.ro_vault_id = @VaultId            ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@UserId", SqlDbType.BigInt).Value = UserId;
          _sql_cmd.Parameters.Add("@VaultId", SqlDbType.BigInt).Value = VaultId;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            // The connection is already open under the transaction, and Fill leaves it open
            // afterwards.
            _sql_da.Fill(_result);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _result;
    } // GetRouteCollectorIdFromUserIdForVaultId

    /// <summary>
    /// Delete Route Venue by Venue Id
    /// </summary>
    public static Boolean DeleteRouteVenuesByVenueId(Int32 RouteVenueId, SqlTransaction Trx)
    {
      try
      {

        StringBuilder _sb;

        _sb = new StringBuilder();

        // Removes every route_venues row for this venue, whichever route it belongs to.
        _sb.AppendLine("     DELETE FROM route_venues             ");
        _sb.AppendLine("     WHERE  rv_venue_id = @RouteVenueId        ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {

          _sql_cmd.Parameters.Add("@RouteVenueId", SqlDbType.NVarChar).Value = RouteVenueId;

          // True when one or more rows are deleted (a venue can be on several routes); zero
          // matching rows give false.
          if (_sql_cmd.ExecuteNonQuery() >= 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DeleteRouteVenuesByVenueId
  }
}

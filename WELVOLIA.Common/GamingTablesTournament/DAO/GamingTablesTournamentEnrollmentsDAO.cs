/*
 * Reads and writes tournament enrollment rows inside a transaction the caller owns: every method
 * builds its SqlCommand on SqlTrx.Connection with SqlTrx, so the caller must open the connection,
 * begin the transaction and later commit or roll it back. ReadEnrollments and GetEnrolledAccounts
 * run the same enrolled-accounts query, filtered by tournament and the ENROLLED status. The first
 * maps each row into an entity through MapperToObject, and the second returns the raw DataTable.
 * SaveEnrollment fills its insert command through MapperToBD, and GetUndoOperationID looks up a
 * single id. Failures are logged and reported as false rather than thrown.
 */
namespace WELVOLIA.Common.GamingTablesTournament.DAO
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;
  using WELVOLIA.Common.GamingTablesTournament.Entities;
  using WELVOLIA.Common.GamingTablesTournament.SQL;
  using Bralavia.Database;
  using Bralavia.Logger;
  using Bralavia.Constants.Legacy.GamingTablesTournament;

  /// <summary>
  /// Holds no fields, so one instance can serve any number of calls; each result depends only on
  /// the arguments and the transaction passed in.
  /// </summary>
  public class GamingTablesTournamentEnrollmentsDAO
  {
    #region PUBLIC
    /// <summary>
    /// Gets the registered accounts in a tournament
    /// </summary>
    /// <param name="TournamentId">Id of the tournament to read</param>
    /// <param name="ListAccountId"></param>
    /// <param name="SqlTrx">SqlTransaction containing SqlConnection instance.</param>
    /// <param name="EnrolledAccounts"></param>
    /// <returns>Returns true if everything is fine</returns>
    public Boolean ReadEnrollments(Int64 TournamentId, String ListAccountId, SqlTransaction SqlTrx, out List<eGamingTablesTournamentEnrollament> EnrolledAccounts)
    {
      try
      {
        // The ListAccountId string is handed to the SQL builder, so the query text itself varies
        // with it, while the tournament id and the status travel as parameters.
        using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournamentEnrollments.GetSQLEnrolledAccounts(ListAccountId), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;
          _sql_cmd.Parameters.Add("@pEnrolledStatus", SqlDbType.Int).Value = GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS.ENROLLED;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // Loading the whole result into a DataTable before mapping means the reader is fully
            // consumed and then closed by its using block before any entity is built.
            DataTable _result = new DataTable();

            _result.Load(_reader);

            // The list is created only after the query runs, so a tournament with no enrolled
            // accounts yields an empty list and true, while any exception yields null and false.
            EnrolledAccounts = new List<eGamingTablesTournamentEnrollament>();

            foreach (DataRow _row in _result.Rows)
            {
              eGamingTablesTournamentEnrollament _gaming_table_enrollment = new eGamingTablesTournamentEnrollament();

              MapperToObject(_gaming_table_enrollment, _row);

              EnrolledAccounts.Add(_gaming_table_enrollment);
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      EnrolledAccounts = null;

      return false;
    }//ReadEnrollments

    /// <summary>
    /// Add record into table GamingTablesTournamentEnrollments 
    /// </summary>
    /// <param name="Enrollment"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="MessageError"></param>
    /// <returns></returns>
    public Boolean SaveEnrollment(eGamingTablesTournamentEnrollament Enrollment, SqlTransaction SqlTrx, out String MessageError)
    {
      // The error text is set before any work and is not cleared on success, so callers should
      // read MessageError only when the method returns false.
      MessageError = Resource.String("STR_TOURNAMENT_ERROR_INSERTING_RECORD");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournamentEnrollments.GetSQLEnrollPlayerIntoTournament(), SqlTrx.Connection, SqlTrx))
        {
          // MapperToBD clears and refills the command's parameters, so any parameter added before
          // this call would be lost.
          if (!MapperToBD(Enrollment, _sql_cmd))
          {
            return false;
          }

          // Only an affected-row count above one returns false; one row, or zero rows, lets the
          // method return true.
          if (_sql_cmd.ExecuteNonQuery() > 1)
          {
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
    } //SaveEnrollment


    /// <summary>
    /// Obtiene el Id de la operacion de deshacer
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="Code"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="UndoOperationID"></param>
    /// <returns></returns>
    public Boolean GetUndoOperationID(Int64 OperationId, OperationCode Code, SqlTransaction SqlTrx, out Int64 UndoOperationID)
    {
      UndoOperationID = 0;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournamentEnrollments.GetSQLUndoOperationIDForEnroll(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _sql_cmd.Parameters.Add("@pOperationCode", SqlDbType.BigInt).Value = (Int32)Code;

          // ExecuteScalar returns null when the query finds no row, and unboxing that to Int64
          // throws; the catch logs it and the method returns false with UndoOperationID left at 0.
          UndoOperationID = (Int64)_sql_cmd.ExecuteScalar();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    }//GetUndoOperationID

    /// <summary>
    /// Get the accounts enrolled
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="ListAccountId"></param>
    /// <param name="Trx"></param>
    /// <param name="Enrollments"></param>
    /// <returns></returns>
    public Boolean GetEnrolledAccounts(Int64 TournamentId, String ListAccountId, SqlTransaction Trx, out DataTable Enrollments)
    {
      try
      {
        // Same query and parameters as ReadEnrollments, but the adapter fills a DataTable the
        // caller reads directly, with whatever columns the query returns.
        Enrollments = new DataTable();

        using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournamentEnrollments.GetSQLEnrolledAccounts(ListAccountId), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = TournamentId;
          _sql_cmd.Parameters.Add("@pEnrolledStatus", SqlDbType.Int).Value = GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS.ENROLLED;
          using (SqlDataAdapter _adapter = new SqlDataAdapter(_sql_cmd))
          {
            _adapter.Fill(Enrollments);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      Enrollments = null;

      return false;

    } //GetEnrolledAccounts

    #endregion PUBLIC

    #region PRIVATE

    /// <summary>
    /// Add the values from database into the object
    /// </summary>
    /// <param name="Object"></param>
    /// <param name="Row"></param>
    /// <returns></returns>
    private Boolean MapperToObject(eGamingTablesTournamentEnrollament Object, DataRow Row)
    {
      try
      {
        // Direct casts need each column's stored type to match exactly (bigint to Int64, int to
        // Int32, datetime to DateTime); a mismatch or a DBNull value throws, which is logged and
        // gives false, leaving any fields already assigned in place.
        Object.TournamentId = (Int64)Row["GTTE_TOURNAMENT_ID"];
        // The account id is parsed from its text form instead of cast, so it is read whether the
        // column comes back as a number or as a string.
        Object.AccountId = Int64.Parse(Row["GTTE_ACCOUNT_ID"].ToString());
        Object.Status = (GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS)Row["GTTE_STATUS"];
        Object.NumRebuys = (Int32)Row["GTTE_NUM_REBUYS"];
        Object.OperationId = (Int64)Row["GTTE_OPERATION_ID"];
        Object.LastUpdate = (DateTime)Row["GTTE_LAST_UPDATE"];
        Object.Name = (String)Row["AC_HOLDER_NAME"];
        Object.TrackData = (String)Row["AC_TRACK_DATA"];

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Add the values from object to sqlcommand
    /// </summary>
    /// <param name="Object"></param>
    /// <param name="SqlCmd"></param>
    /// <returns></returns>
    private Boolean MapperToBD(eGamingTablesTournamentEnrollament Object, SqlCommand SqlCmd)
    {
      try
      {
        SqlCmd.Parameters.Clear();
        SqlCmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value = Object.TournamentId;
        SqlCmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Object.AccountId;
        SqlCmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = (Int32)Object.Status;
        SqlCmd.Parameters.Add("@pNumRebuys", SqlDbType.Int).Value = Object.NumRebuys;
        SqlCmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = Object.OperationId;
        // The last-update time is taken from WGDB.Now when the parameters are built, not from the
        // entity, so Object.LastUpdate is not what gets saved.
        SqlCmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = WGDB.Now;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }//MapperToBD
    #endregion PRIVATE
  }
}

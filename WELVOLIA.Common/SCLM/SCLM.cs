/*
 * Collects one day of per-machine meter records from every active site database, copies them into
 * the main database, and logs each run in an activity table. GenerateData reads the active sites.
 * For each site it opens read-only connections to fetch that day's WXP_002_MESSAGES rows and two
 * general_params values, adding them to one list. The list is saved only if every site succeeded:
 * SaveCasinoActivity deletes the day's rows and reinserts them in one transaction.
 * SCLMActivity.SaveActivity writes the shared SCLMResponse at the start and end of a run, and the
 * response's ActivityId ties those writes together.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.SCLM.Enums;
using WELVOLIA.Common.SCLM.Entities;
using System.Security;
using Newtonsoft.Json;
using WELVOLIA.Common.SCLM;

namespace WELVOLIA.Common.SCLM
{
  /// <summary>
  /// Class for store SCLM Execution of data generation and transmission 
  /// </summary>
  public class SCLMActivity
  {
    /// <summary>
    /// Store a SCLM activity
    /// </summary>
    public bool SaveActivity(int UserId,
                             DateTime ReportingDate,
                             DateTime GenerationDate,
                             SCLMFileType FileType,
                             SCLMGenerationType GenerationType,
                             SCLMResponse response
                             )
    {
      // Any failure while opening the transaction, building the command or running it is caught
      // below, logged and reported as false, so callers never receive the exception.
      try
      {

        // DB_TRX supplies both the connection and the transaction; Commit runs only after the
        // procedure returns, so an exception leaves the insert uncommitted when the DB_TRX is
        // disposed.
        using (DB_TRX _db_trx = new DB_TRX())
        {


          using (SqlCommand _sql_cmd = new SqlCommand("SCLM_SaveActivity", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {

            _sql_cmd.CommandType = CommandType.StoredProcedure;
            _sql_cmd.Parameters.Add("@pFileType", SqlDbType.Int).Value = FileType;
            _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
            _sql_cmd.Parameters.Add("@pGenerationDate", SqlDbType.DateTime).Value = GenerationDate;
            // ReportingDate is sent as SQL Date, dropping any time part, while GenerationDate is
            // sent as DateTime and keeps its time.
            _sql_cmd.Parameters.Add("@pReportingDate", SqlDbType.Date).Value = ReportingDate;
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = response.StatusCode;
            // Null strings on the response are sent as empty strings here and in the following
            // VarChar parameters, so each of them always carries a value.
            _sql_cmd.Parameters.Add("@pStatusDetail", SqlDbType.VarChar).Value = response.ErrorDescription ?? string.Empty;
            _sql_cmd.Parameters.Add("@pContent", SqlDbType.VarChar).Value = response.InnerContent ?? string.Empty;
            _sql_cmd.Parameters.Add("@pGenerationType", SqlDbType.Int).Value = GenerationType;
            _sql_cmd.Parameters.Add("@pResponseBody", SqlDbType.VarChar).Value = response.ResponseBody ?? string.Empty;
            _sql_cmd.Parameters.Add("@pResponseCode", SqlDbType.VarChar).Value = response.ResponseCode ?? string.Empty;
            _sql_cmd.Parameters.Add("@pResponseAuth", SqlDbType.VarChar).Value = response.ResponseAuth ?? string.Empty;
            _sql_cmd.Parameters.Add("@pResponseEncrypt", SqlDbType.VarChar).Value = response.ResponseEncrypt ?? string.Empty;
            _sql_cmd.Parameters.Add("@pResponseRadicado", SqlDbType.VarChar).Value = response.ResponseRadicado ?? string.Empty;
            // The response's current ActivityId is sent; for a newly created SCLMResponse this is
            // the int default 0.
            _sql_cmd.Parameters.Add("@pActivityId", SqlDbType.Int).Value = response.ActivityId;

            // The procedure's single result is written back into response.ActivityId, so passing
            // the same response to a later SaveActivity call sends that id to the procedure. The
            // caller's response is changed even though the method only returns a bool.
            response.ActivityId = Convert.ToInt32(_sql_cmd.ExecuteScalar());

            _db_trx.Commit();

          }

        }


      }
      catch (Exception ex)
      {


        // If the failure came before the scalar result was read, response.ActivityId keeps its
        // previous value.
        Log.Error("SCLM.SaveActivity: " + ex.Message);
        return false;

      }



      return true;
    }

  }
}

namespace WELVOLIA.Common.SCLM
{
  /// <summary>
  /// Generates data of the service SCLM from some sites
  /// </summary>
  public class SCLMDataGenerator
  {

    #region private constants
    /// <summary>
    /// Prefix placed in front of every log message written by SCLMDataGenerator.
    /// </summary>
    private const string LOG_MESSAGE_INDICATOR = "SCLM -";
    #endregion

    #region public attributes
    /// <summary>
    /// Raised synchronously at each stage of GenerateData: verifying, querying a site and saving.
    /// The second argument is the site id text while querying and an empty string otherwise. Each
    /// raise is skipped when no handler is attached.
    /// </summary>
    public event ProgressGenerateData ProgressGenerateDataEvent;
    #endregion

    #region public methods
    /// <summary>
    /// Generates the data of SCLM from the sites for the given date, and stores 
    /// the data in the main database.
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="date"></param>
    /// <param name="generationType"></param>
    /// <returns></returns>
    public SCLMResponse GenerateData(int userId, DateTime date, SCLMGenerationType generationType)
    {
      // One SCLMActivity and one SCLMResponse serve the whole run. The response is saved first
      // with status None, then again at the end or on an early return, each time carrying the
      // ActivityId from the previous save.
      SCLMActivity activity = new SCLMActivity();
      SCLMResponse response = new SCLMResponse { StatusCode = SCLMStatus.None };
      string sql;
      DataTable dt;



      string sqlError;
      // Taken once, so every activity save of this run records the same generation time.
      DateTime generationDate = WGDB.Now;
      // The time of day is dropped so the site query covers a whole calendar day; a value of 14:30
      // becomes 00:00 of the same day, and the window then runs to 00:00 of the next day.
      date = date.Date;
      // Records the run as started before any site is contacted; the bool result is not read, so a
      // failed activity save does not stop the run.
      activity.SaveActivity(userId, date, generationDate, SCLMFileType.JSON, generationType, response);

      try
      {

        if (ProgressGenerateDataEvent != null)
        {
          ProgressGenerateDataEvent(SCLMGenerateSitesDataOperation.Verifying, string.Empty);
        }

        //Lets get the sites
        List<SCLMCasinoActivity> casinoActivities = new List<SCLMCasinoActivity>();
        // Only sites with ST_STATE = 1 are read. The connection string column is converted to
        // VARCHAR(MAX) and later parsed as XML by DbConfig.CreateFromXml in each per-site helper.
        sql = "SELECT ST_SITE_ID, CONVERT(VARCHAR(MAX), ST_CONNECTION_STRING) AS ST_CONNECTION_STRING FROM SITES WHERE ST_STATE = 1";
        // If the site list cannot be read, the failure is saved to the activity record and
        // returned at once, without reaching the final save at the end of the method.
        if (!ExecuteCommand(sql, out dt, out sqlError))
        {
          response.StatusCode = SCLMStatus.DataRetrievalError;
          response.ErrorDescription = sqlError;
          activity.SaveActivity(userId, date, generationDate, SCLMFileType.JSON, generationType, response);
          Log.Error(LOG_MESSAGE_INDICATOR + "Error Retrieving Sites: " + sqlError);
          return response;
        }

        // Becomes false at the first site that fails; no later site is queried and nothing
        // collected is saved.
        bool _retrievedSitiesDataOk = true;
        foreach (DataRow sitedataRow in dt.Rows)
        {
          // This parse sits outside the per-site try, so a site id that does not parse is handled
          // by the outer catch instead.
          int siteId = int.Parse(sitedataRow["st_site_id"].ToString());
          string connString = sitedataRow["st_connection_string"].ToString();
          try
          {
            if (ProgressGenerateDataEvent != null)
            {
              ProgressGenerateDataEvent(SCLMGenerateSitesDataOperation.Querying, siteId.ToString());
            }
            // Each site is contacted three times on separate read-only connections: once for the
            // day's rows and once for each general_params value. Any exception from these calls,
            // including a missing general_params row or an unreadable XML string, lands in the
            // per-site catch.
            DataTable dtSiteData = GetCasinoActivity(connString, date);
            string siteLocalId = GetSiteLocalId(connString);
            string siteContractId = GetSiteContractId(connString);

            // Each value is converted with ToString and then parsed, so a database NULL becomes an
            // empty string, the parse throws, and the whole site fails. The same siteLocalId and
            // siteContractId are copied onto every row of that site.
            foreach (DataRow row in dtSiteData.Rows)
            {
              casinoActivities.Add(new SCLMCasinoActivity
              {
                siteId = siteId,
                siteLocalId = siteLocalId,
                siteContractId = siteContractId,
                nuc = row["WXM_NUC"].ToString(),
                nuid = row["WXM_NUID"].ToString(),
                serial = row["WXM_SERIAL"].ToString(),
                eventId = int.Parse(row["WXM_EVENT_ID"].ToString()),
                coinIn = decimal.Parse(row["WXM_COIN_IN"].ToString()),
                coinOut = decimal.Parse(row["WXM_COIN_OUT"].ToString()),
                jackPot = decimal.Parse(row["WXM_JACKPOT"].ToString()),
                handPaid = decimal.Parse(row["WXM_HAND_PAID"].ToString()),
                billIn = decimal.Parse(row["WXM_BILL_IN"].ToString()),
                gamesPlayed = int.Parse(row["WXM_GAMES_PLAYED"].ToString()),
                payout = decimal.Parse(row["WXM_PAYOUT"].ToString()),
                recordDate = DateTime.Parse(row["WXM_DATETIME"].ToString())
              });
            }

          }
          catch (Exception ex)
          {
            // The stored error text names only the site id; the exception message goes only to the
            // log.
            response.StatusCode = SCLMStatus.DataRetrievalError;
            response.ErrorDescription = "No se puede obtener los datos del site: " + siteId;
            Log.Error(LOG_MESSAGE_INDICATOR + "Error Retrieving Data From Site " + siteId + ": " + ex.Message);
            _retrievedSitiesDataOk = false;
            // Leaving the loop here leaves casinoActivities holding the earlier sites' rows, and
            // those are never saved because the flag is now false.
            break;
          }
        }


        // With no active sites the list is empty but still goes to SaveCasinoActivity, which
        // deletes the day's stored rows and reports success, so the status becomes DataRetrieved.
        if (_retrievedSitiesDataOk)
        {
          //We have to save this data in our database
          if (ProgressGenerateDataEvent != null)
          {
            ProgressGenerateDataEvent(SCLMGenerateSitesDataOperation.Saving, string.Empty);
          }


          // On failure sqlError can be empty, because a row insert that reports no affected rows
          // returns false without an exception.
          if (!SaveCasinoActivity(date, casinoActivities, out sqlError))
          {
            response.StatusCode = SCLMStatus.DataRetrievalError;
            response.ErrorDescription = sqlError;
            Log.Error(LOG_MESSAGE_INDICATOR + "Error Saving Data From Sites: " + sqlError);
          }
          else
          {
            // This is the only place where ErrorDescription is cleared.
            response.StatusCode = SCLMStatus.DataRetrieved;
            response.ErrorDescription = string.Empty;
          }
        }


      }
      catch (Exception ex)
      {
        // Catches failures outside the per-site block, such as a progress handler that throws or a
        // site id that does not parse; any rows collected so far are not saved.
        response.StatusCode = SCLMStatus.DataRetrievalError;
        response.ErrorDescription = ex.Message;
        Log.Error(LOG_MESSAGE_INDICATOR + "Error Generating Data From Sites: " + response.ErrorDescription);
      }


      // Final save of the run. It is reached after success, after a site failure, after a save
      // failure and after a caught exception, but not after the early return for the site list.
      activity.SaveActivity(userId, date, generationDate, SCLMFileType.JSON, generationType, response);
      return response;
    }

    #endregion


    #region private methods
    private DataTable GetCasinoActivity(string xmlConnectionString, DateTime date)
    {
      DataTable data = new DataTable();
      DbConfig cfg = DbConfig.CreateFromXml(xmlConnectionString);
      // Builds a read-only connection to the site database from the XML config. The connection is
      // never opened here; SqlDataAdapter.Fill opens it and closes it again.
      using (SqlConnection sqlConn = new SqlConnection(WGDB.InternalConnectionString(cfg.DbId, ref cfg.Server1, ref cfg.Server2, "WGROOT", WGDB.DbConnection.ReadOnly, null)))
      {
        // Uses a half-open window from date to date plus one day, so a record stamped exactly at
        // next midnight belongs to the next day's run. The caller must pass a date already at
        // midnight to cover the full day.
        using (SqlCommand cmd = new SqlCommand("SELECT * FROM WXP_002_MESSAGES WHERE WXM_DATETIME >= @pDate AND WXM_DATETIME < DATEADD(DAY,1, @pDate)", sqlConn))
        {
          cmd.CommandType = CommandType.Text;
          cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = date;
          using (SqlDataAdapter sqlAdap = new SqlDataAdapter(cmd))
          {
            sqlAdap.Fill(data);
          }
        }

      }
      return data;
    }

    private string GetSiteLocalId(string xmlConnectionString)
    {
      string siteLocalId = string.Empty;
      DataTable data = new DataTable();
      DbConfig cfg = DbConfig.CreateFromXml(xmlConnectionString);
      using (SqlConnection sqlConn = new SqlConnection(WGDB.InternalConnectionString(cfg.DbId, ref cfg.Server1, ref cfg.Server2, "WGROOT", WGDB.DbConnection.ReadOnly, null)))
      {
        using (SqlCommand cmd = new SqlCommand("select gp_key_value from general_params where gp_group_key = 'Interface.Coljuegos' and gp_subject_key = 'Establecimiento.Codigo'", sqlConn))
        {
          cmd.CommandType = CommandType.Text;
          using (SqlDataAdapter sqlAdap = new SqlDataAdapter(cmd))
          {
            sqlAdap.Fill(data);
            // Rows[0] throws when the parameter row is missing; the exception reaches
            // GenerateData's per-site catch and fails that site. A row that holds NULL yields an
            // empty string instead.
            DataRow row = data.Rows[0];

            siteLocalId = (row.IsNull(0)) ? string.Empty : (string)row[0];
          }
        }

      }
      return siteLocalId;
    }

    private string GetSiteContractId(string xmlConnectionString)
    {
      string siteContractId = string.Empty;
      DataTable data = new DataTable();
      DbConfig cfg = DbConfig.CreateFromXml(xmlConnectionString);
      using (SqlConnection sqlConn = new SqlConnection(WGDB.InternalConnectionString(cfg.DbId, ref cfg.Server1, ref cfg.Server2, "WGROOT", WGDB.DbConnection.ReadOnly, null)))
      {
        using (SqlCommand cmd = new SqlCommand("select gp_key_value from general_params where gp_group_key = 'Interface.Coljuegos' and gp_subject_key = 'Operador.Contrato.Numero'", sqlConn))
        {
          cmd.CommandType = CommandType.Text;
          using (SqlDataAdapter sqlAdap = new SqlDataAdapter(cmd))
          {
            sqlAdap.Fill(data);
            // Same rules as GetSiteLocalId: a missing row throws, and a NULL value gives an empty
            // string.
            DataRow row = data.Rows[0];

            siteContractId = (row.IsNull(0)) ? string.Empty : (string)row[0];
          }
        }

      }
      return siteContractId;
    }


    /// <summary>
    /// Replaces every stored row for ReportingDate with the given list inside one DB_TRX. The
    /// delete and all inserts are committed together only when every step succeeds.
    /// </summary>
    private bool SaveCasinoActivity(DateTime ReportingDate, List<SCLMCasinoActivity> Activities, out string SqlError)
    {
      SqlError = string.Empty;
      try
      {
        using (DB_TRX trx = new DB_TRX())
        {
          bool _trxOk = true;
          using (SqlCommand cmd = new SqlCommand("DELETE FROM SCLM_DATA WHERE SCLM_REPORTINGDATE = @pDate", trx.SqlTransaction.Connection, trx.SqlTransaction))
          {
            cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = ReportingDate;
            if (cmd.ExecuteNonQuery() < 0)
            {
              _trxOk = false;
            }
          }

          if (_trxOk)
          {
            // An empty list leaves only the delete, which is still committed.
            foreach (SCLMCasinoActivity activity in Activities)
            {
              using (SqlCommand cmd = new SqlCommand("SCLM_Internal_Save_Summary", trx.SqlTransaction.Connection, trx.SqlTransaction))
              {
                cmd.CommandType = CommandType.StoredProcedure;
                // Each row is stored under its own record timestamp, while the delete above is
                // keyed on the reporting date.
                cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = activity.recordDate;
                cmd.Parameters.Add("@pSiteId", SqlDbType.Int).Value = activity.siteId;
                // Every inserted row starts with status None.
                cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (int)SCLMStatus.None;
                cmd.Parameters.Add("@pSiteLocalId", SqlDbType.VarChar).Value = activity.siteLocalId;
                cmd.Parameters.Add("@pSiteContractId", SqlDbType.VarChar).Value = activity.siteContractId;
                cmd.Parameters.Add("@pNuc", SqlDbType.VarChar).Value = activity.nuc;
                cmd.Parameters.Add("@pNuid", SqlDbType.VarChar).Value = activity.nuid;
                cmd.Parameters.Add("@pSerial", SqlDbType.VarChar).Value = activity.serial;
                cmd.Parameters.Add("@pEvent_id", SqlDbType.Int).Value = activity.eventId;
                cmd.Parameters.Add("@pCoin_in", SqlDbType.Decimal).Value = activity.coinIn;
                cmd.Parameters.Add("@pCoin_out", SqlDbType.Decimal).Value = activity.coinOut;
                cmd.Parameters.Add("@pJackpot", SqlDbType.Decimal).Value = activity.jackPot;
                cmd.Parameters.Add("@pHand_paid", SqlDbType.Decimal).Value = activity.handPaid;
                cmd.Parameters.Add("@pBill_in", SqlDbType.Decimal).Value = activity.billIn;
                cmd.Parameters.Add("@pGames_played", SqlDbType.Int).Value = activity.gamesPlayed;
                cmd.Parameters.Add("@pPayout", SqlDbType.Decimal).Value = activity.payout;

                // A result of zero or less stops the loop; the method then returns false without
                // committing, and SqlError stays empty because no exception was raised.
                if (cmd.ExecuteNonQuery() <= 0)
                {
                  _trxOk = false;
                  break;
                }
              }
            }
          }

          if (_trxOk)
          {
            trx.Commit();
          }
          else
          {
            // Returning before Commit leaves the delete and any earlier inserts uncommitted when
            // the DB_TRX is disposed.
            return false;
          }

        }
      }
      catch (Exception ex)
      {
        // Exceptions from building parameters, running commands or committing all become the error
        // text.
        SqlError = ex.Message;
        return false;
      }
      return true;
    }

    /// <summary>
    /// Runs the given SQL inside a new DB_TRX and fills Dt with the result. On an exception Dt
    /// stays an empty table and the message is returned through SqlError. The transaction is never
    /// committed; here the method runs only the site SELECT.
    /// </summary>
    private bool ExecuteCommand(string Sql, out DataTable Dt, out string SqlError)
    {
      Dt = new DataTable();
      SqlError = string.Empty;
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(Sql, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _db_trx.Fill(_sql_da, Dt);
              return true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        SqlError = ex.Message;
      }
      return false;
    }


    #endregion

  }
}

namespace WELVOLIA.Common.SCLM
{
  /// <summary>
  /// Response class of a SCLM web service request.
  /// </summary>
  public class SCLMResponse
  {
    public SCLMStatus StatusCode;
    public string ErrorDescription;
    public string ErrorToShow;
    public string ResponseBody;
    public string ResponseCode;
    public string ResponseAuth;
    public string ResponseEncrypt;
    public string ResponseRadicado;

    public SCLM InnerSCLM;
    public string InnerContent;
    /// <summary>
    /// Filled by SaveActivity from the stored procedure's result and sent back on the next save,
    /// linking the start and end records of one run.
    /// </summary>
    public int ActivityId;

  }

  class Formato
  {

    /// <summary>
    /// Dato de la cuenta para el envio de un servicio SCLM
    /// </summary>
    public string formato { get; set; }
  }

  /// <summary>
  /// Dato del header para el envio de un servicio SCLM
  /// </summary>
  class Credentials
  {
    /// <summary>
    /// Dato de la cuenta para el envio de un servicio SCLM
    /// </summary>
    public string Usuario { get; set; }
  }

  /// <summary>
  /// Dato del token del header para el envio de un servicio SCLM
  /// </summary>
  class JWTAuth
  {
    /// <summary>
    /// Tipo del JWT Token
    /// </summary>
    public string Tipo { get; set; }


    /// <summary>
    /// Dato del usuario del header para el envio de un servicio SCLM
    /// </summary>
    public string Usuario { get; set; }

    /// <summary>
    /// Dato del key del header para el envio de un servicio SCLM
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Token JWT calculado mediante los datos de Tipo, Usuario y Key
    /// </summary>
    public string Token { get; set; }

  }



  public class SCLMException : Exception
  {
    /// <summary>
    /// Carries an SCLMStatus along with the message, so a handler can read which status the failure
    /// stands for.
    /// </summary>
    public SCLMStatus Status;
    public SCLMException(string message, SCLMStatus status) : base(message)
    {
      this.Status = status;
    }
  }




}

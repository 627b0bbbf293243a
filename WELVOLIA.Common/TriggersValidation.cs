namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;
  using Bralavia.Database;
  using Bralavia.Logger;

  // This class has a logic to call a stored procedure whitch allows to
  // enable or disable some triggers. The logic is to use stored procedure 
  // to deactivate the triggers that are impacting the performance of saving time because
  // it does a lot of statements.

  public static class TriggersValidation
  {
    /// <summary>
    /// Called once per service name, inside one shared transaction.
    /// </summary>
    private const string _stored_procedure_name = "EnableTriggers_By_Service";

    private static readonly List<string> ServiceNames = new List<string>() 
    { 
      "InHouseAPI", 
      "WCP"
    };

    /// <summary>
    /// Failures are logged and not thrown, so a caller can't tell whether the triggers were
    /// switched.
    /// </summary>
    public static void Validate()
    {
      ToggleTriggersByService();
    }

    private static void ToggleTriggersByService()
    {
      try
      {
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          // The list is fixed, and services are switched in this order.
          foreach (string _service_name in ServiceNames)
          {
            using (SqlCommand _command = new SqlCommand(_stored_procedure_name, _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
            {
              _command.CommandType = CommandType.StoredProcedure;
              _command.Parameters.Add("@ServiceName", SqlDbType.VarChar).Value = _service_name;

              _command.ExecuteNonQuery();
            }
          }

          // Commits only after every call succeeds; an exception skips the commit, so no service's
          // change is kept.
          _sql_trx.Commit();
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }
  }
}

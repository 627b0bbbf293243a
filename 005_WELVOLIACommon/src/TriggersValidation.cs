namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;

  /// <summary>
  /// Calls the EnableTriggers_By_Service stored procedure once for each entry in ServiceNames, all
  /// inside one transaction. The commit runs only after every call has succeeded.
  /// </summary>
  public static class TriggersValidation
  {
    #region Attributes

    /// <summary>
    /// Store procedure name
    /// </summary>
    private const String _stored_procedure_name = "EnableTriggers_By_Service";

    /// <summary>
    /// List of Service Names restarted daily to enable triggers.
    /// </summary>
    private static readonly List<String> ServiceNames = new List<String> { "InHouseAPI", "WCP" };

    #endregion

    #region Public Functions

    /// <summary>
    /// Validate Triggers.
    /// </summary>
    public static void Validate()
    {
      ToggleTriggersByService();
    }

    #endregion

    #region Triggers

    /// <summary>
    /// Enable Triggers by specified service names.
    /// </summary>
    private static void ToggleTriggersByService()
    {
      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          foreach (String _service_name in ServiceNames)
          {
            // A new command is built for each service, and each one is bound to the same
            // connection and transaction so that all the calls commit together.
            using (SqlCommand _cmd = new SqlCommand(_stored_procedure_name, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
            {
              _cmd.CommandType = CommandType.StoredProcedure;
              _cmd.Parameters.Add("@ServiceName", SqlDbType.VarChar).Value = _service_name;
              _cmd.ExecuteNonQuery();
            }
          }

          // If any call throws, this commit is skipped and the error goes to the catch. Validate
          // never throws to its caller.
          _trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        // Only the exception is logged, and the caller gets no signal that enabling the triggers
        // failed.
        Log.Exception(_ex);
      }
    }

    #endregion

  }
}

/*
 * Stores Bralavia PacK records in SELLEVAN_PACKAGE and publishes their binary payload to
 * WKT_RESOURCES through ADO.NET commands bound to a SqlTransaction. Most public operations come in
 * pairs: one overload opens its own DB_TRX, the other joins the caller's transaction. Writing
 * overloads commit only on success, and read-only ones never commit. Saving is an upsert keyed on
 * the package id. Deploying rereads the stored package, writes its data to WKT_RESOURCES (updating
 * the linked resource row or inserting a new one), then links that resource id back to the package
 * and stamps the deploy date.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
 //------------------------------------------------------------------------------
  // PURPOSE: Bralavia PacK resources
  //
  //    NOTES: Tabla Para la gestión de resocurces enviados a los terminales WGapp 
  //	 
  //    DATABASE: 
  //		   SELLEVAN_PACKAGE Registro de Bralavia PacKs
  //		   WKT_RESOURCES
  //
  public static class WPKResources
  {

    #region Constants

    /// <summary>
    /// Column ordinals of the SELECT list in DB_Read; WPKResourcesDataMapper reads fields by these
    /// positions, so the list order and these values must change together.
    /// </summary>
    private const Int32 DB_WPK_ID                   = 0;
    private const Int32 DB_WPK_NAME                 = 1;
    private const Int32 DB_WPK_RESOURCE_ID          = 2;
    private const Int32 DB_WPK_RESOURCE_NAME        = 3;
    private const Int32 DB_WPK_EXTENSION            = 4;
    private const Int32 DB_WPK_SIGNATURE            = 5;
    private const Int32 DB_WPK_VERSION              = 6;
    private const Int32 DB_WPK_LENGTH               = 7;
    private const Int32 DB_WPK_DATA                 = 8;
    private const Int32 DB_WPK_HASH                 = 9;
    private const Int32 DB_WPK_LAST_UPDATE          = 10;
    private const Int32 DB_WPK_LAST_DEPLOY          = 11;

    #endregion

    #region Public

    #region Save

    /// <summary>
    /// Insert or Update Bralavia PacK resource in database
    /// </summary>
    public static Boolean Save(WPKResourceModel Model)
    {

      // Commit runs only when the save succeeded, and its result becomes the return value; when
      // the save fails nothing is committed and false is returned.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (Save(Model, _db_trx.SqlTransaction))
        {

          return _db_trx.Commit();
    }
      }

        return false;

    }

    /// <summary>
    /// Insert or Update Bralavia PacK resource in database
    /// </summary>
    public static Boolean Save(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      // Same upsert as SaveWPK; both overloads end in DB_Save.
      return DB_Save(Model, SqlTrx);

    }

    #endregion //Save

    #region WPK

    //------------------------------------------------------------------------------
    // PURPOSE: Check in database if exists or not this WPK
    //
    //  PARAMS:
    //     - INPUT:
    //           - WPKId
    //     OUTPUT: null
    //
    // RETURNS: True, if Bralavia PacK exists in database
    //
    public static Boolean ExistsWPK(Int64 WPKId)
    {
      // Read-only check: the transaction is opened only to run the query and is never committed.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return ExistsWPK(WPKId, _db_trx.SqlTransaction);
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Check in database if exists or not this WPK
    //
    //  PARAMS:
    //     - INPUT:
    //           - WPKId
    //     OUTPUT: null
    //
    // RETURNS: True, if Bralavia PacK exists in database
    //
    public static Boolean ExistsWPK(Int64 WPKId, SqlTransaction SqlTrx)
    {
      Int64 _res_id;
      String _Signature;

      // Existence is decided by whether a resource id and signature could be read for this id; the
      // values read are discarded.
      return DB_ReadWPKResourceIdAndSignature(WPKId, out _res_id, out _Signature, SqlTrx);
    }

    public static Boolean ReadWPKResourceIdAndSignature(Int64 WPKId, out Int64 ResourceId, out String Signature)
    {
      // Runs in a private transaction that is never committed; on a missing row the outputs are 0
      // and an empty string.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_ReadWPKResourceIdAndSignature(WPKId, out ResourceId, out Signature, _db_trx.SqlTransaction);
      }
    }

    public static Boolean ReadWPKResourceIdAndSignature(Int64 WPKId, out Int64 ResourceId, out String Signature, SqlTransaction SqlTrx)
    {
        return DB_ReadWPKResourceIdAndSignature(WPKId, out ResourceId, out Signature, SqlTrx);
    }
    
    public static Boolean SaveWPK(WPKResourceModel Model)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Same commit-on-success pattern as Save; the Commit result is what the caller receives.
        if (SaveWPK(Model, _db_trx.SqlTransaction))
        {

          return _db_trx.Commit();
        }
      }

      return false;
    }

    public static Boolean SaveWPK(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      return DB_Save(Model, SqlTrx);

    }


    public static Boolean DeployWPK(Int32 WPKId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Rereading, writing the resource and linking the package share one transaction, which is
        // committed only when all of them succeed.
        if (DeployWPK(WPKId, _db_trx.SqlTransaction))
        {

          return _db_trx.Commit();
        }
      }

      return false;
    }

    public static Boolean DeployWPK(Int32 WPKId, SqlTransaction SqlTrx)
    {
      WPKResourceModel _wkpModel;

      // The model is reloaded from SELLEVAN_PACKAGE inside the same transaction, so deploy publishes
      // what is stored, not any unsaved copy held by the caller.
      if (DB_Read(WPKId, out _wkpModel, SqlTrx))
      {
        if (DeployWPKInternal(_wkpModel, SqlTrx))
        {
          return true;
        }
      }

      return false;

    }

    /// <summary>
    /// Order matters: DB_Deploy may insert a new WKT_RESOURCES row and store its identity in
    /// Model.ResourceId, and DB_SaveDeployWPK then writes that id into the package row. A failure
    /// in step 1 returns before the package row is touched; a failure in step 2 returns false with
    /// the resource write left uncommitted in the transaction.
    /// </summary>
    private static Boolean DeployWPKInternal(WPKResourceModel Model, SqlTransaction SqlTrx)
    {

      //PASO 1: GUARDO LOS DATOS DEL BINARIO OCUPADO POR EL WPK
      if (!DB_Deploy(Model, SqlTrx))
      {
        return false;
      }

      //PASO 2: ADJUNTO EL RES_ID ASIGNADO AL PACKETE EN CUESTIÓN
      if (!DB_SaveDeployWPK(Model, SqlTrx))
      {
        return false;
      }

      return true;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Retrieve a saved Bralavia PacK , but does not update the RES_WPK_ID
    //
    //  PARAMS:
    //     - INPUT:
    //           - WPKId
    //     OUTPUT: WPK Resource
    //
    // RETURNS: True, if read correctly or fals if not
    //
    public static bool LoadWPK(Int32 WPKId, out WPKResourceModel Model)
    {
      // Read-only; the transaction is never committed. On failure Model is the empty
      // WPKResourceModel that DB_Read creates before querying.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (LoadWPK(WPKId, out Model, _db_trx.SqlTransaction))
        {
          return true;
        }
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Retrieve a saved Bralavia PacK , but does not update the RES_WPK_ID
    //
    //  PARAMS:
    //     - INPUT:
    //           - WPKId
    //     OUTPUT: WPK Resource
    //
    // RETURNS: True, if read correctly or fals if not
    //
    public static bool LoadWPK(Int32 WPKId, out WPKResourceModel Model, SqlTransaction SqlTrx)
    {
        return DB_Read(WPKId, out Model, SqlTrx);
    }
    #endregion

    #endregion

    #region Private

    /// <summary>
    /// Upsert keyed on Model.Id: the existence check runs in the same transaction, so a row
    /// inserted earlier in it counts as existing and is updated.
    /// </summary>
    private static Boolean DB_Save(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      if (ExistsWPK(Model.Id, SqlTrx))
      {
        return DB_Update(Model, SqlTrx);
      }
      else
      {
        return DB_Insert(Model, SqlTrx);
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Insert.: One Bralavia PacK resource.
    //
    //  PARAMS:
    //     - INPUT:
    //           - Model
    //     OUTPUT: null
    //
    // RETURNS: True, if inserted correctly or fals if not
    //  
    private static Boolean DB_Insert(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("  INSERT INTO  SELLEVAN_PACKAGE ( LP_WPK_ID           ");
        _sb.AppendLine("                           , LP_NAME             ");
        _sb.AppendLine("                           , LP_RESOURCE_ID      ");             
        _sb.AppendLine("                           , LP_RESOURCE_NAME    ");
        _sb.AppendLine("                           , LP_EXTENSION        ");
        _sb.AppendLine("                           , LP_SIGNATURE        ");
        _sb.AppendLine("                           , LP_VERSION          ");
        _sb.AppendLine("                           , LP_LENGTH           ");
        _sb.AppendLine("                           , LP_DATA             ");
        _sb.AppendLine("                           , LP_HASH             ");
        _sb.AppendLine("                           , LP_LAST_UPDATE      ");
        _sb.AppendLine("                           , LP_LAST_DEPLOY    ) ");
        _sb.AppendLine("       VALUES              ( @pId                ");
        _sb.AppendLine("                           , @pName              ");
        _sb.AppendLine("                           , @pResourceId        ");
        _sb.AppendLine("                           , @pResName           ");
        _sb.AppendLine("                           , @pExtension         ");
        _sb.AppendLine("                           , @pSignature         ");
        _sb.AppendLine("                           , @pVersion           ");
        _sb.AppendLine("                           , @pLength            ");
        _sb.AppendLine("                           , @pData              ");
        _sb.AppendLine("                           , @pHash              ");
        _sb.AppendLine("                           , @pLastUpdate        ");
        _sb.AppendLine("                           , @pLastDeploy      ) ");

        // The command uses the transaction's connection and is enlisted in it, so the insert
        // becomes part of the caller's unit of work.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Model.Id;
          _sql_cmd.Parameters.Add("@pName", SqlDbType.VarChar).Value = Model.Name;
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = Model.ResourceId;
          _sql_cmd.Parameters.Add("@pResName", SqlDbType.VarChar).Value = Model.ResourceName;
          _sql_cmd.Parameters.Add("@pExtension", SqlDbType.VarChar).Value = Model.Extension;
          _sql_cmd.Parameters.Add("@pSignature", SqlDbType.VarChar).Value = Model.Signature;
          _sql_cmd.Parameters.Add("@pVersion", SqlDbType.VarChar).Value = Model.Version;
          // LP_LAST_UPDATE gets the current database time and LP_LAST_DEPLOY starts as NULL, so a
          // new package is saved but has no deploy date.
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_cmd.Parameters.Add("@pLastDeploy", SqlDbType.DateTime).Value = DBNull.Value;


          // ResourceData decides whether the payload columns are written: when it is null, length,
          // data and hash are all stored as NULL instead of the model's values.
          if (Model.ResourceData != null)
          {
            _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = Model.Length;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = Model.Data;
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = Model.Hash;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }

          // A timeout of 0 lets the command wait without limit.
          _sql_cmd.CommandTimeout = 0;

          // Success means exactly one row was inserted; a key clash or any other exception is
          // logged and reported as false.
          return (_sql_cmd.ExecuteNonQuery() == 1);

        }

      }
      catch (SqlException _sql_ex)
      {
        Log.Exception(_sql_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Update.: One Bralavia PacK resource.
    //
    //  PARAMS:
    //     - INPUT:
    //           - Model
    //     OUTPUT: null
    //
    // RETURNS: True, if updated correctly or fals if not
    //  
    private static Boolean DB_Update(WPKResourceModel Model, SqlTransaction SqlTrx)
    {

      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        // Only resource id, resource name, signature, version, payload and LP_LAST_UPDATE are
        // rewritten; LP_NAME, LP_EXTENSION and LP_LAST_DEPLOY keep their stored values.
        // LP_LAST_UPDATE moves forward while LP_LAST_DEPLOY stays, so the two dates differ until
        // the next deploy.
        _sb.AppendLine(" UPDATE    SELLEVAN_PACKAGE                       ");
        _sb.AppendLine("    SET    LP_RESOURCE_ID    = @pResourceId  ");
        _sb.AppendLine("         , LP_RESOURCE_NAME  = @pResName     ");
        _sb.AppendLine("         , LP_SIGNATURE      = @pSignature   ");
        _sb.AppendLine("         , LP_VERSION        = @pVersion     ");
        _sb.AppendLine("         , LP_LENGTH         = @pLength      ");
        _sb.AppendLine("         , LP_DATA           = @pData        ");
        _sb.AppendLine("         , LP_HASH           = @pHash        ");
        _sb.AppendLine("         , LP_LAST_UPDATE    = @pDateNow     ");
        _sb.AppendLine("  WHERE    LP_WPK_ID         = @pId          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Model.Id;
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = Model.ResourceId;
          _sql_cmd.Parameters.Add("@pResName", SqlDbType.VarChar).Value = Model.ResourceName;
          _sql_cmd.Parameters.Add("@pDateNow", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_cmd.Parameters.Add("@pSignature", SqlDbType.VarChar).Value = Model.Signature;
          _sql_cmd.Parameters.Add("@pVersion", SqlDbType.VarChar).Value = Model.Version;

          // Same rule as the insert: null ResourceData clears length, data and hash to NULL.
          if (Model.ResourceData != null)
          {
            _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = Model.Length;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = Model.Data;
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = Model.Hash;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }

          _sql_cmd.CommandTimeout = 0;

          // Returns false when no row, or more than one, has this LP_WPK_ID.
          return (_sql_cmd.ExecuteNonQuery() == 1);

        }

      }
      catch (SqlException _sql_ex)
      {
        Log.Exception(_sql_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private static Boolean DB_Deploy(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      Boolean _deploy; ;

      // A positive ResourceId means the package is already linked to a WKT_RESOURCES row, which is
      // overwritten; 0 or a negative value means a new row is inserted. Example: a package with
      // ResourceId 0 gets a new resource row on its first deploy, and later deploys update that
      // row as long as LP_RESOURCE_ID still holds its id.
      if (Model.ResourceId > 0)
      {
        _deploy = DB_UpdateDeploy(Model, SqlTrx);
      }
      else
      {
        _deploy = DB_InsertDeploy(Model, SqlTrx);
      }

      return _deploy;

    }

    //------------------------------------------------------------------------------
    // PURPOSE: Insert into BRALAVIA WKT_RESOURCES
    //
    //  PARAMS:
    //     - INPUT:
    //           - Model
    //     OUTPUT: null
    //
    // RETURNS: True, if inserted correctly or fals if not
    //  
    private static Boolean DB_InsertDeploy(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {

        _sb = new StringBuilder();
        // The INSERT and the identity capture run as one batch, so SCOPE_IDENTITY() returns the id
        // generated by this INSERT in this scope; it comes back through the output parameter
        // @ResourceId.
        _sb.AppendLine("  INSERT INTO WKT_RESOURCES ( RES_EXTENSION, RES_LENGTH, RES_DATA, RES_HASH ) ");
        _sb.AppendLine("                     VALUES ( @pExtension  , @pLength  , @pData  , @pHash   ) ");
        _sb.AppendLine("     SET   @ResourceId = SCOPE_IDENTITY()                                     ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = Model.Extension;

          // The payload follows the same null rule as the package writes, so a package without
          // data deploys a resource row with NULL length, data and hash.
          if (Model.ResourceData != null)
          {
            _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = Model.Length;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = Model.Data;
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = Model.Hash;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }


          SqlParameter _paramId = _sql_cmd.Parameters.Add("@ResourceId", SqlDbType.BigInt);
          _paramId.Direction = ParameterDirection.Output;

          _sql_cmd.CommandTimeout = 0;

          // The row count is that of the INSERT. Only after exactly one row is inserted is the new
          // id read and stored on the model, where DB_SaveDeployWPK picks it up. A non-positive id
          // counts as failure.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            Model.ResourceId = Convert.ToInt64(_paramId.Value);

            return (Model.ResourceId > 0);
          }

        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Update BRALAVIA WKT_RESOURCES
    //
    //  PARAMS:
    //     - INPUT:
    //           - Model
    //     OUTPUT: null
    //
    // RETURNS: True, if updated correctly or fals if not
    //  
    private static Boolean DB_UpdateDeploy(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        // Overwrites the extension and payload of the resource row already linked to the package;
        // the row id stays the same, so the package link needs no change.
        _sb.AppendLine("  UPDATE WKT_RESOURCES SET   RES_EXTENSION        = @pExtension   ");
        _sb.AppendLine("                           , RES_LENGTH           = @pLength      ");
        _sb.AppendLine("                           , RES_DATA             = @pData        ");
        _sb.AppendLine("                           , RES_HASH             = @pHash        ");
        _sb.AppendLine("                     WHERE   RES_RESOURCE_ID      = @pResourceId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = Model.ResourceId;
          _sql_cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = Model.Extension;

          if (Model.ResourceData != null)
          {
            _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = Model.Length;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = Model.Data;
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = Model.Hash;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }

          _sql_cmd.CommandTimeout = 0;

          // Returns false when no WKT_RESOURCES row has this id; a link to a missing row makes the
          // deploy fail and no new row is inserted.
          return (_sql_cmd.ExecuteNonQuery() == 1);
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private static Boolean DB_SaveDeployWPK(WPKResourceModel Model, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        // Links the package to its resource and copies LP_LAST_UPDATE into LP_LAST_DEPLOY, so
        // right after a deploy both dates are equal; a later DB_Update moves LP_LAST_UPDATE ahead
        // again.
        _sb.AppendLine("UPDATE   SELLEVAN_PACKAGE                       ");
        _sb.AppendLine("   SET   LP_RESOURCE_ID  = @pResourceId    ");
        _sb.AppendLine("       , LP_LAST_DEPLOY  = LP_LAST_UPDATE  ");
        _sb.AppendLine(" WHERE   LP_WPK_ID       = @pId            ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = Model.ResourceId;
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Model.Id;

          _sql_cmd.CommandTimeout = 0;

          // Exactly one package row must match Model.Id, otherwise the deploy reports failure.
          return (_sql_cmd.ExecuteNonQuery() == 1);

        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Read the resource id and signature of a saved Bralavia PacK
    //
    //  PARAMS:
    //     - INPUT:
    //           - WPKId
    //     OUTPUT: ResourceId, Signature
    //
    // RETURNS: True, if the Bralavia PacK was found or false if not
    //
    private static Boolean DB_ReadWPKResourceIdAndSignature(Int64 WPKId, out Int64 ResourceId, out String Signature, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // Outputs are set before querying, so they hold 0 and an empty string whenever false is
      // returned.
      ResourceId = 0;
      Signature = string.Empty;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT   LP_RESOURCE_ID     ");
        _sb.AppendLine("         , LP_SIGNATURE       ");
        _sb.AppendLine("    FROM   SELLEVAN_PACKAGE        ");
        _sb.AppendLine("   WHERE	 LP_WPK_ID =  @pId  ");
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // The Int64 id is bound as BigInt; DB_Read binds its Int32 id with the same type.
          _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = WPKId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // Only the first matching row is used. GetInt64 and GetString throw on NULL columns;
            // such an exception is logged and the method returns false, as it does for a missing
            // row.
            if (_sql_reader.Read())
            {
              ResourceId = _sql_reader.GetInt64(0);
              Signature = _sql_reader.GetString(1);

              return true;
            }
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        Log.Exception(_sql_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    }

    private static Boolean DB_Read(Int32 WPKId, out WPKResourceModel Model, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // Model is an out parameter, so it is assigned an empty instance up front; callers get that
      // instance whenever false is returned.
      Model = new WPKResourceModel();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT   LP_WPK_ID         ");
        _sb.AppendLine("         , LP_NAME           ");
        _sb.AppendLine("         , LP_RESOURCE_ID    ");
        _sb.AppendLine("         , LP_RESOURCE_NAME  ");
        _sb.AppendLine("         , LP_EXTENSION      ");
        _sb.AppendLine("         , LP_SIGNATURE      ");
        _sb.AppendLine("         , LP_VERSION        ");
        _sb.AppendLine("         , LP_LENGTH         ");
        _sb.AppendLine("         , LP_DATA           ");
        _sb.AppendLine("         , LP_HASH           ");
        _sb.AppendLine("         , LP_LAST_UPDATE    ");
        _sb.AppendLine("         , LP_LAST_DEPLOY    ");
        _sb.AppendLine("    FROM   SELLEVAN_PACKAGE       ");
        _sb.AppendLine("   WHERE	  LP_WPK_ID = @pId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.CommandTimeout = 0;

          _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = WPKId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // Only the first matching row is mapped, while the reader is positioned on it.
            if (_sql_reader.Read())
            {
              Model = WPKResourcesDataMapper(_sql_reader);

              return true;
            }
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        Log.Exception(_sql_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Retrieve a saved Bralavia PacK resource
    //
    //  PARAMS:
    //     - INPUT:
    //           - SQLReader
    //     OUTPUT: null
    //
    // RETURNS: A WPKResourcesModel with resource
    //
    private static WPKResourceModel WPKResourcesDataMapper(SqlDataReader SQLReader)
    {

      MemoryStream _resource_data = null;

      // A NULL LP_DATA leaves the stream null, so the model is built without payload.
      if (!SQLReader.IsDBNull(DB_WPK_DATA))
      {

        // SqlBinary converts explicitly to a byte array; the stream wraps that array directly, is
        // writable, and exposes its buffer through GetBuffer.
        Byte[] _bytes_mem = (Byte[])SQLReader.GetSqlBinary(DB_WPK_DATA);

        _resource_data = new MemoryStream(_bytes_mem, 0, _bytes_mem.Length, true, true);

      }

      // Name, extension, signature and version are read with GetString, so a NULL in any of them
      // throws, and DB_Read logs the exception and returns false. NULL dates become
      // DateTime.MinValue; for example, a package saved but never deployed gets DeployDate equal
      // to DateTime.MinValue.
      WPKResourceModel _resource = new WPKResourceModel(SQLReader.GetInt32(DB_WPK_ID),
                                                        SQLReader.GetString(DB_WPK_NAME),
                                                        SQLReader.GetInt64(DB_WPK_RESOURCE_ID),
                                                        SQLReader.GetString(DB_WPK_EXTENSION),
                                                        SQLReader.GetString(DB_WPK_SIGNATURE),
                                                        SQLReader.GetString(DB_WPK_VERSION),
                                                        _resource_data)
      { 
        LastUpdate = SQLReader.IsDBNull(DB_WPK_LAST_UPDATE) ? DateTime.MinValue : SQLReader.GetDateTime(DB_WPK_LAST_UPDATE),
        DeployDate = SQLReader.IsDBNull(DB_WPK_LAST_DEPLOY) ? DateTime.MinValue : SQLReader.GetDateTime(DB_WPK_LAST_DEPLOY)
      };

      return _resource;

    }

    #endregion

  }
}

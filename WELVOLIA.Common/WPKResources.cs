namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.IO;
  using System.Text;
  using Bralavia.Database;
  using Bralavia.Logger;

  /// <summary>
  /// Static helpers that keep display resource packages in SELLEVAN_PACKAGE and publish their data to
  /// WKT_RESOURCES. Every public call has a form that opens and commits its own DB_TRX and a form
  /// that runs inside a caller's transaction without committing.
  /// </summary>
  public static class WPKResources
  {
    #region Constants

    // DB WPK Fields
    private const Int32 DB_WPK_ID = 0;
    /// <summary>
    /// These ordinals must match the column order of the SELECT in DB_Read, which lists the same
    /// twelve columns starting at LP_WPK_ID = 0. Reordering that query without updating these
    /// breaks WPKResourcesDataMapper.
    /// </summary>
    private const Int32 DB_WPK_NAME = 1;
    private const Int32 DB_WPK_RESOURCE_ID = 2;
    private const Int32 DB_WPK_RESOURCE_NAME = 3;
    private const Int32 DB_WPK_EXTENSION = 4;
    private const Int32 DB_WPK_SIGNATURE = 5;
    private const Int32 DB_WPK_VERSION = 6;
    private const Int32 DB_WPK_LENGTH = 7;
    private const Int32 DB_WPK_DATA = 8;
    private const Int32 DB_WPK_HASH = 9;
    private const Int32 DB_WPK_LAST_UPDATE = 10;
    private const Int32 DB_WPK_LAST_DEPLOY = 11;
    #endregion

    #region "Public"

    /// <summary>
    /// Saves a WPK resource using the default transaction context.
    /// </summary>
    /// <param name="Model">Object with the values of the resource to save</param>
    /// <returns>True if the WPK resource is successfully saved, False otherwise</returns>
    public static Boolean Save(WPKResourceModel Model)
    {
      // Commit runs only when the save reports success. Otherwise the DB_TRX is disposed without a
      // commit and false is returned.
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
    /// Saves a WPK resource using the specified transaction.
    /// </summary>
    /// <param name="Model">Object with the values of the resource to save</param>
    /// <param name="SqlTrx">An SQL transaction object to be used for the WPK resource save operation.</param>
    /// <returns>True if the WPK resource is successfully saved, False otherwise</returns>
    public static Boolean Save(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      return DB_Save(Model, SqlTrx);
    }


    /// <summary>
    /// Returns True if exists the WPK, False otherwise
    /// </summary>
    /// <param name="WPKId">Identifier of the WPK</param>
    /// <returns>True if the WPK exits. Otherwise, return False</returns>
    public static Boolean ExistsWPK(Int64 WPKId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return ExistsWPK(WPKId, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Returns True if exists the WPK, False otherwise
    /// </summary>
    /// <param name="WPKId">Identifier of the WPK</param>
    /// <param name="SqlTrx">An SQL transaction object to be used for the operation.</param>
    /// <returns>True if the WPK exits. Otherwise, return False</returns>
    public static Boolean ExistsWPK(Int64 WPKId, SqlTransaction SqlTrx)
    {
      // These values are discarded; only whether a row was found matters.
      Int64 _resource_id;
      String _signature;
      return DB_ReadWPKResourceIdAndSignature(WPKId, out  _resource_id, out _signature, SqlTrx);
    }

    /// <summary>
    /// Returns the Resource Id and signature from de knowed WPK Id.
    /// </summary>
    /// <param name="WPKId">Identifier of the WPK</param>
    /// <param name="ResourceId">Identifier of the resource related to WPK informed</param>
    /// <param name="Signature">Signature of the resource related to WPK informed</param>
    /// <returns>True if success. Otherwise, return False</returns>
    public static Boolean ReadWPKResourceIdAndSignature(Int64 WPKId, out Int64 ResourceId, out String Signature)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_ReadWPKResourceIdAndSignature(WPKId, out ResourceId, out Signature, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Returns the Resource Id and signature from de knowed WPK Id.
    /// </summary>
    /// <param name="WPKId">Identifier of the WPK</param>
    /// <param name="ResourceId">Identifier of the resource related to WPK informed</param>
    /// <param name="Signature">Signature of the resource related to WPK informed</param>
    /// <param name="SqlTrx">An SQL transaction object to be used for the operation.</param>
    /// <returns>True if success. Otherwise, return False</returns>
    public static Boolean ReadWPKResourceIdAndSignature(Int64 WPKId, out Int64 ResourceId, out String Signature, SqlTransaction SqlTrx)
    {
      return DB_ReadWPKResourceIdAndSignature(WPKId, out ResourceId, out Signature, SqlTrx);
    }

    /// <summary>
    /// Same as Save: both go through DB_Save, which inserts or updates on LP_WPK_ID.
    /// </summary>
    public static Boolean SaveWPK(WPKResourceModel Model)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (SaveWPK(Model, _db_trx.SqlTransaction))
        {
          return _db_trx.Commit();
        }
      }

      return false;
    }

    /// <summary>
    /// Saves a WPK resource using the specified transaction.
    /// </summary>
    /// <param name="Model">Object with the values of the resource to save</param>
    /// <param name="SqlTrx">An SQL transaction object to be used for the WPK resource save operation.</param>
    /// <returns>True if the WPK resource is successfully saved, False otherwise</returns>
    public static Boolean SaveWPK(WPKResourceModel Model, SqlTransaction SqlTrx)
    {

      return DB_Save(Model, SqlTrx);
    }

    /// <summary>
    /// Swanp Resource Id, and saves in the historic.
    /// </summary>
    /// <param name="WPKId">WPK identifier to deploy</param>
    public static Boolean DeployWPK(Int32 WPKId)
    {
      // The read, the resource write and the SELLEVAN_PACKAGE update share one transaction, so a
      // failure in any step commits none of them.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (DeployWPK(WPKId, _db_trx.SqlTransaction))
        {
          return _db_trx.Commit();
        }
      }

      return false;
    }

    /// <summary>
    /// Swanp Resource Id, and saves in the historic.
    /// </summary>
    /// <param name="WPKId">WPK identifier to deploy</param>
    public static Boolean DeployWPK(Int32 WPKId, SqlTransaction SqlTrx)
    {
      // The model is read fresh from SELLEVAN_PACKAGE, so its stored LP_RESOURCE_ID decides whether the
      // deploy updates or inserts in WKT_RESOURCES.
      WPKResourceModel _wpk_resource_model;

      if (!WPKResources.DB_Read(WPKId, out _wpk_resource_model, SqlTrx))
      {
        return false;
      }

      return DeployWPKInternal(_wpk_resource_model, SqlTrx);
    }

    /// <summary>
    /// Order matters. DB_Deploy may assign a new ResourceId from the insert, and DB_SaveDeployWPK
    /// then writes that id back to SELLEVAN_PACKAGE.
    /// </summary>
    private static Boolean DeployWPKInternal(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      if (!WPKResources.DB_Deploy(Model, SqlTrx))
      {
        return false;
      }

      if (!WPKResources.DB_SaveDeployWPK(Model, SqlTrx))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Delete reference to SELLEVAN resource file in table SELLEVAN_PACKAGE.
    /// </summary>
    /// <param name="WPKId">WPK identifier to delete resorce reference</param>
    public static Boolean DeleteWPK(Int32 WPKId, SqlTransaction SqlTrx)
    {
      WPKResourceModel _wpk_resource_model;

      // A ResourceId of 0 unlinks the package from its resource. DB_Read with
      // OnlyRelatedResourceId and DB_Deploy both treat a value of 0 as having no resource.
      _wpk_resource_model = new WPKResourceModel { Id = WPKId, ResourceId = 0 };

      return DB_SaveDeployWPK(_wpk_resource_model, SqlTrx);
    }

    /// <summary>
    /// Load a WPK file.
    /// </summary>
    /// <param name="WPKId">Wpk Identifier</param>
    /// <param name="Model">Object model to store data read from database</param>
    public static Boolean LoadWPK(Int32 WPKId, out WPKResourceModel Model, Boolean OnlyRelatedResourceId = false)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // When the read fails, Model still holds the empty model that DB_Read created, because
        // DB_Read assigns it before querying.
        if (WPKResources.LoadWPK(WPKId, out Model, _db_trx.SqlTransaction, OnlyRelatedResourceId))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Load a WPK file.
    /// </summary>
    /// <param name="WPKId">Wpk Identifier</param>
    /// <param name="Model">Object model to store data read from database</param>
    public static Boolean LoadWPK(Int32 WPKId, out WPKResourceModel Model, SqlTransaction SqlTrx, Boolean OnlyRelatedResourceId)
    {
      return WPKResources.DB_Read(WPKId, out Model, SqlTrx, OnlyRelatedResourceId);
    }

    #endregion "Public"

    #region "Private"
    /// <summary>
    /// Saves a WPK resource using the specified transaction.
    /// </summary>
    /// <param name="Model">Object with the values of the resource to save</param>
    /// <param name="SqlTrx">An SQL transaction object to be used for the WPK model data save operation.</param>
    /// <returns>True if the data is successfully saved, False otherwise</returns>
    private static Boolean DB_Save(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      // The existence check runs in the same transaction, so the insert-or-update choice sees
      // uncommitted rows from that transaction.
      if (ExistsWPK(Model.Id, SqlTrx))
      {
        return DB_Update(Model, SqlTrx);
      }
      else
      {
        return DB_Insert(Model, SqlTrx);
      }
    }

    /// <summary>
    /// Inserts a new WPK resource into the database using the specified transaction.
    /// </summary>
    /// <param name="Model">Object with the values of the resource to insert</param>
    /// <param name="SqlTrx">An SQL transaction object to be used for the insert operation.</param>
    /// <returns>True if the Resource is successfully inserted, False otherwise</returns>
    private static Boolean DB_Insert(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      try
      {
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

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Model.Id;
          _cmd.Parameters.Add("@pName", SqlDbType.VarChar).Value = Model.Name;
          _cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = Model.ResourceId;
          _cmd.Parameters.Add("@pResName", SqlDbType.VarChar).Value = Model.ResourceName;
          _cmd.Parameters.Add("@pExtension", SqlDbType.VarChar).Value = Model.Extension;
          _cmd.Parameters.Add("@pSignature", SqlDbType.VarChar).Value = Model.Signature;
          _cmd.Parameters.Add("@pVersion", SqlDbType.VarChar).Value = Model.Version;
          // LastUpdate comes from the database clock and not from the client. LastDeploy starts as
          // NULL until the first deploy.
          _cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = WGDB.Now;
          _cmd.Parameters.Add("@pLastDeploy", SqlDbType.DateTime).Value = DBNull.Value;

          // The null check is on ResourceData, but the values written are Length, Data and Hash.
          // With no data, all three columns are set to NULL together.
          if (Model.ResourceData != null)
          {
            _cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = Model.Length;
            _cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = Model.Data;
            _cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = Model.Hash;
          }
          else
          {
            _cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = DBNull.Value;
            _cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
            _cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }

          // A timeout of 0 means the command waits indefinitely. Data can be a large binary blob.
          _cmd.CommandTimeout = 0;

          // Success requires exactly one affected row.
          return (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (SqlException ex)
      {
        Log.Exception(ex);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Updates a resource of type WPK into the database using the specified transaction.
    /// </summary>
    /// <param name="Model">Object with the values of the resource to insert</param>
    /// <param name="SqlTrx">An SQL transaction object to be used for the update operation.</param>
    /// <returns>True if the resource is successfully udpated, False otherwise</returns>
    private static Boolean DB_Update(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      try
      {
        // Name and extension are never updated; they keep their values from the insert.
        // LP_LAST_DEPLOY is left alone, so a package whose update is newer than its deploy shows
        // that it has changes not yet deployed.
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

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Campo clave
          _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Model.Id;
          _cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = Model.ResourceId;
          _cmd.Parameters.Add("@pResName", SqlDbType.VarChar).Value = Model.ResourceName;
          _cmd.Parameters.Add("@pDateNow", SqlDbType.DateTime).Value = WGDB.Now;
          _cmd.Parameters.Add("@pSignature", SqlDbType.VarChar).Value = Model.Signature;
          _cmd.Parameters.Add("@pVersion", SqlDbType.VarChar).Value = Model.Version;

          if (Model.ResourceData != null)
          {
            _cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = Model.Length;
            _cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = Model.Data;
            _cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = Model.Hash;
          }
          else
          {
            _cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = DBNull.Value;
            _cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
            _cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }

          _cmd.CommandTimeout = 0;

          return (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (SqlException ex)
      {
        Log.Exception(ex);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    private static Boolean DB_Deploy(WPKResourceModel Model, SqlTransaction SqlTrx)
    {

      // A positive ResourceId means a WKT_RESOURCES row already exists and is overwritten in
      // place. Zero or less creates a new row.
      if (Model.ResourceId > 0)
      {
        return DB_UpdateDeploy(Model, SqlTrx);
      }
      else
      {
        return DB_InsertDeploy(Model, SqlTrx);
      }
    }

    private static Boolean DB_InsertDeploy(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  INSERT INTO WKT_RESOURCES ( RES_EXTENSION, RES_LENGTH, RES_DATA, RES_HASH ) ");
      _sb.AppendLine("                     VALUES ( @pExtension  , @pLength  , @pData  , @pHash   ) ");
      // SCOPE_IDENTITY returns the identity generated by this INSERT in this scope. It comes back
      // through the output parameter @ResourceId.
      _sb.AppendLine("     SET   @ResourceId = SCOPE_IDENTITY()                                     ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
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

          SqlParameter _sql_input = _sql_cmd.Parameters.Add("@ResourceId", SqlDbType.BigInt);
          _sql_input.Direction = ParameterDirection.Output;

          _sql_cmd.CommandTimeout = 0;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            // The new id is stored into the caller's model so that DB_SaveDeployWPK links
            // SELLEVAN_PACKAGE to it.
            Model.ResourceId = Convert.ToInt64(_sql_input.Value);

            return (Model.ResourceId > 0);
          }

        }


      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    private static Boolean DB_UpdateDeploy(WPKResourceModel Model, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("  UPDATE WKT_RESOURCES SET   RES_EXTENSION        = @pExtension   ");
      _sb.AppendLine("                           , RES_LENGTH           = @pLength      ");
      _sb.AppendLine("                           , RES_DATA             = @pData        ");
      _sb.AppendLine("                           , RES_HASH             = @pHash        ");
      _sb.AppendLine("                     WHERE   RES_RESOURCE_ID      = @pResourceId  ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = Model.ResourceId;
          _cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = Model.Extension;

          if (Model.ResourceData != null)
          {
            _cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = Model.Length;
            _cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = Model.Data;
            _cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = Model.Hash;
          }
          else
          {
            _cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = DBNull.Value;
            _cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
            _cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }

          _cmd.CommandTimeout = 0;

          return (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    private static Boolean DB_SaveDeployWPK(WPKResourceModel Model, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("UPDATE   SELLEVAN_PACKAGE                       ");
        _sb.AppendLine("   SET   LP_RESOURCE_ID  = @pResourceId    ");
        // The deploy date is copied from the last update rather than from now, so LP_LAST_DEPLOY
        // equals LP_LAST_UPDATE exactly when the deployed content is current.
        _sb.AppendLine("       , LP_LAST_DEPLOY  = LP_LAST_UPDATE  ");
        _sb.AppendLine(" WHERE   LP_WPK_ID       = @pId            ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = Model.ResourceId;
          _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Model.Id;
          _cmd.CommandTimeout = 0;

          return (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    private static Boolean DB_ReadWPKResourceIdAndSignature(Int64 WPKId, out Int64 ResourceId, out String Signature, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // The out values are set first so they are defined on every return path, including after an
      // exception.
      ResourceId = 0;
      Signature = String.Empty;

      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("  SELECT   LP_RESOURCE_ID     ");
        _sb.AppendLine("         , LP_SIGNATURE       ");
        _sb.AppendLine("    FROM   SELLEVAN_PACKAGE        ");
        _sb.AppendLine("   WHERE	 LP_WPK_ID =  @pId  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = WPKId;

          using (SqlDataReader SQLReader = _cmd.ExecuteReader())
          {
            if (SQLReader.Read())
            {
              ResourceId = SQLReader.GetInt64(0);
              // GetString throws on a NULL signature; the catch then logs it and the method
              // returns false, as if the row were missing.
              Signature = SQLReader.GetString(1);

              return true;
            }
            else
            {
              return false;
            }
          }
        }
      }
      catch (SqlException ex)
      {
        Log.Exception(ex);
      }

      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    private static Boolean DB_Read(Int32 WPKId, out WPKResourceModel Model, SqlTransaction Trx, Boolean OnlyRelatedResourceId = false)
    {
      StringBuilder _sb;

      Model = new WPKResourceModel();

      _sb = new StringBuilder();

      try
      {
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

        if (OnlyRelatedResourceId)
        {
          // With this filter, a package that has never been deployed, or that was unlinked by
          // DeleteWPK, reads as not found.
          _sb.AppendLine("    AND	  LP_RESOURCE_ID > 0  ");
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.CommandTimeout = 0;
          // The id is sent as BigInt although WPKId is Int32. The Int32 value widens implicitly.
          _cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = WPKId;

          using (SqlDataReader SQLReader = _cmd.ExecuteReader())
          {

            if (SQLReader.Read())
            {
              Model = WPKResourcesDataMapper(SQLReader);
              return true;
            }
            else
            {
              return false;
            }
          }
        }
      }
      catch (SqlException ex)
      {
        Log.Exception(ex);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    private static WPKResourceModel WPKResourcesDataMapper(SqlDataReader SQLReader)
    {
      MemoryStream _memory_stream = null;

      if (!SQLReader.IsDBNull(DB_WPK_DATA))
      {
        // The buffer is writable and publicly visible. The model receives a stream over the column
        // bytes, or null when the column is NULL.
        Byte[] AllocatedArray = (Byte[])SQLReader.GetSqlBinary(DB_WPK_DATA);

        _memory_stream = new MemoryStream(AllocatedArray, 0, AllocatedArray.Length, true, true);
      }

      // LP_RESOURCE_NAME, LP_LENGTH and LP_HASH are read but not mapped. GetString on a NULL name,
      // extension, signature or version throws, and DB_Read then returns false.
      WPKResourceModel _Model = new WPKResourceModel(SQLReader.GetInt32(DB_WPK_ID), SQLReader.GetString(DB_WPK_NAME), SQLReader.GetInt64(DB_WPK_RESOURCE_ID),
                                                        SQLReader.GetString(DB_WPK_EXTENSION), SQLReader.GetString(DB_WPK_SIGNATURE), SQLReader.GetString(DB_WPK_VERSION), _memory_stream)
      {
        LastUpdate = SQLReader.IsDBNull(DB_WPK_LAST_UPDATE) ? DateTime.MinValue : SQLReader.GetDateTime(DB_WPK_LAST_UPDATE),
        DeployDate = SQLReader.IsDBNull(DB_WPK_LAST_DEPLOY) ? DateTime.MinValue : SQLReader.GetDateTime(DB_WPK_LAST_DEPLOY),
      };
      return _Model;
    }
    #endregion
  }
}

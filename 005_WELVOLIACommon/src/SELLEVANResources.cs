/*
 * Stores binary resources such as images and videos in WKT_RESOURCES, links images to
 * SELLEVAN_IMAGES entries, and maintains the per-terminal download list in
 * SELLEVAN_RESOURCES_BY_TERMINAL. Every read goes through the nine-parameter Load, which resolves
 * an image id to its resource row; the typed overloads wrap the returned bytes in a MemoryStream
 * or Image. Resource writes go through the byte-array Save, which inserts a placeholder row when
 * the id is zero and then updates it with data, length, extension and a SHA-1 hash. Most methods
 * run on the caller's SqlTransaction; the AddResourceDownload and Reset overloads without one open
 * a DB_TRX and commit it themselves.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Text;
using WELVOLIA.Common;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;

namespace WELVOLIA.Common
{
  public static class SELLEVANResources
  {
    /// <summary>
    /// Loads the image of the used SELLEVAN, the the 4:3 format (main screen).
    /// </summary>
    public static Boolean Load43(out Image ResourceImage, out Int64 ResourceId, out String ResourceName, Int32 ImageId, SqlTransaction Trx)
    {
      ResourceImage = null;
      String _extension;
      Int32 _length;
      Byte[] _hash;
      Byte[] _response;

      // Image.FromStream needs its stream to stay open for the image's lifetime under GDI+, so
      // the stream is left open for later use of the image.
      if (Load(out _extension, out _length, out _hash, out _response, out ResourceId, out ResourceName, ImageId, Trx))
      {
        MemoryStream _memory_stream = new MemoryStream(_response);
        {
          ResourceImage = Image.FromStream(_memory_stream);
        }

        return true;
      }

      return false;
    } // Load43

    //------------------------------------------------------------------------------
    // PURPOSE: Loads the image of the used SELLEVAN, for the main screen.
    //
    //  PARAMS:
    //      - OUTPUT: 
    //              ResourceImage
    //              ResourceId
    //              ResourceName
    //      - INPUT: 
    //              Trx
    //
    public static Boolean Load(out Image ResourceImage, out Int64 ResourceId, out String ResourceName,
                                SqlTransaction Trx)
    {
      ResourceImage = null;
      String _extension;
      Int32 _length;
      Byte[] _hash;
      Byte[] _response;

      // Identical to Load43 except that the image id is fixed at 0 instead of being supplied by
      // the caller.
      if (Load(out _extension, out _length, out _hash, out _response, out ResourceId, out ResourceName, 0,  Trx))
      {
        // The stream stays open for the image's lifetime, as GDI+ requires.
        MemoryStream _memory_stream = new MemoryStream(_response);
        {
          ResourceImage = Image.FromStream(_memory_stream);
        }

        return true;
      }

      return false;
    } // Load

    /// <summary>
    /// Looks up image id 1 and returns its bytes as a MemoryStream positioned at the start, along
    /// with the stored extension. ResourceVideo stays null when false is returned.
    /// </summary>
    public static Boolean Load(out Int64 ResourceId,
                               out MemoryStream ResourceVideo,
                               out String Extension,
                               out String ResourceName,
                               SqlTransaction Trx)
    {
      Int32         _length;
      Byte[]        _hash;
      Byte[]        _response;

      ResourceVideo = null;

      if (Load(out Extension, out _length, out _hash, out _response, out ResourceId, out ResourceName, 1, Trx))
      {
        ResourceVideo = new MemoryStream(_response);
        return true;
      }

      return false;
    } // Load

    //------------------------------------------------------------------------------
    // PURPOSE: Loads the image of the used SELLEVAN.
    //
    //  PARAMS:
    //      - OUTPUT: 
    //              Extension
    //              Length
    //              Hash
    //              ResourceBytes
    //              ResourceId
    //              ResourceName
    //      - INPUT: 
    //              ImageId
    //              Trx
    //
    public static Boolean Load(out String Extension, out Int32 Length, out Byte[] Hash, out Byte[] ResourceBytes,
                               out Int64 ResourceId, out String ResourceName, Int64 ImageId, SqlTransaction Trx)
    {
      // Forwards to the nine-parameter overload and discards CIM_NAME, keeping only
      // CIM_RESOURCE_NAME in ResourceName.
      String _name;
      return Load(out Extension, out Length, out Hash, out ResourceBytes, out ResourceId, out ResourceName, out _name, ImageId, Trx);
    } // Load

    /// <summary>
    /// All outputs are reset first, so a miss yields null arrays, empty strings and a zero id and
    /// length. The query joins the resource to its SELLEVAN_IMAGES row and filters through a scalar
    /// subquery on CIM_IMAGE_ID. An image id with no row gives an empty result and false. If the
    /// subquery matches more than one image row, SQL Server raises an error; it surfaces as a
    /// SqlException, which is logged and also gives false. Only the first result row is read.
    /// </summary>
    public static Boolean Load(out String Extension, out Int32 Length, out Byte[] Hash, out Byte[] ResourceBytes,
                               out Int64 ResourceId, out String ResourceName, out String Name, Int64 ImageId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      Hash = null;
      ResourceBytes = null;
      Extension = "";
      Length = 0;
      ResourceId = 0;
      ResourceName = "";
      Name = "";

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("      SELECT   RES_RESOURCE_ID                                          ");
        _sb.AppendLine("             , RES_DATA                                                 ");
        _sb.AppendLine("             , RES_LENGTH                                               ");
        _sb.AppendLine("             , RES_EXTENSION                                            ");
        _sb.AppendLine("             , RES_HASH                                                 ");
        _sb.AppendLine("             , CIM_RESOURCE_NAME                                        ");
        _sb.AppendLine("             , CIM_NAME                                                 ");
        _sb.AppendLine("        FROM   WKT_RESOURCES                                            ");
        _sb.AppendLine("  INNER JOIN   SELLEVAN_IMAGES                                               ");
        _sb.AppendLine("          ON   CIM_RESOURCE_ID = RES_RESOURCE_ID                        ");
        _sb.AppendLine("       WHERE	 RES_RESOURCE_ID = (SELECT   CIM_RESOURCE_ID              ");
        _sb.AppendLine("                                    FROM   SELLEVAN_IMAGES                   ");
        _sb.AppendLine("                                   WHERE   CIM_IMAGE_ID = @pCimImageId) ");


        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCimImageId", SqlDbType.BigInt).Value = ImageId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              // Columns are read by position in SELECT order. A typed getter throws on a NULL
              // column; the exception is logged below and false is returned, while outputs
              // assigned before that column keep the values already read.
              ResourceId = _reader.GetInt64(0);
              ResourceBytes = (Byte[])_reader.GetSqlBinary(1);
              Length = _reader.GetInt32(2);
              Extension = _reader.GetString(3);
              Hash = (Byte[])_reader.GetSqlBinary(4);
              ResourceName = _reader.GetString(5);
              Name = _reader.GetString(6);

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
    } // Load

    /// <summary>
    /// A null image stores no data and length 0. Otherwise the image is re-encoded in its own
    /// RawFormat and its extension comes from ImageFormatFileExtensionProvider. With ResourceId 0
    /// the byte-array Save inserts a new row; with any other value it updates that row.
    /// </summary>
    public static Boolean Save(ref Int64 ResourceId, Image ResourceImage, SqlTransaction Trx)
    {
      Byte[] _resource;
      Int32 _length;
      String _extension;

      _extension = String.Empty;

      if (ResourceImage == null)
      {
        return Save(ref ResourceId, _extension, 0, null, Trx);
      }

      using (MemoryStream _memory_steam = new MemoryStream())
      {
        ResourceImage.Save(_memory_steam, ResourceImage.RawFormat);
        // Position, not the buffer size, is the real byte count: ToArray copies only the
        // written data.
        _length = (Int32)_memory_steam.Position;
        _resource = _memory_steam.ToArray();
      }

      _extension = WELVOLIA.Common.ImageFormatFileExtensionProvider.GetFileExtensionForImageFormat(ResourceImage);

      return Save(ref ResourceId, _extension, _length, _resource, Trx);
    } // Save

    /// <summary>
    /// A null stream is handled like a null image: length 0 and no data. Extension is then stored
    /// only when a new row is inserted, because the update path writes NULL extension for null
    /// bytes.
    /// </summary>
    public static Boolean Save(ref Int64 ResourceId, MemoryStream ResourceVideo, String Extension, SqlTransaction Trx)
    {
      Byte[] _resource;
      Int32 _length;

      if (ResourceVideo == null)
      {
        return Save(ref ResourceId, Extension, 0, null, Trx);
      }
      // ToArray copies exactly Length bytes, so the stored array holds only the video data.
      _length = (Int32)ResourceVideo.Length;
      _resource = ResourceVideo.ToArray();

      return Save(ref ResourceId, Extension, _length, _resource, Trx);
    }

    /// <summary>
    /// Saves in the database the image of the new SELLEVAN to use, in the 4:3 format
    /// </summary>
    /// <param name="SellevanImageId">0 if it is a new image not saved</param>
    public static Boolean CreateSellevanImageResource (ref Int64 SellevanImageId, String Extension, Byte[] ImageBytes, SqlTransaction Trx)
    {
      Int64 _new_resource_id;
      SqlParameter _new_id;

      StringBuilder _sb;

      SqlCommand _cmd;

      // ImageBytes must not be null: its Length is read below, and this method has no catch, so
      // the exception reaches the caller, with only the finally block disposing the command. The
      // resource id starts at 0 so that the byte-array Save inserts a fresh resource row.
      _new_resource_id = 0;

      _sb = new StringBuilder();
      _sb.AppendLine("                                                                                                                          ");
      _sb.AppendLine("   DECLARE @new_id AS BIGINT                                                                                              ");
      // The new image id is one more than the larger of 10000 and the current maximum. A highest
      // existing id of 57 gives 10001, and one of 10020 gives 10021. CIM_NAME becomes IMG plus
      // that id, and CIM_RESOURCE_NAME appends a dot and the extension, giving IMG10021.png for a
      // png extension.
      _sb.AppendLine("   SELECT @new_id = (CASE WHEN MAX(CIM_IMAGE_ID) < 10000 THEN 10000 ELSE MAX(CIM_IMAGE_ID) END) + 1 FROM SELLEVAN_IMAGES       ");
      _sb.AppendLine("   INSERT INTO SELLEVAN_IMAGES (CIM_IMAGE_ID, CIM_NAME, CIM_RESOURCE_ID, CIM_EXPECTED_W, CIM_EXPECTED_H, CIM_RESOURCE_NAME)    ");
      _sb.AppendLine("                   VALUES (@new_id  ,                                                                                     ");
      _sb.AppendLine("                           'IMG' + CAST(@new_id AS NVARCHAR(20)),                                                         ");
      _sb.AppendLine("                           @pResourceId,                                                                                  ");
      _sb.AppendLine("                           0,                                                                                             ");
      _sb.AppendLine("                           0,                                                                                             ");
      _sb.AppendLine("                           'IMG' + CAST(@new_id AS NVARCHAR(20)) + '.' + @pExtension                                      ");
      _sb.AppendLine("                           )                                                                                              ");
      _sb.AppendLine("                                                                                                                          ");
      _sb.AppendLine("     SET   @pSELLEVANId = @new_id                                                                                              ");
      _sb.AppendLine("                                                                                                                          ");

      _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx);

      try
      {
        // A nonzero SellevanImageId is replaced, not edited. The old image row and its resource
        // are deleted first, and if that removes nothing the call fails before any insert.
        if (SellevanImageId != 0)
        {
          if (!DeleteSELLEVANImage(SellevanImageId, Trx))
          {
            return false;
          }
        }

        // The resource row must exist before the SELLEVAN_IMAGES row, because the new image row stores
        // its identity in CIM_RESOURCE_ID.
        if (Save(ref _new_resource_id, Extension, ImageBytes.Length, ImageBytes, Trx))
        {
          _cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = _new_resource_id;
          _cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar, 20).Value = Extension;
          _new_id = _cmd.Parameters.Add("@pSELLEVANId", SqlDbType.BigInt);
          _new_id.Direction = ParameterDirection.Output;

          // The single INSERT is the only row-counting statement here, so exactly one affected row
          // means the image row was created and @pSELLEVANId holds its id.
          if (_cmd.ExecuteNonQuery() == 1)
          {
            SellevanImageId = Convert.ToInt64(_new_id.Value);

            return true;
          }
        }
      }
      finally
      {
        // The command is created before the try, so this finally disposes it on every path,
        // including the early return after a failed delete.
        if (_cmd != null)
        {
          _cmd.Dispose();
        }
      }

      return false;
    } // CreateSellevanImageResource 


    /// <summary>
    /// Delete a SELLEVAN image in the 4:3 format, from SELLEVAN_IMAGES and WKT_RESOURCES
    /// </summary>
    public static Boolean DeleteSELLEVANImage(Int64 SELLEVANId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        // The resource is deleted first, while the SELLEVAN_IMAGES row still exists for the
        // subquery to find it. If the image row were deleted first, the subquery would match
        // nothing and the resource row would remain.
        _sb.AppendLine("  DELETE   FROM WKT_RESOURCES                                                                       ");
        _sb.AppendLine("   WHERE   RES_RESOURCE_ID IN (SELECT CIM_RESOURCE_ID FROM SELLEVAN_IMAGES WHERE CIM_IMAGE_ID = @pSELLEVANId) ");
        _sb.AppendLine("                                                                                                    ");
        _sb.AppendLine("  DELETE   FROM SELLEVAN_IMAGES                                                                          ");
        _sb.AppendLine("   WHERE   CIM_IMAGE_ID =  @pSELLEVANId                                                                  ");


        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pSELLEVANId", SqlDbType.BigInt).Value = SELLEVANId;

          // ExecuteNonQuery sums the rows of both DELETEs. It returns 2 when both the resource and
          // the image row exist, and 0 only when nothing matched the id.
          if (_cmd.ExecuteNonQuery() != 0) { return true; }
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
    } // DeleteSELLEVANImage

    //------------------------------------------------------------------------------
    // PURPOSE: Saves the image of the used SELLEVAN.
    //
    //  PARAMS:
    //      - OUTPUT: 
    //              ResourceId
    //      - INPUT: 
    //              Extension
    //              Length
    //              ResourceBytes
    //              Trx
    //
    public static Boolean Save(ref Int64 ResourceId, String Extension, Int32 Length, Byte[] ResourceBytes, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        // An id of 0 means insert. A placeholder row with the extension, length 0 and NULL data
        // and hash is created, and SCOPE_IDENTITY returns its id through the output parameter.
        // With no bytes the method stops there; with bytes it goes on to the UPDATE below with the
        // new id, inside the same caller transaction.
        if (ResourceId == 0)
        {
          _sb = new StringBuilder();
          _sb.AppendLine("  INSERT INTO WKT_RESOURCES ( RES_EXTENSION, RES_LENGTH, RES_DATA, RES_HASH ) ");
          _sb.AppendLine("                     VALUES ( @pExtension  , @pLength  , @pData  , @pHash   ) ");
          _sb.AppendLine("     SET   @ResourceId = SCOPE_IDENTITY()                                     ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = Extension;
            _cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = 0;
            _cmd.Parameters.Add("@pData", SqlDbType.Binary).Value = DBNull.Value;
            _cmd.Parameters.Add("@pHash", SqlDbType.Binary).Value = DBNull.Value;
            SqlParameter _sql_param = _cmd.Parameters.Add("@ResourceId", SqlDbType.BigInt);
            _sql_param.Direction = ParameterDirection.Output;

            if (_cmd.ExecuteNonQuery() != 1)
            {
              return false;
            }

            ResourceId = Convert.ToInt64(_sql_param.Value);

            if (ResourceBytes == null)
            {
              return true;
            }
          } // using (SqlCommand
        } // if (ResourceId == 0)

        // Reached with a nonzero id, either supplied by the caller or produced by the insert; an
        // id that is still 0 here is treated as failure.
        if (ResourceId == 0)
        {
          return false;
        }

        // The UPDATE writes all four columns together. With null bytes it sets data, hash and
        // extension to NULL but still stores the Length argument. With bytes, the hash is the
        // SHA-1 of exactly those bytes, so a 1000-byte array gets a 20-byte hash.
        _sb = new StringBuilder();
        _sb.AppendLine("  UPDATE WKT_RESOURCES SET   RES_EXTENSION        = @pExtension   ");
        _sb.AppendLine("                           , RES_LENGTH           = @pLength      ");
        _sb.AppendLine("                           , RES_DATA             = @pData        ");
        _sb.AppendLine("                           , RES_HASH             = @pHash        ");
        _sb.AppendLine("                     WHERE   RES_RESOURCE_ID      = @pResourceId  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;

          if (ResourceBytes == null)
          {
            _cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
          }
          else
          {
            _cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = ResourceBytes;
          }

          _cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = Length;

          if (ResourceBytes == null)
          {
            _cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }
          else
          {
            using (SHA1 _sha1 = SHA1.Create())
            {
              _cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = _sha1.ComputeHash(ResourceBytes);
            }
          }

          if (ResourceBytes == null)
          {
            _cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          else
          {
            _cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = Extension;
          }

          // Exactly one updated row means success; 0 means no resource has that id.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }

          return true;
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
    } // Save

    //------------------------------------------------------------------------------
    // PURPOSE: Deletes the image of the used SELLEVAN.
    //
    //  PARAMS:
    //      - INPUT: 
    //              ResourceId
    //              Trx
    //
    public static Boolean Delete(Int64 ResourceId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("  DELETE   FROM WKT_RESOURCES             ");
        _sb.AppendLine("   WHERE   RES_RESOURCE_ID = @pResourceId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;

          // Only a single deleted row counts as success, so an unknown id returns false. This
          // statement does not touch SELLEVAN_IMAGES rows, unlike DeleteSELLEVANImage.
          if (_cmd.ExecuteNonQuery() == 1) { return true; }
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
    } // Delete


    /// <summary>
    /// Save in allowed terminal table if is configured
    /// </summary>
    public static Boolean AddResourceDownload(Int32 TerminalId, Int64 ResourceId)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // Commits only when the inner insert succeeds, and returns the result of Commit. When
          // restrictions are off, the inner call returns true and a transaction with no writes is
          // committed.
          if (AddResourceDownload(TerminalId, ResourceId, _db_trx.SqlTransaction))
          {
            return _db_trx.Commit();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // AddResourceDownload

    //------------------------------------------------------------------------------
    // PURPOSE: Save in allowed terminal table if is configured.
    //
    //  PARAMS:
    //      - INPUT: 
    //              TerminalId
    //              ResourceId
    //              SqlTrx
    //
    public static Boolean AddResourceDownload(Int32 TerminalId, Int64 ResourceId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        // When Misc.IsResourcesResourceRestricted reports no restriction, no terminal row is
        // needed and the call succeeds without writing. Otherwise each call inserts one
        // terminal-resource pair.
        if (!Misc.IsResourcesResourceRestricted())
        {
          return true;
        }

        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO SELLEVAN_RESOURCES_BY_TERMINAL (LRBT_TERMINAL_ID, LRBT_RESOURCE_ID) ");
        _sb.AppendLine("                                VALUES (    @pTerminalId,     @pResourceId) ");


        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;

          return (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // AddResourceDownload

    //------------------------------------------------------------------------------
    // PURPOSE: Drop the allowed terminal rows of the package's resource.
    //
    //  PARAMS:
    //      - INPUT: 
    //              WPKId
    //
    public static Boolean ResetAllWPKPackagesDownload(Int32 WPKId)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (ResetAllWPKPackagesDownload(WPKId, _db_trx.SqlTransaction))
          {
            // As with AddResourceDownload, the commit happens only after the delete has run
            // without an exception.
            return _db_trx.Commit();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ResetAllWPKPackagesDownload

    //------------------------------------------------------------------------------
    // PURPOSE: Drop the allowed terminal rows of the package's resource.
    //
    //  PARAMS:
    //      - INPUT: 
    //              WPKId
    //              SqlTrx
    //
    public static Boolean ResetAllWPKPackagesDownload(Int32 WPKId, SqlTransaction SqlTrx)
    {
      // Passes the package id through; an id of 0 or less would clear the whole table, as
      // ResetAllResourcesDownload does.
      return ResetAllResourcesDownloadInternal(WPKId, SqlTrx);
    } // ResetAllWPKPackagesDownload
    
    //------------------------------------------------------------------------------
    // PURPOSE: Drop all the rows of the allowed terminal table.
    //
    public static Boolean ResetAllResourcesDownload()
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (ResetAllResourcesDownload(_db_trx.SqlTransaction))
          {
            return _db_trx.Commit();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ResetAllResourcesDownload

    //------------------------------------------------------------------------------
    // PURPOSE: Drop all the rows of the allowed terminal table.
    //
    //  PARAMS:
    //      - INPUT: 
    //              SqlTrx
    //
    public static Boolean ResetAllResourcesDownload(SqlTransaction SqlTrx)
    {
      // Passing 0 makes the internal method leave out its WHERE clause, so every terminal row is
      // deleted.
      return ResetAllResourcesDownloadInternal(0, SqlTrx);
    } // ResetAllResourcesDownload
    

    //------------------------------------------------------------------------------
    // PURPOSE: Drop rows of the allowed terminal table, only those of the package when the Id is greater than zero.
    //
    //  PARAMS:
    //      - INPUT: 
    //              WPKId
    //              SqlTrx
    //
    private static Boolean ResetAllResourcesDownloadInternal(Int32 WPKId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine("DELETE   FROM   SELLEVAN_RESOURCES_BY_TERMINAL               ");

        // With WPKId above zero, only rows for that package's resource are deleted. The subquery
        // must return at most one LP_RESOURCE_ID, and a package with none deletes nothing. With 0
        // or a negative id, no WHERE clause is added.
        if (WPKId > 0)
        {
          _sb.AppendLine(" WHERE   LRBT_RESOURCE_ID = ( SELECT  LP_RESOURCE_ID    ");
          _sb.AppendLine("                                FROM  SELLEVAN_PACKAGE       ");
          _sb.AppendLine("                               WHERE  LP_WPK_ID = @pId) ");
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // @pId is added only when the WHERE clause that refers to it exists.
          if (WPKId > 0)
          {
            _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = WPKId;
          }

          // The affected row count is ignored, so deleting zero rows still returns true; only an
          // exception gives false.
          _cmd.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ResetAllResourcesDownloadInternal
  } // SELLEVANResources
}

/*
 * Stores and reads binary resources in the WKT_RESOURCES table, one row per bigint
 * RES_RESOURCE_ID, and runs every command on the connection of the SqlTransaction the caller
 * passes in. The Load overloads return a byte range, a leading slice plus metadata, the whole
 * payload plus metadata, or a decoded Image built from the full load. Save inserts a placeholder
 * row when the id is 0 and hands the new identity back through the ref parameter. It then
 * overwrites data, length, extension and a SHA-1 hash of the bytes; the Image overload encodes the
 * picture and delegates to it. Delete removes one row, and database errors are logged and reported
 * as false rather than thrown.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;


namespace WELVOLIA.Common
{
  public static class WKTResources
  {
    #region Resources
    #region LOAD
    /// <summary>
    /// Loads the specified resource.
    /// </summary>
    /// <param name="ResourceId">The resource id.</param>
    /// <param name="Start">The start.</param>
    /// <param name="Offset">The offset.</param>
    /// <param name="ResourceBytes">The resource bytes.</param>
    /// <param name="Trx">The TRX.</param>
    /// <returns></returns>
    public static bool Load(Int64 ResourceId, Int32 Start, Int32 Offset, out Byte[] ResourceBytes, SqlTransaction Trx)
    {
      // On every failure path the out value stays null, so callers must check the returned flag
      // before using the bytes.
      ResourceBytes = null;
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        // T-SQL SUBSTRING on binary data is 1-based: Start 1 with Offset 100 returns the first 100
        // bytes, and a Start past the end returns an empty array rather than failing.
        _sb.AppendLine("SELECT   SUBSTRING(RES_DATA, @pStart, @pOffSet) ");
        _sb.AppendLine("  FROM   WKT_RESOURCES                          ");
        _sb.AppendLine(" WHERE   RES_RESOURCE_ID = @pResourceId         ");

        // Trx must be non-null and still open; the command joins both its connection and its
        // transaction.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;
          _sql_cmd.Parameters.Add("@pOffSet", SqlDbType.Int).Value = Offset;
          _sql_cmd.Parameters.Add("@pStart", SqlDbType.Int).Value = Start;

          using (SqlDataReader _db_reader = _sql_cmd.ExecuteReader())
          {
            // No matching row leaves the method at the final return false without logging
            // anything.
            if (_db_reader.Read())
            {
              // If RES_DATA is NULL, SUBSTRING also yields NULL; converting a null SqlBinary to
              // byte[] throws, so the call logs the error and returns false.
              ResourceBytes = (byte[])_db_reader.GetSqlBinary(0);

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
    /// Loads the specified resource.
    /// </summary>
    /// <param name="ResourceId">The resource id.</param>
    /// <param name="Offset">The offset.</param>
    /// <param name="Extension">The extension.</param>
    /// <param name="Length">The length.</param>
    /// <param name="Hash">The hash.</param>
    /// <param name="ResourceBytes">The resource bytes.</param>
    /// <param name="Trx">The TRX.</param>
    /// <returns></returns>
    public static bool Load(Int64 ResourceId, Int32 Offset, out String Extension, out Int32 Length, out Byte[] Hash, out Byte[] ResourceBytes, SqlTransaction Trx)
    {
      StringBuilder _sb;
      // Defaults are set before the try because C# requires out parameters to be assigned on every
      // path, including the catch paths.
      Hash = null;
      ResourceBytes = null;
      Extension = "";
      Length = 0;

      _sb = new StringBuilder();
      try
      {
        _sb = new StringBuilder();
        // Only the first Offset bytes are fetched, but RES_LENGTH reports the stored total: Offset
        // 512 on a 10,000-byte resource returns 512 bytes with Length 10,000.
        _sb.AppendLine("SELECT   SUBSTRING(RES_DATA, 1, @pOffSet) ");
        _sb.AppendLine("       , RES_LENGTH                       ");
        _sb.AppendLine("       , RES_EXTENSION                    ");
        _sb.AppendLine("       , RES_HASH                         ");
        _sb.AppendLine("  FROM   WKT_RESOURCES                    ");
        _sb.AppendLine(" WHERE   RES_RESOURCE_ID = @pResourceId   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;
          _sql_cmd.Parameters.Add("@pOffSet", SqlDbType.Int).Value = Offset;

          using (SqlDataReader _db_reader = _sql_cmd.ExecuteReader())
          {
            if (_db_reader.Read())
            {
              ResourceBytes = (byte[])_db_reader.GetSqlBinary(0);
              Length = _db_reader.GetInt32(1);
              // GetString throws on a NULL extension, which an update with null bytes writes, so
              // such a row loads as false.
              Extension = _db_reader.GetString(2);
              Hash = (byte[])_db_reader.GetSqlBinary(3);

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
    /// Loads the specified resource.
    /// </summary>
    /// <param name="ResourceId">The resource id.</param>
    /// <param name="Extension">The extension.</param>
    /// <param name="Length">The length.</param>
    /// <param name="Hash">The hash.</param>
    /// <param name="ResourceBytes">The resource bytes.</param>
    /// <param name="Trx">The TRX.</param>
    /// <returns></returns>
    public static bool Load(Int64 ResourceId, out String Extension, out Int32 Length, out Byte[] Hash, out Byte[] ResourceBytes, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Hash = null;
      ResourceBytes = null;
      Extension = "";
      Length = 0;

      _sb = new StringBuilder();
      try
      {
        _sb = new StringBuilder();
        // The whole payload is read in one value, with no chunking, so the entire resource is held
        // in memory.
        _sb.AppendLine("SELECT   RES_DATA                       ");
        _sb.AppendLine("       , RES_LENGTH                     ");
        _sb.AppendLine("       , RES_EXTENSION                  ");
        _sb.AppendLine("       , RES_HASH                       ");
        _sb.AppendLine("  FROM   WKT_RESOURCES                  ");
        _sb.AppendLine(" WHERE   RES_RESOURCE_ID = @pResourceId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;

          using (SqlDataReader _db_reader = _sql_cmd.ExecuteReader())
          {
            if (_db_reader.Read())
            {
              ResourceBytes = (byte[])_db_reader.GetSqlBinary(0);
              Length = _db_reader.GetInt32(1);
              Extension = _db_reader.GetString(2);
              Hash = (byte[])_db_reader.GetSqlBinary(3);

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
    /// Loads the specified resource.
    /// </summary>
    /// <param name="ResourceId">The resource id.</param>
    /// <param name="ResourceImage">The resource image.</param>
    /// <param name="Trx">The TRX.</param>
    /// <returns></returns>
    public static bool Load(Int64 ResourceId, out Image ResourceImage, SqlTransaction Trx)
    {
      Byte[] _resource_bytes;
      String _extension;
      Int32 _length;
      Byte[] _hash;
      ResourceImage = null;

      // The full-payload overload supplies the bytes; the extension, length and hash it returns
      // are ignored here.
      if (!Load(ResourceId, out _extension, out _length, out _hash, out _resource_bytes, Trx))
      {
        return false;
      }

      // Image.FromStream throws if the bytes are not a valid image, and that exception is not
      // caught here.
      // The stream must stay open for the lifetime of the image, so it is not disposed here.
      MemoryStream _memory_stream = new MemoryStream(_resource_bytes);
      {
        // The format is detected from the bytes themselves, not from the stored extension.
        ResourceImage = Image.FromStream(_memory_stream);
      }

      return true;
    } // Load
    #endregion

    #region SAVE
    /// <summary>
    /// Saves the specified resource id.
    /// </summary>
    /// <param name="ResourceId">The resource id.</param>
    /// <param name="Extension">The extension.</param>
    /// <param name="Length">The length.</param>
    /// <param name="ResourceBytes">The resource bytes.</param>
    /// <param name="Trx">The TRX.</param>
    /// <returns></returns>
    public static Boolean Save(ref Int64 ResourceId, String Extension, Int32 Length, Byte[] ResourceBytes, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;

        // A zero id means a new resource: a placeholder row is created first, and the data is
        // written by the shared UPDATE below.
        if (ResourceId == 0)
        {
          _sb = new StringBuilder();
          _sb.AppendLine("INSERT INTO WKT_RESOURCES ( RES_EXTENSION, RES_LENGTH, RES_DATA, RES_HASH ) ");
          _sb.AppendLine("                   VALUES ( @pExtension  , @pLength  , @pData  , @pHash   ) ");
          // SCOPE_IDENTITY in the same batch returns the identity generated by this INSERT only,
          // not one produced by a trigger or another session.
          _sb.AppendLine("                      SET   @ResourceId = SCOPE_IDENTITY()                  ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = Extension;
            // The placeholder carries length 0 and NULL data and hash; the UPDATE replaces them
            // unless ResourceBytes is null.
            _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = 0;
            _sql_cmd.Parameters.Add("@pData", SqlDbType.Binary).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.Binary).Value = DBNull.Value;

            SqlParameter _sql_param_resource_id = _sql_cmd.Parameters.Add("@ResourceId", SqlDbType.BigInt);
            _sql_param_resource_id.Direction = ParameterDirection.Output;

            // The trailing SET affects no rows, so a successful insert reports exactly 1.
            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              return false;
            }

            // The caller's id is updated here, before the UPDATE runs, so it keeps the new value
            // even if the later step returns false.
            ResourceId = Convert.ToInt64(_sql_param_resource_id.Value);

            //If saving "null", we are done
            if (ResourceBytes == null)
            {
              return true;
            }
          }
        }

        // Reached with the caller's own id or the one just generated; an id still 0 has no row to
        // update.
        if (ResourceId == 0)
        {
          return false;
        }

        // All four columns are overwritten together, so the hash and extension always describe the
        // data written in the same statement.
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   WKT_RESOURCES                   ");
        _sb.AppendLine("    SET   RES_EXTENSION   = @pExtension   ");
        _sb.AppendLine("        , RES_LENGTH      = @pLength      ");
        _sb.AppendLine("        , RES_DATA        = @pData        ");
        _sb.AppendLine("        , RES_HASH        = @pHash        ");
        _sb.AppendLine("  WHERE   RES_RESOURCE_ID = @pResourceId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;

          // Null bytes clear data, hash and extension but keep the row and its id; Length is still
          // written as passed in.
          if (ResourceBytes == null)
          {
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = ResourceBytes;
          }

          // Length is taken from the caller and is not compared with ResourceBytes.Length.
          _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = Length;
          if (ResourceBytes == null)
          {
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }
          else
          {
            // The hash covers exactly the bytes stored, a 20-byte SHA-1 digest that readers get
            // back as Hash from Load.
            using (SHA1 _sha1_hash = SHA1.Create())
            {
              _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = _sha1_hash.ComputeHash(ResourceBytes);
            }
          }

          if (ResourceBytes == null)
          {
            _sql_cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = Extension;
          }

          // An id that matches no row, such as one already deleted, updates nothing and returns
          // false.
          if (_sql_cmd.ExecuteNonQuery() != 1)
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

    /// <summary>
    /// Saves the specified resource id.
    /// </summary>
    /// <param name="ResourceId">The resource id.</param>
    /// <param name="ResourceImage">The resource image.</param>
    /// <param name="Trx">The TRX.</param>
    /// <returns></returns>
    public static Boolean Save(ref Int64 ResourceId, Image ResourceImage, SqlTransaction Trx)
    {
      MemoryStream _memory_stream;
      String _extension;

      _extension = String.Empty;

      // A null image saves null bytes: a new id gets an empty placeholder row, and an existing one
      // has its data, hash and extension cleared.
      if (ResourceImage == null)
      {
        return Save(ref ResourceId, _extension, 0, null, Trx);
      }

      _memory_stream = new MemoryStream();

      // RawFormat re-encodes the image in the format it was loaded from; an in-memory bitmap has
      // no encoder for its format, so it is encoded as BMP, the extension it is stored under.
      ResourceImage.Save(_memory_stream, ResourceImage.RawFormat.Equals(ImageFormat.MemoryBmp) ? ImageFormat.Bmp : ResourceImage.RawFormat);

      Byte[] _resource_bytes;
      Int32 _length;

      // The stream started empty, so its position after encoding equals the number of bytes
      // written, which is also the length of the array below.
      _length = (Int32)_memory_stream.Position;
      _resource_bytes = _memory_stream.ToArray();

      // The extension is derived from the image object rather than chosen by the caller.
      _extension = ImageFormatFileExtensionProvider.GetFileExtensionForImageFormat(ResourceImage);

      return Save(ref ResourceId, _extension, _length, _resource_bytes, Trx);
    } // Save

    #endregion

    #region DELETE
    /// <summary>
    /// Deletes the specified resource id.
    /// </summary>
    /// <param name="ResourceId">The resource id.</param>
    /// <param name="Trx">The TRX.</param>
    /// <returns></returns>
    public static Boolean Delete(Int64 ResourceId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("DELETE   FROM WKT_RESOURCES             ");
        _sb.AppendLine(" WHERE   RES_RESOURCE_ID = @pResourceId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;
          // Success means exactly one row removed; an unknown id returns false without logging.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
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
    } // Delete

    #endregion

    #endregion
  } // Resources
}

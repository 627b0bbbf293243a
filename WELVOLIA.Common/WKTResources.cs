//------------------------------------------------------------------------------
//
// MODULE :         WKTResources.cs
//
// DESCRIPTION :    Resources methods
//
//------------------------------------------------------------------------------
using System;
using System.IO;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.CommonA;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Drawing;
using WELVOLIA.Common.Enums;
using WktResource = WELVOLIA.Common.Enums.WktResource;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class WKTResources
  {
    /// <summary>
    /// Reads Offset bytes of RES_DATA starting at byte Start. SQL SUBSTRING counts from 1 and
    /// treats the third argument as a length, so Start = 1 and Offset = 100 yield bytes 1 to 100.
    /// Start = 101 and Offset = 100 yield bytes 101 to 200. A start past the end yields an empty
    /// array. Returns false if no row has the id or if any error is logged.
    /// </summary>
    public static bool Load (Int64 ResourceId, Int32 Start, Int32 Offset, out Byte[] ResourceBytes, SqlTransaction Trx)
    {
      Byte[] _res_data;

      ResourceBytes = null;
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder ();
        _sb.AppendLine ("SELECT   SUBSTRING(RES_DATA, @pStart, @pOffSet) ");
        _sb.AppendLine ("  FROM   WKT_RESOURCES                          ");
        _sb.AppendLine (" WHERE   RES_RESOURCE_ID = @pResourceId         ");
        using (SqlCommand _cmd = new SqlCommand (_sb.ToString (), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add ("@pResourceId", SqlDbType.BigInt).Value = ResourceId;
          _cmd.Parameters.Add ("@pOffSet", SqlDbType.Int).Value = Offset;
          _cmd.Parameters.Add ("@pStart", SqlDbType.Int).Value = Start;
          using (SqlDataReader _dr = _cmd.ExecuteReader ())
          {
            if (_dr.Read ())
            {
              // The explicit SqlBinary-to-byte[] conversion throws when the column is NULL. That
              // exception is caught by the general handler, so a row whose data was never written
              // makes this method return false.
              _res_data = (Byte[])_dr.GetSqlBinary (0);
              ResourceBytes = _res_data;
              return true;
            }
          }
        }
      }
      catch (SqlException _ex)
      {
        Log.Exception (_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    } // Load

    /// <summary>
    /// Returns only the first Offset bytes of the data together with the row's metadata. Length is
    /// the stored RES_LENGTH, not the size of the returned array, so the two differ whenever Offset
    /// is smaller than the resource.
    /// </summary>
    public static bool Load (Int64 ResourceId, Int32 Offset, out String Extension, out Int32 Length, out Byte[] Hash, out Byte[] ResourceBytes, SqlTransaction Trx)
    {
      Byte[] _res_data;
      StringBuilder _sb;

      _sb = new StringBuilder ();
      // The out parameters get these defaults first, so callers see null arrays, an empty
      // extension and zero length whenever the method returns false.
      Hash = null;
      ResourceBytes = null;
      Extension = "";
      Length = 0;
      try
      {
        _sb = new StringBuilder ();
        _sb.AppendLine ("SELECT   SUBSTRING(RES_DATA, 1, @pOffSet) ");
        _sb.AppendLine ("       , RES_LENGTH                       ");
        _sb.AppendLine ("       , RES_EXTENSION                    ");
        _sb.AppendLine ("       , RES_HASH                         ");
        _sb.AppendLine ("  FROM   WKT_RESOURCES                    ");
        _sb.AppendLine (" WHERE   RES_RESOURCE_ID = @pResourceId   ");

        using (SqlCommand _cmd = new SqlCommand (_sb.ToString (), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add ("@pResourceId", SqlDbType.BigInt).Value = ResourceId;
          _cmd.Parameters.Add ("@pOffSet", SqlDbType.Int).Value = Offset;
          using (SqlDataReader _dr = _cmd.ExecuteReader ())
          {
            if (_dr.Read ())
            {

              _res_data = (Byte[])_dr.GetSqlBinary (0);
              ResourceBytes = _res_data;
              Length = _dr.GetInt32 (1);
              // GetString throws on a NULL extension. Save writes NULL there when it clears a
              // resource, and that exception lands in the general handler, which returns false.
              Extension = _dr.GetString (2);
              // This is the SHA-1 that Save computed over the bytes it stored, so it describes the
              // whole resource, not the partial slice in ResourceBytes.
              Hash = (Byte[])_dr.GetSqlBinary (3);

              return true;
            }
          }
        }
      }
      catch (SqlException _ex)
      {
        Log.Exception (_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    } // Load

    /// <summary>
    /// This full-row variant is the one that the Image overload relies on. It fails the same way as
    /// the partial loads on a missing row or NULL columns.
    /// </summary>
    public static bool Load (Int64 ResourceId, out String Extension, out Int32 Length, out Byte[] Hash, out Byte[] ResourceBytes, SqlTransaction Trx)
    {
      Byte[] _res_data;
      StringBuilder _sb;

      _sb = new StringBuilder ();
      Hash = null;
      ResourceBytes = null;
      Extension = "";
      Length = 0;
      try
      {
        _sb = new StringBuilder ();
        _sb.AppendLine ("SELECT   RES_DATA                       ");
        _sb.AppendLine ("       , RES_LENGTH                     ");
        _sb.AppendLine ("       , RES_EXTENSION                  ");
        _sb.AppendLine ("       , RES_HASH                       ");
        _sb.AppendLine ("  FROM   WKT_RESOURCES                  ");
        _sb.AppendLine (" WHERE   RES_RESOURCE_ID = @pResourceId ");

        using (SqlCommand _cmd = new SqlCommand (_sb.ToString (), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add ("@pResourceId", SqlDbType.BigInt).Value = ResourceId;
          using (SqlDataReader _dr = _cmd.ExecuteReader ())
          {
            if (_dr.Read ())
            {

              _res_data = (Byte[])_dr.GetSqlBinary (0);
              ResourceBytes = _res_data;
              Length = _dr.GetInt32 (1);
              Extension = _dr.GetString (2);
              Hash = (Byte[])_dr.GetSqlBinary (3);

              return true;
            }
          }
        }
      }
      catch (SqlException _ex)
      {
        Log.Exception (_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    } // Load

    public static bool Load (Int64 ResourceId, out Image ResourceImage, SqlTransaction Trx)
    {
      String _ext;
      Int32 _len;
      Byte[] _data;
      Byte[] _hash;

      ResourceImage = null;

      // Only the data bytes are used. The extension, length and hash are read and then dropped.
      if (Load (ResourceId, out _ext, out _len, out _hash, out _data, Trx))
      {
        // The stream stays open for the image's lifetime, as GDI+ requires.
        MemoryStream _ms = new MemoryStream (_data);
        {
          // Unlike the database reads, this call is outside any try. Bytes that are not a
          // decodable image make the exception reach the caller instead of producing false.
          ResourceImage = Image.FromStream (_ms);
        }

        return true;
      }

      return false;
    } // Load

    /// <summary>
    /// ResourceId 0 means create a new row, and the generated id is written back through ref. The
    /// insert stores a placeholder with length 0 and NULL data and hash. The real content is then
    /// written by the shared UPDATE below, so hashing and NULL handling live in one place.
    /// </summary>
    public static bool Save (ref Int64 ResourceId, String Extension, Int32 Length, Byte[] ResourceBytes, SqlTransaction Trx)
    {
      try
      {
        if (ResourceId == 0)
        {
          StringBuilder _sb;
          SqlParameter _param_sql_id;

          _sb = new StringBuilder ();
          _sb.AppendLine ("INSERT INTO WKT_RESOURCES ( RES_EXTENSION, RES_LENGTH, RES_DATA, RES_HASH ) ");
          _sb.AppendLine ("                   VALUES ( @pExtension  , @pLength  , @pData  , @pHash   ) ");
          // SCOPE_IDENTITY returns the identity value generated by this INSERT in the current
          // scope, which the output parameter carries back.
          _sb.AppendLine ("                      SET   @ResourceId = SCOPE_IDENTITY()                  ");

          using (SqlCommand _sql_cmd = new SqlCommand (_sb.ToString (), Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add ("@pExtension", SqlDbType.NVarChar).Value = Extension;
            _sql_cmd.Parameters.Add ("@pLength", SqlDbType.Int).Value = 0;
            _sql_cmd.Parameters.Add ("@pData", SqlDbType.Binary).Value = DBNull.Value;
            _sql_cmd.Parameters.Add ("@pHash", SqlDbType.Binary).Value = DBNull.Value;
            _param_sql_id = _sql_cmd.Parameters.Add ("@ResourceId", SqlDbType.BigInt);
            _param_sql_id.Direction = ParameterDirection.Output;

            // ExecuteNonQuery returns the affected row count. Anything but one inserted row is
            // treated as failure, and the caller's id is left at 0.
            if (_sql_cmd.ExecuteNonQuery () != 1)
            {
              return false;
            }

            // The new id is already in the caller's variable here. If the following UPDATE fails,
            // the placeholder row exists inside the transaction, and only rolling back removes it.
            ResourceId = Convert.ToInt64 (_param_sql_id.Value);

            if (ResourceBytes == null)
            {
              // With no bytes to store, the new row keeps the placeholder values: the given
              // extension, length 0, and NULL data and hash.
              return (true);
            }
          }
        }

        // Either the caller's existing id or the one just generated reaches this point. A zero
        // here means there is no row to update.
        if (ResourceId == 0)
        {
          return false;
        }

        using (SqlCommand _sql_cmd = new SqlCommand (
                @" UPDATE   WKT_RESOURCES 
                     SET   RES_EXTENSION   = @pExtension 
                         , RES_LENGTH      = @pLength    
                         , RES_DATA        = @pData      
                         , RES_HASH        = @pHash      
                   WHERE   RES_RESOURCE_ID = @pResourceId",
                Trx.Connection, Trx))
        {
          // Resource Id
          _sql_cmd.Parameters.Add ("@pResourceId", SqlDbType.BigInt).Value = ResourceId;

          // Resource
          if (ResourceBytes == null)
          {
            // When ResourceBytes is null, the update clears the content. Data, hash and extension
            // become NULL, while RES_LENGTH still takes the Length argument as passed.
            _sql_cmd.Parameters.Add ("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
          }
          else
          {
            _sql_cmd.Parameters.Add ("@pData", SqlDbType.VarBinary).Value = ResourceBytes;
          }

          // Length
          _sql_cmd.Parameters.Add ("@pLength", SqlDbType.Int).Value = Length;

          // Hash
          if (ResourceBytes == null)
          {
            _sql_cmd.Parameters.Add ("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }
          else
          {
            // The hash is computed here from the exact bytes being stored, so RES_HASH always
            // matches RES_DATA for rows written by this method. SHA-1 yields 20 bytes.
            using (SHA1 _sha1 = SHA1.Create ())
            {
              _sql_cmd.Parameters.Add ("@pHash", SqlDbType.VarBinary).Value = _sha1.ComputeHash (ResourceBytes);
            }
          }

          // Extension
          if (ResourceBytes == null)
          {
            _sql_cmd.Parameters.Add ("@pExtension", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          else
          {
            _sql_cmd.Parameters.Add ("@pExtension", SqlDbType.NVarChar).Value = Extension;
          }

          // The update must touch exactly one row. An id that does not exist in the table returns
          // false.
          if (_sql_cmd.ExecuteNonQuery () != 1)
          {
            return false;
          }
        }

        return true;
      }

      catch (SqlException _ex)
      {
        Log.Exception (_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    } // Save

    /// <summary>
    /// A null image stores no content. With ResourceId 0 this inserts an empty row with an empty
    /// extension, and otherwise it clears the existing row's data, hash and extension.
    /// </summary>
    public static bool Save (ref Int64 ResourceId, Image ResourceImage, SqlTransaction Trx)
    {
      MemoryStream _ms;
      Int32 _len;
      Byte[] _data;
      String _ext;

      _ext = String.Empty;

      if (ResourceImage == null)
      {
        return Save (ref ResourceId, _ext, 0, null, Trx);
      }
      else
      {
        _ms = new MemoryStream ();
        // Encodes in the image's own format (RawFormat) rather than a fixed one; an in-memory
        // bitmap has no encoder for its format, so it is encoded as BMP, the extension it is
        // stored under.
        ResourceImage.Save (_ms, ResourceImage.RawFormat.Equals (System.Drawing.Imaging.ImageFormat.MemoryBmp) ? System.Drawing.Imaging.ImageFormat.Bmp : ResourceImage.RawFormat);
        // Position after writing is the byte count, and ToArray copies only the bytes written.
        _len = (Int32)_ms.Position;
        // The length passed on equals _data.Length, since both come from the same fully written
        // stream.
        _data = _ms.ToArray ();
        _ext = ImageFormatFileExtensionProvider.GetFileExtensionForImageFormat (ResourceImage);

        return Save (ref ResourceId, _ext, _len, _data, Trx);
      }
    } // Save

    /// <summary>
    /// Deletes the resource only if no row in the given table still references it through the given
    /// column. While a reference exists, it returns true without deleting, so true means "not an
    /// orphan left behind" rather than "row removed".
    /// </summary>
    public static Boolean Delete (long resourceId, WktResource.ResourceTable table, WktResource.ResourceColumn column, SqlTransaction transaction)
    {
      const String _select_str =
          @"SELECT COUNT(@pColumn) 
              FROM @pTable 
             WHERE @pColumn = @pResourceId";

      try
      {
        // Table and column names cannot be SQL parameters, so the enum member names are spliced
        // into the text. Those names must therefore match real table and column names. Only the id
        // travels as a parameter.
        using (SqlCommand _cmd = new SqlCommand (_select_str.Replace ("@pTable", table.ToString ()).Replace ("@pColumn", column.ToString ()), transaction.Connection, transaction))
        {
          _cmd.Parameters.Add ("@pResourceId", SqlDbType.BigInt).Value = resourceId;

          // COUNT comes back from ExecuteScalar as an int, which makes the direct cast valid. For
          // example, a count of 2 keeps the resource, and 0 falls through to the delete.
          if ((Int32)_cmd.ExecuteScalar () > 0)
          {
            return true;
          }

          return Delete (resourceId, transaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    } // Delete

    // PURPOSE: Delete specified resource.
    //          
    //  PARAMS:
    //      - INPUT: 
    //            - ResourceId
    //      - OUTPUT:
    //            - None
    // RETURNS:
    //     - True if the resource was deleted
    //
    //   NOTES:
    public static bool Delete (Int64 ResourceId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder ();
        _sb.AppendLine ("DELETE   FROM WKT_RESOURCES             ");
        _sb.AppendLine (" WHERE   RES_RESOURCE_ID = @pResourceId ");
        using (SqlCommand _cmd = new SqlCommand (_sb.ToString (), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add ("@pResourceId", SqlDbType.BigInt).Value = ResourceId;
          // True only when exactly one row was removed. An id with no row returns false, and so
          // does a logged error.
          if (_cmd.ExecuteNonQuery () == 1)
          {
            return true;
          }
        }
      }
      catch (SqlException _ex)
      {
        Log.Exception (_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    } // Delete

  } // WKTResources Class
} // WELVOLIA.Common

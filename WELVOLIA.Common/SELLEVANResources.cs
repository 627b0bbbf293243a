using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using WELVOLIA.Common;
using System.IO;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Static helpers over the WKT_RESOURCES blob table and the SELLEVAN_IMAGES rows that point into it.
  /// Every method that takes a SqlTransaction runs on that transaction's connection, so the caller
  /// owns commit and rollback.
  /// </summary>
  public static class SELLEVANResources
  {

    //------------------------------------------------------------------------------
    // PURPOSE: Load an Image resource from SELLEVAN_IMAGES as a Image
    //
    //  PARAMS:
    //      - OUTPUT:
    //            Image (convert to System.Drawing.Image), 
    //
    // RETURNS:
    //      - true: Successfully read. 
    //      - false: otherwise.
    public static Boolean Load43(out Image ResourceImage, out Int64 ResourceId, out String ResourceName, Int32 ImageId, SqlTransaction Trx)
    {
      // The out image stays null whenever the lookup returns false, so callers can test the return
      // value alone.
      ResourceImage = null;

      String Extension = String.Empty;
      Int32 Length = 0;
      Byte[] Hash = null;
      Byte[] Data = null;
      // ImageId is matched against CIM_IMAGE_ID, not against the resource id. The bytes reach this
      // method through the SELLEVAN_IMAGES row.
      if (Load(out Extension, out Length, out Hash, out Data, out ResourceId, out ResourceName, ImageId, Trx))
      {
        // The stream stays open for the image's lifetime, as GDI+ requires.
        System.IO.MemoryStream ms = new System.IO.MemoryStream(Data);
        {
          // The bytes are decoded by System.Drawing. Data that is not a picture format it knows
          // throws here, and that exception is not caught in this method.
          ResourceImage = System.Drawing.Image.FromStream(ms);
        }

        return true;
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Load an Image resource from SELLEVAN_IMAGES as a Image
    //
    //  PARAMS:
    //      - OUTPUT:
    //            Image (convert to System.Drawing.Image), 
    //
    // RETURNS:
    //      - true: Successfully read. 
    //      - false: otherwise.

    public static Boolean Load(Int32 ImageId, out Image ResourceImage, out Int64 ResourceId, out String ResourceName, SqlTransaction Trx)
    {
      // Same as Load43 with the parameter order changed. The image stays null when nothing is
      // found.
      ResourceImage = null;

      String Extension = String.Empty;
      Int32 Length = 0;
      Byte[] Hash = null;
      Byte[] Data = null;
      if (Load(out Extension, out Length, out Hash, out Data, out ResourceId, out ResourceName, ImageId, Trx))
      {
        // The stream stays open for the image's lifetime, as GDI+ requires.
        System.IO.MemoryStream ms = new System.IO.MemoryStream(Data);
        {
          ResourceImage = System.Drawing.Image.FromStream(ms);
        }

        return true;
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Load a Video resource as a memory stream
    //
    //  PARAMS:
    //      - OUTPUT:
    //            MemoryStream
    //            Extension
    //
    // RETURNS:
    //      - true: Successfully read. 
    //      - false: otherwise.
    public static Boolean Load(out Int64 ResourceId, out MemoryStream ResourceVideo, out String Extension, out String ResourceName, SqlTransaction Trx)
    {
      // Without an explicit id this overload always reads the SELLEVAN_IMAGES row whose CIM_IMAGE_ID is
      // 1.
      return Load(out ResourceId, out ResourceVideo, out Extension, out  ResourceName, 1, Trx);
    }
    //------------------------------------------------------------------------------
    // PURPOSE: Load a Video resource as a memory stream
    //
    //  PARAMS:
    //      - OUTPUT:
    //            MemoryStream
    //            Extension
    //
    // RETURNS:
    //      - true: Successfully read. 
    //      - false: otherwise.
    public static Boolean Load(out Int64 ResourceId, out MemoryStream ResourceVideo, out String Extension, out String ResourceName, Int64 ResourceImageId, SqlTransaction Trx)
    {
      ResourceVideo = null;

      Int32 Length = 0;
      Byte[] Hash = null;
      Byte[] Data = null;
      // Extension is passed straight through, so the caller gets the stored RES_EXTENSION together
      // with the stream.
      if (Load(out Extension, out Length, out Hash, out Data, out ResourceId, out ResourceName, ResourceImageId, Trx))
      {
        // The stream wraps the loaded array and its position is 0, so the caller can read it
        // straight away.
        ResourceVideo = new MemoryStream(Data);
        return true;
      }

      return false;
    } // Load

    //------------------------------------------------------------------------------
    // PURPOSE: Load a Resource from DB by it's image_id
    //
    //  PARAMS:
    //      - OUTPUT:
    //            MemoryStream
    //            Extension
    //
    // RETURNS:
    //      - true: Successfully read. 
    //      - false: otherwise.
    public static Boolean Load(out String Extension, out Int32 Length, out Byte[] Hash, out Byte[] ResourceBytes, out Int64 ResourceId, out String ResourceName, Int64 ImageId, SqlTransaction Trx)
    {

      String Name;
      // The CIM_NAME value is read and then dropped by this overload.
      return Load(out Extension, out Length, out Hash, out ResourceBytes, out ResourceId, out ResourceName, out Name, ImageId, Trx);
    }

    /// <summary>
    /// Full lookup by SELLEVAN image id. Every out value is reset first, so on false the caller sees
    /// empty strings, zero and null arrays.
    /// </summary>
    public static Boolean Load(out String Extension, out Int32 Length, out Byte[] Hash, out Byte[] ResourceBytes, out Int64 ResourceId, out String ResourceName, out String Name, Int64 ImageId, SqlTransaction Trx)
    {
      Hash = null;
      ResourceBytes = null;
      Extension = "";
      Length = 0;
      ResourceId = 0;
      ResourceName = "";
      Name = "";

      try
      {
        StringBuilder _sql_txt;
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("      SELECT   RES_RESOURCE_ID                                          ");
        _sql_txt.AppendLine("             , RES_DATA                                                 ");
        _sql_txt.AppendLine("             , RES_LENGTH                                               ");
        _sql_txt.AppendLine("             , RES_EXTENSION                                            ");
        _sql_txt.AppendLine("             , RES_HASH                                                 ");
        _sql_txt.AppendLine("             , CIM_RESOURCE_NAME                                        ");
        _sql_txt.AppendLine("             , CIM_NAME                                                 ");
        _sql_txt.AppendLine("        FROM   WKT_RESOURCES                                            ");
        _sql_txt.AppendLine("  INNER JOIN   SELLEVAN_IMAGES                                               ");
        _sql_txt.AppendLine("          ON   CIM_RESOURCE_ID = RES_RESOURCE_ID                        ");
        // The subquery resolves the image id to its resource id. The join then adds the SELLEVAN_IMAGES
        // name columns. Only the first row read is used.
        _sql_txt.AppendLine("       WHERE	 RES_RESOURCE_ID = (SELECT   CIM_RESOURCE_ID              ");
        _sql_txt.AppendLine("                                    FROM   SELLEVAN_IMAGES                   ");
        _sql_txt.AppendLine("                                   WHERE   CIM_IMAGE_ID = @pCimImageId) ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pCimImageId", SqlDbType.BigInt).Value = ImageId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              ResourceId = _reader.GetInt64(0);
              // GetSqlBinary followed by the cast yields a byte array. The getters on these lines
              // throw on NULL columns, and any exception is logged and reported as false.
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
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Load a Resource from DB by it's Resource_id
    //
    //  PARAMS:
    //      - OUTPUT:
    //            MemoryStream
    //            Extension
    //
    // RETURNS:
    //      - true: Successfully read. 
    //      - false: otherwise.
    public static Boolean LoadByResourceId(out String Extension, out Int32 Length, out Byte[] Hash, out Byte[] ResourceBytes, Int64 ResourceId, SqlTransaction Trx)
    {
      Hash = null;
      ResourceBytes = null;
      Extension = "";
      Length = 0;

      try
      {
        StringBuilder _sql_txt;
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("      SELECT   RES_RESOURCE_ID                                          ");
        _sql_txt.AppendLine("             , RES_DATA                                                 ");
        _sql_txt.AppendLine("             , RES_LENGTH                                               ");
        _sql_txt.AppendLine("             , RES_EXTENSION                                            ");
        _sql_txt.AppendLine("             , RES_HASH                                                 ");
        _sql_txt.AppendLine("        FROM   WKT_RESOURCES                                            ");
        _sql_txt.AppendLine("       WHERE	 RES_RESOURCE_ID = @pResourceId                           ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              // This assigns the id back to the by-value parameter, so the caller sees no change
              // to it.
              ResourceId = _reader.GetInt64(0);
              ResourceBytes = (Byte[])_reader.GetSqlBinary(1);
              Length = _reader.GetInt32(2);
              Extension = _reader.GetString(3);
              Hash = (Byte[])_reader.GetSqlBinary(4);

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
    // PURPOSE: Save the Image with it's extension into the database 
    //
    //  PARAMS:
    //      - INPUT:
    //            SELLEVANImage    
    //            ResourceImage      ( ImageTypes.Jpeg, ...)                                         
    //
    // RETURNS:
    //      - true: Successfully saved. 
    //      - false: otherwise.
    public static Boolean Save(ref Int64 ResourceId, Image ResourceImage, SqlTransaction Trx)
    {
      String Extension = String.Empty;

      // If no image to be saved normal save method will take care of it
      if (ResourceImage == null)
      {
        // A null image goes through the byte-level Save with zero length and null data. That saves
        // an empty resource row, or clears the data of an existing one.
        return Save(ref ResourceId, Extension, 0, null, Trx);
      }

      // Convert the image to byte[]
      Byte[] BinaryImageData;
      Int32 Length;
      using (MemoryStream _memory_stream = new MemoryStream())
      {
        // The image is written in its own RawFormat, so a JPEG stays JPEG rather than being
        // re-encoded to another format; an in-memory bitmap has no encoder for its format, so it
        // is encoded as BMP, the extension it is stored under.
        ResourceImage.Save(_memory_stream, ResourceImage.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.MemoryBmp) ? System.Drawing.Imaging.ImageFormat.Bmp : ResourceImage.RawFormat);
        // Length comes from the stream position, and ToArray copies only the bytes written. For
        // example, 1 500 bytes written into a 2 048-byte buffer gives Length 1 500.
        Length = (Int32)_memory_stream.Position;
        BinaryImageData = _memory_stream.ToArray();
      }

      // Save the binary into the DB
      Extension = WELVOLIA.Common.ImageFormatFileExtensionProvider.GetFileExtensionForImageFormat(ResourceImage);

      // The extension is derived from the image format, so it always matches the bytes being
      // stored.
      return Save(ref ResourceId, Extension, Length, BinaryImageData, Trx);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Load the resource has from the DB
    //
    //  PARAMS:
    //      - INPUT:
    //            Hash: Id of the hash stored as in the database with as the result of SHA1
    //
    // RETURNS:
    //      - true: Successfully Found. 
    //      - false: otherwise.
    public static Boolean LoadByHash(Byte[] HashId, out Int64 ResourceId, SqlTransaction Trx)
    {
      // -1 means not found. The recycling path in Save only reuses ids above 0.
      ResourceId = -1;

      try
      {
        String _sql_txt;
        _sql_txt = "";
        _sql_txt += "SELECT   RES_RESOURCE_ID ";
        _sql_txt += "  FROM   WKT_RESOURCES ";
        _sql_txt += " WHERE   RES_HASH = @pHash ";

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt, Trx.Connection, Trx))
        {
          // Hash
          _sql_cmd.Parameters.Add("@pHash", SqlDbType.Binary).Value = HashId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // If several rows share a hash, the first row the server returns wins.
            if (_reader.Read())
            {
              ResourceId = _reader.GetInt64(0);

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
    // PURPOSE: Save the Video with it's extension into the database 
    //
    //  PARAMS:
    //      - INPUT:
    //            SELLEVANImage    
    //            ResourceVideo      ( ImageTypes.Jpeg, ...)                                         
    //
    // RETURNS:
    //      - true: Successfully saved. 
    //      - false: otherwise.
    public static Boolean Save(ref Int64 ResourceId, MemoryStream ResourceVideo, String Extension, SqlTransaction Trx, Boolean Recycle = false)
    {
      // If no Bytes to be saved normal save method will take care of it
      if (ResourceVideo == null)
      {
        return Save(ref ResourceId, Extension, 0, null, Trx);
      }

      // Convert the image to byte[]
      Byte[] BytesData;
      // Length is the stream's logical length, and ToArray copies exactly that many bytes.
      Int32 Length = (int)ResourceVideo.Length;

      BytesData = ResourceVideo.ToArray();
      // Save the binary into the DB

      return Save(ref ResourceId, Extension, Length, BytesData, Trx, Recycle);
    }

    /// <summary>
    /// Replaces the SELLEVAN image SellevanImageId (when non-zero) with a new one pointing at a freshly
    /// stored resource. On success SellevanImageId holds the new image id, so the old id is never
    /// reused.
    /// </summary>
    public static Boolean CreateSellevanImageResource(ref Int64 SellevanImageId, String Extension, Byte[] ImageBytes, SqlTransaction Trx)
    {
      Int64 _resource_id;
      StringBuilder _sql_txt;

      _resource_id = 0;

      _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("                                                                                                                          ");
      _sql_txt.AppendLine("   DECLARE @new_id AS BIGINT                                                                                              ");
      // New image ids start above 10000 and follow the current maximum. For example, an empty
      // table or a maximum of 42 gives 10001, and a maximum of 10005 gives 10006.
      _sql_txt.AppendLine("   SELECT @new_id = (CASE WHEN ISNULL(MAX(CIM_IMAGE_ID), 0) < 10000 THEN 10000 ELSE MAX(CIM_IMAGE_ID) END) + 1 FROM SELLEVAN_IMAGES       ");
      _sql_txt.AppendLine("   INSERT INTO SELLEVAN_IMAGES (CIM_IMAGE_ID, CIM_NAME, CIM_RESOURCE_ID, CIM_EXPECTED_W, CIM_EXPECTED_H, CIM_RESOURCE_NAME)    ");
      _sql_txt.AppendLine("                   VALUES (@new_id  ,                                                                                     ");
      // Name and resource file name are both built from the new id. For id 10001 with extension
      // "png" they are "IMG10001" and "IMG10001.png".
      _sql_txt.AppendLine("                           'IMG' + CAST(@new_id AS NVARCHAR(20)),                                                         ");
      _sql_txt.AppendLine("                           @pResourceId,                                                                                  ");
      _sql_txt.AppendLine("                           0,                                                                                             ");
      _sql_txt.AppendLine("                           0,                                                                                             ");
      _sql_txt.AppendLine("                           'IMG' + CAST(@new_id AS NVARCHAR(20)) + '.' + @pExtension                                      ");
      _sql_txt.AppendLine("                           )                                                                                              ");
      _sql_txt.AppendLine("                                                                                                                          ");
      _sql_txt.AppendLine("     SET   @pSELLEVANId = @new_id                                                                                              ");
      _sql_txt.AppendLine("                                                                                                                          ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
      {
        // The old image and its resource are deleted before the new ones are created, all inside
        // the same transaction. If the delete finds nothing, the whole call fails.
        if (SellevanImageId != 0)
        {
          if (!DeleteSELLEVANImage(SellevanImageId, Trx))
          {
            return false;
          }
        }

        // A ResourceId of 0 forces Save to insert a new resource row rather than update one.
        // ImageBytes must not be null, because its Length is read here.
        if (Save(ref _resource_id, Extension, ImageBytes.Length, ImageBytes, Trx))
        {
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = _resource_id;
          _sql_cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar, 20).Value = Extension;

          SqlParameter _parameter;
          _parameter = _sql_cmd.Parameters.Add("@pSELLEVANId", SqlDbType.BigInt);
          _parameter.Direction = ParameterDirection.Output;

          // The return value is checked against 1 because the INSERT is the only statement in the
          // batch that reports affected rows.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }

          SellevanImageId = Convert.ToInt64(_parameter.Value);

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Deletes the SELLEVAN image row and the resource it points to. It returns true if either statement
    /// affected any rows.
    /// </summary>
    public static bool DeleteSELLEVANImage(Int64 SELLEVANId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sql_txt;
        _sql_txt = new StringBuilder();
        // The resource is deleted first because its id is found through the SELLEVAN_IMAGES row, which
        // is removed in the next statement.
        _sql_txt.AppendLine("  DELETE   FROM WKT_RESOURCES                                                                       ");
        _sql_txt.AppendLine("   WHERE   RES_RESOURCE_ID IN (SELECT CIM_RESOURCE_ID FROM SELLEVAN_IMAGES WHERE CIM_IMAGE_ID = @pSELLEVANId) ");
        _sql_txt.AppendLine("                                                                                                    ");
        _sql_txt.AppendLine("  DELETE   FROM SELLEVAN_IMAGES                                                                          ");
        _sql_txt.AppendLine("   WHERE   CIM_IMAGE_ID =  @pSELLEVANId                                                                  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pSELLEVANId", SqlDbType.BigInt).Value = SELLEVANId;

          if (_sql_cmd.ExecuteNonQuery() != 0)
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
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Save the image resource with it's extension into the database 
    //
    //  PARAMS:
    //      - INPUT:
    //            SELLEVANImage    
    //            ImageBytes      ( ImageTypes.Jpeg, ...)                                         
    //
    // RETURNS:
    //      - true: Successfully saved. 
    //      - false: otherwise.
    public static Boolean Save(ref Int64 ResourceId, String Extension, Int32 Length, Byte[] ResourceBytes, SqlTransaction Trx, Boolean Recycle = false)
    {
      Int64 _resource_id;

      _resource_id = 0;

      try
      {
        // Check id this resource already exists if true return it's id
        if (Recycle)
        {
          Byte[] HasBytes;
          using (var _sha = new SHA1CryptoServiceProvider())
          {
            // With Recycle set, ResourceBytes must not be null. ComputeHash throws on null, and
            // that exception is logged and returned as false.
            HasBytes = _sha.ComputeHash(ResourceBytes);
          }

          LoadByHash(HasBytes, out _resource_id, Trx);
        }

        // A hash match returns the existing id at once and writes nothing, even when the caller
        // passed a non-zero ResourceId.
        if (_resource_id > 0)
        {
          ResourceId = _resource_id;
          return true;
        }

        if (ResourceId == 0)
        {
          StringBuilder _sql_txt;
          _sql_txt = new StringBuilder();
          // The insert creates only a placeholder: length 0 and NULL data and hash. The UPDATE
          // below fills in the real values, so both paths end in the same write.
          _sql_txt.AppendLine("  INSERT INTO WKT_RESOURCES ( RES_EXTENSION, RES_LENGTH, RES_DATA, RES_HASH ) ");
          _sql_txt.AppendLine("                     VALUES ( @pExtension  , @pLength  , @pData  , @pHash   ) ");
          // SCOPE_IDENTITY returns the identity generated inside this batch, so inserts from other
          // sessions or triggers cannot leak in.
          _sql_txt.AppendLine("     SET   @ResourceId = SCOPE_IDENTITY()                                     ");
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
          {

            _sql_cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = Extension;

            _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = 0;

            _sql_cmd.Parameters.Add("@pData", SqlDbType.Binary).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.Binary).Value = DBNull.Value;

            SqlParameter _parameter;
            _parameter = _sql_cmd.Parameters.Add("@ResourceId", SqlDbType.BigInt);
            _parameter.Direction = ParameterDirection.Output;

            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              return false;
            }
            ResourceId = Convert.ToInt64(_parameter.Value);

            // When no resource bytes were entered, exit.
            if (ResourceBytes == null)
            {
              // A new row with no bytes is done at this point. It keeps the extension and a length
              // of 0.
              return true;
            }
          }
        }

        // Reaching here with id 0 means the insert produced no usable identity, and updating row 0
        // would match nothing.
        if (ResourceId == 0)
        {
          return false;
        }

        StringBuilder _sql_txt1;
        _sql_txt1 = new StringBuilder();
        _sql_txt1.AppendLine("  UPDATE WKT_RESOURCES SET   RES_EXTENSION        = @pExtension   ");
        _sql_txt1.AppendLine("                           , RES_LENGTH           = @pLength      ");
        _sql_txt1.AppendLine("                           , RES_DATA             = @pData        ");
        _sql_txt1.AppendLine("                           , RES_HASH             = @pHash        ");
        _sql_txt1.AppendLine("                     WHERE   RES_RESOURCE_ID      = @pResourceId  ");
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt1.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;

          if (ResourceBytes == null)
          {
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DBNull.Value;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = ResourceBytes;
          }

          _sql_cmd.Parameters.Add("@pLength", SqlDbType.Int).Value = Length;

          if (ResourceBytes == null)
          {
            _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = DBNull.Value;
          }
          else
          {
            using (var _sha = new SHA1CryptoServiceProvider())
            {
              // The hash is recomputed from the bytes actually stored, so later LoadByHash calls
              // can find this row for recycling.
              _sql_cmd.Parameters.Add("@pHash", SqlDbType.VarBinary).Value = _sha.ComputeHash(ResourceBytes);
            }
          }

          if (ResourceBytes == null)
          {
            // Clearing the data also clears the extension, even if the caller passed one in.
            _sql_cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pExtension", SqlDbType.NVarChar).Value = Extension;
          }

          // The result is false when the id does not exist and the UPDATE matched no row.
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
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Delete a resource from the database 
    //
    //  PARAMS:
    //      - INPUT:
    //            SELLEVANImage    
    //            Resource Id                                         
    //
    // RETURNS:
    //      - true: Successfully deleted. 
    //      - false: otherwise.
    public static Boolean Delete(Int64 ResourceId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sql_txt;
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("  DELETE   FROM WKT_RESOURCES             ");
        _sql_txt.AppendLine("   WHERE   RES_RESOURCE_ID = @pResourceId ");
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {

          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;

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
    }

    #region Assets
    // PURPOSE: Add a resource to the database indicating its downloaded by a certain terminal
    //          so we can track down when a gaming terminal has a new content to download.
    //
    //  PARAMS:
    //      - INPUT:
    //            TerminalId
    //            ResourceId                     
    //
    // RETURNS:
    //      - true: Successfully inserted. 
    //      - false: otherwise.
    public static Boolean AddResourceDownload(Int32 TerminalId, Int64 ResourceId)
    {
      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          if (AddResourceDownload(TerminalId, ResourceId, _trx.SqlTransaction))
          {
            return _trx.Commit();
          }
        }
      }
      catch (System.Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    public static Boolean AddResourceDownload(Int32 TerminalId, Int64 ResourceId, SqlTransaction SqlTrx)
    {
      try
      {
        // When resource restriction is off, downloads are not tracked and the call reports success
        // without writing anything.
        if (!WELVOLIA.CommonA.Misc.IsResourcesResourceRestricted())
        {
          return true;
        }

        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO SELLEVAN_RESOURCES_BY_TERMINAL (LRBT_TERMINAL_ID, LRBT_RESOURCE_ID) ");
        _sb.AppendLine("                                VALUES (    @pTerminalId,     @pResourceId) ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = ResourceId;

          // A failed insert, for example on an existing terminal/resource pair, is caught and
          // returned as false.
          return (_sql_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (System.Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    // PURPOSE: Deletes all the download records of the resource related to a package.
    //
    //  PARAMS:
    //      - INPUT: WPKId
    //
    // RETURNS:
    //      - true: Successfully deleted. 
    //      - false: otherwise.
    public static Boolean ResetAllWPKPackagesDownload(Int32 WPKId)
    {
      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          if (ResetAllWPKPackagesDownload(WPKId, _trx.SqlTransaction))
          {
            return _trx.Commit();
          }
        }
      }
      catch (System.Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    public static Boolean ResetAllWPKPackagesDownload(Int32 WPKId, SqlTransaction SqlTrx)
    {
      return ResetAllResourcesDownloadInternal(WPKId, SqlTrx);
    }

    // PURPOSE: Resets all the resources so the new update is sent again (after any marketing
    //          change)
    //
    // RETURNS:
    //      - true: Successfully deleted. 
    //      - false: otherwise.
    public static Boolean ResetAllResourcesDownload()
    {
      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          if (ResetAllResourcesDownload(_trx.SqlTransaction))
          {
            return _trx.Commit();
          }
        }
      }
      catch (System.Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }


    public static Boolean ResetAllResourcesDownload(SqlTransaction SqlTrx)
    {
      return ResetAllResourcesDownloadInternal(0, SqlTrx);
    }

    /// <summary>
    /// A WPKId of 0 or below drops the WHERE clause and clears the whole table. Only positive ids
    /// filter by package.
    /// </summary>
    private static Boolean ResetAllResourcesDownloadInternal(Int32 WPKId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("DELETE   FROM   SELLEVAN_RESOURCES_BY_TERMINAL               ");
        if (WPKId > 0)
        {
          // The subquery must return at most one LP_RESOURCE_ID for the package. More than one row
          // makes SQL Server throw, and the method returns false.
          _sb.AppendLine(" WHERE   LRBT_RESOURCE_ID = ( SELECT  LP_RESOURCE_ID    ");
          _sb.AppendLine("                                FROM  SELLEVAN_PACKAGE       ");
          _sb.AppendLine("                               WHERE  LP_WPK_ID = @pId) ");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          if (WPKId > 0)
          {
            _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = WPKId;
          }

          // The affected row count is ignored. Having nothing to delete still counts as success.
          _sql_cmd.ExecuteNonQuery();
          return true;
        }
      }
      catch (System.Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }
    #endregion

    #region Custom NLS Values

    public static Boolean UpdateCustomNLS()
    {
      return UpdateCustomNLS(null, null);
    }

    /// <summary>
    /// Runs SP_NLS_Update. A null or negative AppId or LangId leaves that parameter out, so the
    /// procedure's own default applies.
    /// </summary>
    public static Boolean UpdateCustomNLS(XMLApp? AppId, LanguageIdentifier? LangId)
    {
      String _sb_str;

      _sb_str = "SP_NLS_Update";

      using (DB_TRX _trx = new DB_TRX())
      {
        try
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb_str, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _sql_cmd.CommandType = CommandType.StoredProcedure;
            if (AppId != null && AppId >= 0)
            {
              _sql_cmd.Parameters.Add("@pAppId", SqlDbType.Int).Value = (int)AppId;
            }
            if (LangId != null && LangId >= 0)
            {
              _sql_cmd.Parameters.Add("@pLangId", SqlDbType.Int).Value = (int)LangId;
            }
            _sql_cmd.ExecuteNonQuery();
          }
        }
        catch (Exception _ex)
        {
          // Errors are only logged. The transaction is still committed and the method always
          // returns true.
          Log.Exception(_ex);
        }

        _trx.Commit();
      }

      return true;
    }
    #endregion

    #region NLS Resources
    /// <summary>
    /// Gets all NLS Key Values for a specific language Id 
    /// </summary>
    /// <param name="lang_id">Language id see <see cref="LanguageIdentifier"/> for more details</param>
    /// <returns></returns>
    public static Dictionary<string, string> GetNLS_Resources(int lang_id)
    {
      Dictionary<string, string> _resource_values;

      _resource_values = new Dictionary<string, string>();

      try
      {
        StringBuilder _sb_qry;

        _sb_qry = new StringBuilder();

        _sb_qry.AppendLine("     SELECT     NLS_KEY,                                                               ");
        _sb_qry.AppendLine("                NLS_VALUE                                                              ");
        _sb_qry.AppendLine("       FROM     NLS_VALUES                                                             ");
        _sb_qry.AppendLine(" INNER JOIN     NLS_APP_LANGUAGE ON  NLS_VALUES.NLS_ID = NLS_APP_LANGUAGE.NLS_ID       ");
        // The language filter sits in the join condition. For an inner join this is the same as
        // filtering in WHERE.
        _sb_qry.AppendLine("        AND     NLS_LANG_ID  = @pLangId                                                ");

        using (DB_TRX _trx = new DB_TRX())
        using (SqlCommand _sql_cmd = new SqlCommand(_sb_qry.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pLangId", SqlDbType.Int).Value = lang_id;

          using (SqlDataReader _sql_rd = _sql_cmd.ExecuteReader())
          {
            while (_sql_rd.Read())
            {
              if (_sql_rd.IsDBNull(0) || _sql_rd.IsDBNull(1))
              {
                continue;
              }
              // Dictionary.Add throws on a repeated key. The catch then ends the read, and later
              // rows are lost.
              _resource_values.Add(_sql_rd.GetString(0), _sql_rd.GetString(1));
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _resource_values;
    }
    #endregion

  } // SELLEVANResources

}

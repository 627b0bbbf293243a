/*
 * Stores document lists in the DOCUMENTS table, one packed list per row in DOC_DATA, produced by
 * DocumentList.ConvertToBinary and read back by CreateFromBinary. Rows are addressed by
 * DOC_DOCUMENT_ID or by DOC_TYPE, where the type-based methods take the row with the highest id.
 * Saving by type finds or creates that row and then updates it. All commands run on the caller's
 * transaction, so the caller decides on commit or rollback. Failures are logged and reported as
 * false rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
 
namespace WELVOLIA.CommonA
{
  public static class TableDocuments
  {
    /// <summary>
    /// With DocumentId 0, a new row holding only DOC_TYPE is inserted, and its identity is returned
    /// through the ref parameter. A null or empty DocList then ends there, leaving DOC_DATA unset.
    /// Otherwise the row with that id gets the type, a fresh modification time and the packed list.
    /// </summary>
    public static Boolean Save(ref Int64 DocumentId, DOCUMENT_TYPE DocumentType, DocumentList DocList, SqlTransaction Trx)
    {
      Misc.WriteLog(String.Format("Documents.Save - BEGIN"), Log.Type.Message);

      try
      {
        SqlParameter _outputParam;

        if (DocumentId == 0)
        {
          StringBuilder _sb = new StringBuilder();

          _sb.AppendLine("INSERT INTO DOCUMENTS ( DOC_TYPE ) ");
          _sb.AppendLine("               VALUES ( @pDocumentType   ) ");
          _sb.AppendLine("                  SET   @DocumentId = SCOPE_IDENTITY() ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;

            _outputParam = _cmd.Parameters.Add("@DocumentId", SqlDbType.BigInt);
            _outputParam.Direction = ParameterDirection.Output;

            // The trailing SET statement affects no rows, so a successful insert reports exactly
            // 1.
            if (_cmd.ExecuteNonQuery() != 1)
            {
              Misc.WriteLog(String.Format("Documents.Save - END - ERROR INSERT   DOCUMENTS"), Log.Type.Message);

              return false;
            }
            DocumentId = Convert.ToInt64(_outputParam.Value);

            if (DocList == null)
            {
              Misc.WriteLog(String.Format("Documents.Save - END - DocList NULL   OK"), Log.Type.Message);
              return true;
            }

            if (DocList.Count == 0)
            {
              Misc.WriteLog(String.Format("Documents.Save - END - DocList == 0    OK"), Log.Type.Message);
              return true;
            }
          }
        }


        if (DocumentId == 0)
        {
          Misc.WriteLog(String.Format("Documents.Save - END - DocumentId == 0   ERROR"), Log.Type.Message);

          return false;
        }

        using (SqlCommand _cmd = new SqlCommand("", Trx.Connection, Trx))
        {
          _cmd.CommandText = "UPDATE   DOCUMENTS " +
                             "   SET   DOC_TYPE        = @pDocumentType " +
                             "       , DOC_MODIFIED    = GETDATE() " +
                             "       , DOC_DATA        = @pData " +
                             " WHERE   DOC_DOCUMENT_ID = @pDocumentId ";

          _cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;
          _cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value   = DocList.ConvertToBinary();
          _cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = DocumentId;

          // Zero rows means no row has this id, which is reported as false.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Misc.WriteLog(String.Format("Documents.Save - END - ERROR UPDATE DOCUMENTS"), Log.Type.Message);

            return false;
          }

          Misc.WriteLog(String.Format("Documents.Save - END - OK"), Log.Type.Message);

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

      Misc.WriteLog(String.Format("Documents.Save - END - ERROR"), Log.Type.Message);

      return false;

    } // Save

    /// <summary>
    /// Works on the most recent row of the given type, the highest DOC_DOCUMENT_ID. For example,
    /// with rows 5 and 9 of that type, row 9 is updated. When no row exists, one is first created
    /// through the id-based Save with a null list.
    /// </summary>
    public static Boolean Save(DOCUMENT_TYPE DocumentType, DocumentList DocList, SqlTransaction Trx)
    {
      Object _obj;
      Int64 _document_id = 0;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("", Trx.Connection, Trx))
        {
          _cmd.CommandText = "SELECT TOP 1   DOC_DOCUMENT_ID " +
                             "        FROM   DOCUMENTS " +
                             "       WHERE   DOC_TYPE = @pDocumentType " +
                             "    ORDER BY   DOC_DOCUMENT_ID DESC ";

          _cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;

          _obj = _cmd.ExecuteScalar();
          if (_obj == null)
          {
            if (!Save(ref _document_id, DocumentType, null, Trx))
            {
              return false;
            }
          }
          else
          {
            _document_id = Convert.ToInt64(_obj);
          }

          // A null or empty list leaves the found or newly created row's data untouched and still
          // counts as success.
          if (DocList == null)
          {
            return true;
          }

          if (DocList.Count == 0)
          {
            return true;
          }
        }

        return Save(ref _document_id, DocumentType, DocList, Trx);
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
    /// docList starts as an empty list and documentType as 0, so both out values are set even when
    /// no row matches or an error is logged.
    /// </summary>
    public static Boolean Load(Int64 documentId, out DOCUMENT_TYPE documentType, out DocumentList docList, SqlTransaction trx)
    {
      StringBuilder _sql_txt;

      documentType = 0 ;
      docList = new DocumentList();

      try
      {
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine(" SELECT DOC_TYPE, DOC_DATA ");
        _sql_txt.AppendLine("   FROM DOCUMENTS ");
        _sql_txt.AppendLine("  WHERE DOC_DOCUMENT_ID = @pDocumentId ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), trx.Connection, trx))
        {
          _cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = documentId;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              documentType = (DOCUMENT_TYPE)_reader.GetInt32(0);
              // The explicit SqlBinary to byte[] conversion throws on a NULL DOC_DATA, such as a
              // row created without documents. That exception is caught below, and the method
              // returns false.
              docList = DocumentList.CreateFromBinary((byte[])_reader.GetSqlBinary(1));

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
    /// Writes the stored DOC_DATA bytes as they are, meaning the serialized packed list rather than
    /// individual documents. Without ORDER BY, which row is chosen among several of the same type
    /// is left to the server. A NULL or missing value gives false. Only SqlException is caught, so
    /// file write errors reach the caller.
    /// </summary>
    public static Boolean SaveFileFromDatabase(Int32 DocumentType, String FileName, SqlTransaction Trx)
    {
      Misc.WriteLog(String.Format("Documents.Load - BEGIN"), Log.Type.Message);

      try
      {
        Byte[] _buffer;
        using (SqlCommand _db_cmd = new SqlCommand("SELECT TOP 1 DOC_DATA FROM DOCUMENTS WHERE DOC_TYPE = @pDocumentType", Trx.Connection, Trx))
        {
          _db_cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;
          _buffer = _db_cmd.ExecuteScalar() as Byte[];
        }
        if (_buffer == null)
        {
          Misc.WriteLog(string.Format("Documents.Load - END - FALSE"), Log.Type.Message);

          return false;
        }
        System.IO.File.WriteAllBytes(FileName, _buffer);

        Misc.WriteLog(string.Format("Documents.Load - END - TRUE"), Log.Type.Message);

        return true;

      }
      catch (SqlException _sql_ex)
      {
        Log.Exception(_sql_ex);
      }

      Misc.WriteLog(string.Format("Documents.Load - END - FALSE"), Log.Type.Message);

      return false;
    } // SaveFileFromDatabase

    /// <summary>
    /// Loads the packed list from the highest-id row of the type. With no such row it returns false
    /// and an empty DocList.
    /// </summary>
    public static Boolean Load(DOCUMENT_TYPE DocumentType, out DocumentList DocList, SqlTransaction Trx)
    {
      DocList = new DocumentList();

      Misc.WriteLog(String.Format("Documents.Load - BEGIN"), Log.Type.Message);

      try
      {
        using (SqlCommand _cmd = new SqlCommand("", Trx.Connection, Trx))
        {
          _cmd.CommandText = "SELECT TOP 1   DOC_DATA  " +
                             "        FROM   DOCUMENTS " +
                             "       WHERE   DOC_TYPE = @pDocumentType " +
                             "    ORDER BY   DOC_DOCUMENT_ID DESC ";

          _cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              DocList = DocumentList.CreateFromBinary((Byte[])_sql_reader.GetSqlBinary(0));

              Misc.WriteLog(string.Format("Documents.Load - END - TRUE"), Log.Type.Message);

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

      Misc.WriteLog(string.Format("Documents.Load - END - FALSE"), Log.Type.Message);

      return false;
    } // Load

    /// <summary>
    /// Returns true only when exactly one row was removed; an id that doesn't exist gives false.
    /// </summary>
    public static Boolean Delete(Int64 DocumentId, SqlTransaction Trx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand("", Trx.Connection, Trx))
        {
          _cmd.CommandText = "DELETE   FROM DOCUMENTS" +
                             " WHERE   DOC_DOCUMENT_ID = @pDocumentId";

          _cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = DocumentId;

          if (_cmd.ExecuteNonQuery() == 1)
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
  } // TableDocuments
}

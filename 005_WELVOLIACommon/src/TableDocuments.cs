/*
 * Keeps DocumentList blobs in DOCUMENTS rows that are keyed by an identity DOC_DOCUMENT_ID and
 * tagged with a DOCUMENT_TYPE. Saving by type reuses the newest row of that type, meaning the one
 * with the highest id. If there is none, it first creates an empty row through the id-based Save
 * with id 0, then writes the data through that same Save. Loading by type reads that same newest
 * row, so saving and loading by type address one row per type. Every method runs on the caller's
 * transaction and returns false after logging any exception.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Text;

namespace WELVOLIA.Common
{
  public static class TableDocuments
  {
    public static Boolean Save(DOCUMENT_TYPE DocumentType, DocumentList DocList, SqlTransaction Trx)
    {
      Object _max_id;
      Int64 _document_id;

      _document_id = 0;

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        // TOP 1 with a descending ORDER BY picks the highest id of this type. Older rows of the
        // same type are left untouched.
        _sb.AppendLine(" SELECT   TOP 1 DOC_DOCUMENT_ID ");
        _sb.AppendLine("   FROM   DOCUMENTS ");
        _sb.AppendLine("  WHERE   DOC_TYPE = @pDocumentType ");
        _sb.AppendLine("ORDER BY   DOC_DOCUMENT_ID DESC ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;
          // ExecuteScalar returns null when no row matches, and that is the case that creates a
          // new row.
          _max_id = _sql_cmd.ExecuteScalar();

          if (_max_id == null)
          {
            // No existe, se inserta
            if (!Save(ref _document_id, DocumentType, null, Trx))
            {
              return false;
            }
          }
          else
          {
            _document_id = Convert.ToInt64(_max_id);
          }

          // DocList can be null
          // If we don't want to update the content, we return true. Internally the DocList is already null.
          if (null == DocList)
          {
            // A null or empty DocList still ensures that a row exists for the type. An existing
            // row keeps its current DOC_DATA and is not cleared.
            return true;
          }

          // The DocList can be empty
          // If we don't have any doc in the list, 
          // we don't update the content, we return true.
          // Internally the DocList is already empty.
          if (0 == DocList.Count)
          {
            return true;
          }
        }

        // _document_id is non-zero here, so the id-based Save skips its INSERT and goes straight
        // to the UPDATE.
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
    }

    /// <summary>
    /// A DocumentId of 0 means "insert first", and the new identity is written back through the ref
    /// parameter. A non-zero id updates that row's type and data.
    /// </summary>
    public static Boolean Save(ref Int64 DocumentId, DOCUMENT_TYPE DocumentType, DocumentList DocList, SqlTransaction Trx)
    {
      SqlParameter _parameter_out;

      Misc.WriteLog("Documents.Save - BEGIN", Log.Type.Message);

      try
      {
        if (DocumentId == 0)
        {
          using (SqlCommand _sql_cmd = new SqlCommand(

                               ""
                               + "INSERT INTO DOCUMENTS ( DOC_TYPE ) "
                               + "               VALUES ( @pDocumentType   ) "
                               + "                  SET   @DocumentId = SCOPE_IDENTITY() "
                             , Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;

            _parameter_out = _sql_cmd.Parameters.Add("@DocumentId", SqlDbType.BigInt);
            _parameter_out.Direction = ParameterDirection.Output;

            // The SET assignment adds no row count, so a successful INSERT returns 1.
            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              Misc.WriteLog("Documents.Save - END - ERROR INSERT   DOCUMENTS", Log.Type.Message);

              return false;
            }

            // The output parameter carries SCOPE_IDENTITY(), which is the identity generated by
            // this INSERT.
            DocumentId = Convert.ToInt64(_parameter_out.Value);

            // A new row inserted with a null or empty list keeps its DOC_DATA unset, and the
            // method returns true.
            if (DocList == null)
            {
              Misc.WriteLog("Documents.Save - END - DocList NULL   OK", Log.Type.Message);

              return true;
            }

            if (DocList.Count == 0)
            {
              Misc.WriteLog("Documents.Save - END - DocList == 0    OK", Log.Type.Message);

              return true;
            }
          }
        }

        // Reached with an id supplied by the caller or with one just generated. An id of 0 here
        // means the insert produced no usable identity.
        if (DocumentId == 0)
        {
          Misc.WriteLog("Documents.Save - END - DocumentId == 0   ERROR", Log.Type.Message);

          return false;
        }

        using (SqlCommand _sql_cmd = new SqlCommand(

                             ""
                             + "UPDATE DOCUMENTS SET   DOC_TYPE        = @pDocumentType "
                             + "                     , DOC_MODIFIED    = GETDATE() "
                             + "                     , DOC_DATA        = @pData "
                             + "               WHERE   DOC_DOCUMENT_ID = @pDocumentId "
                           , Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;
          // A non-zero id with a null DocList throws here. The exception is logged and false is
          // returned.
          _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DocList.ConvertToBinary();
          _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = DocumentId;

          // If no row has this id, the UPDATE affects 0 rows and the method returns false. The ref
          // id is left unchanged.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Misc.WriteLog("Documents.Save - END - ERROR UPDATE DOCUMENTS", Log.Type.Message);

            return false;
          }

          Misc.WriteLog("Documents.Save - END - OK", Log.Type.Message);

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

      Misc.WriteLog("Documents.Save - END - ERROR", Log.Type.Message);

      return false;
    } // Save

    /// <summary>
    /// Load a DocumentList and its DocumentType from a specified document id
    /// </summary>
    /// <param name="trx"></param>
    /// <returns></returns>
    public static Boolean Load(Int64 documentId, out DOCUMENT_TYPE documentType, out DocumentList docList, SqlTransaction trx)
    {
      documentType = 0;
      docList = new DocumentList();

      try
      {
        using (SqlCommand _sql_command = new SqlCommand(
                              ""
                              + " SELECT DOC_TYPE, DOC_DATA "
                              + "   FROM DOCUMENTS "
                              + "  WHERE DOC_DOCUMENT_ID = @pDocumentId "
                              , trx.Connection, trx))
        {
          _sql_command.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = documentId;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              // GetInt32 requires DOC_TYPE to be an int column, and the value is cast to
              // DOCUMENT_TYPE without a range check.
              documentType = (DOCUMENT_TYPE)_sql_reader.GetInt32(0);
              // A NULL DOC_DATA throws at this conversion, so Load returns false with documentType
              // already set and docList still empty.
              docList = DocumentList.CreateFromBinary((Byte[])_sql_reader.GetSqlBinary(1));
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
    /// Load a DocumentList from a specified DocumentType
    /// </summary>
    /// <param name="DocumentType"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean Load(DOCUMENT_TYPE DocumentType, out DocumentList DocList, SqlTransaction Trx)
    {
      DocList = new DocumentList();

      Misc.WriteLog("Documents.Load - BEGIN", Log.Type.Message);
      try
      {
        // Reads the same newest row of the type that Save by type writes to.
        using (SqlCommand _sql_command = new SqlCommand(

                              ""
                              + "SELECT TOP 1   DOC_DATA  "
                              + "        FROM   DOCUMENTS "
                              + "       WHERE   DOC_TYPE = @pDocumentType "
                              + "    ORDER BY   DOC_DOCUMENT_ID DESC "
                              , Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;
          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              DocList = DocumentList.CreateFromBinary((Byte[])_sql_reader.GetSqlBinary(0));
              Misc.WriteLog("Documents.Load - END - TRUE", Log.Type.Message);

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
      Misc.WriteLog("Documents.Load - END - FALSE", Log.Type.Message);

      return false;
    } // Load

    /// <summary>
    /// Delete the entry identified by DocumentId
    /// </summary>
    /// <param name="DocumentId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean Delete(Int64 DocumentId, SqlTransaction Trx)
    {
      try
      {
        using (SqlCommand _command = new SqlCommand(

                               ""
                             + "DELETE   FROM DOCUMENTS"
                             + " WHERE   DOC_DOCUMENT_ID = @pDocumentId"
                           , Trx.Connection
                           , Trx))
        {
          _command.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = DocumentId;

          // Returns true only when exactly one row was deleted. An id with no row returns false.
          if (_command.ExecuteNonQuery() == 1)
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

  } // TableDocuments
}

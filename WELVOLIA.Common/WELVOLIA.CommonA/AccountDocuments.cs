// AccountDocuments: the scanned documents of an account (AD_DATA of ACCOUNT_DOCUMENTS, a
// compressed DocumentList) and whether the customer signed the reception agreement.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.CommonA
{
  public static class AccountDocuments
  {
    // Document types the cashier documents handle apart from the identification types. No number
    // is given by the code, so they are numbered in order.
    public enum DocumentType
    {
      RECEPTION_AGREEMENT_CASHIER_TEXT = 0,
    } // DocumentType

    /// <summary>
    /// Create or replace specified AccountId content
    /// </summary>
    public static Boolean Save(Int64 AccountId, WELVOLIA.Common.DocumentList DocList, SqlTransaction Trx)
    {
      DocumentList _doc_list;

      try
      {
        // Non-positive ids are refused before touching the database.
        if (AccountId <= 0)
        {
          return false;
        }

        if (null == DocList)
        {
          return false;
        }

        // A plain list of documents (the holder and beneficiary ones gathered by the caller) is
        // saved in the compressed form of DocumentList.
        _doc_list = DocList as DocumentList;
        if (_doc_list == null)
        {
          _doc_list = new DocumentList();
          _doc_list.AddRange(DocList);
        }

        StringBuilder _sql_txt;

        _sql_txt = new StringBuilder();

        _sql_txt.AppendLine("SET NOCOUNT ON");
        _sql_txt.AppendLine("IF NOT EXISTS (SELECT AD_ACCOUNT_ID FROM ACCOUNT_DOCUMENTS WHERE AD_ACCOUNT_ID = @pAccountId)");
        _sql_txt.AppendLine("   BEGIN");
        _sql_txt.AppendLine("      INSERT INTO ACCOUNT_DOCUMENTS ( AD_ACCOUNT_ID ) ");
        _sql_txt.AppendLine("                             VALUES ( @pAccountId ) ");
        _sql_txt.AppendLine("   END");
        _sql_txt.AppendLine("SET NOCOUNT OFF");

        _sql_txt.AppendLine("UPDATE ACCOUNT_DOCUMENTS SET   AD_MODIFIED    = GETDATE() ");
        _sql_txt.AppendLine("                             , AD_DATA        = @pData ");
        _sql_txt.AppendLine("                       WHERE   AD_ACCOUNT_ID  = @pAccountId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pData", SqlDbType.Binary).Value = _doc_list.ConvertToBinary();

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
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
    /// Loads a DocumentList of specified AccountId
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="DocList"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean Load(Int64 AccountId, out DocumentList DocList, SqlTransaction Trx)
    {
      DocList = new DocumentList();
      StringBuilder _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("SELECT   AD_DATA  ");
        _sb.AppendLine("  FROM   ACCOUNT_DOCUMENTS ");
        _sb.AppendLine(" WHERE   AD_ACCOUNT_ID = @pAccountId ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              // A NULL AD_DATA makes the cast throw, which is logged and returns false.
              DocList = DocumentList.CreateFromBinary((Byte[])_sql_reader.GetSqlBinary(0));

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
    /// Deletes a DocumentList of specified AccountId
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="Trx"></param>

    /// <summary>
    /// True when the customer record of the account holds an agreement detail
    /// (CUSTOMER_RECORD_DETAILS of type ENUM_TYPE_DETAIL_AGREEMENT).
    /// </summary>
    public static Boolean HasReceptionAgreement(Int64 AccountId, SqlTransaction Trx)
    {
      StringBuilder _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("SELECT   COUNT(1) ");
        _sb.AppendLine("  FROM   CUSTOMER_RECORD_DETAILS ");
        _sb.AppendLine(" INNER   JOIN CUSTOMER_RECORDS ON CUR_RECORD_ID = CURD_RECORD_ID ");
        _sb.AppendLine(" WHERE   CUR_CUSTOMER_ID = @pAccountId ");
        _sb.AppendLine("   AND   CURD_TYPE       = @pType ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_command.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_AGREEMENT;

          return (Int32)_sql_command.ExecuteScalar() > 0;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // HasReceptionAgreement
  } // AccountDocuments
}

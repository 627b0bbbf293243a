/*
 * Looks up customer-to-account pairs and the documents stored for an account, with each call
 * opening its own DB_TRX. CustomerAccount is a plain holder for one customer id and one account
 * id. GetCustomerAccounts fills a list from FU_CustomerAccounts. GetExistingAccountDocuments fills
 * a map from document type to text, taken from CUSTOMER_RECORD_DETAILS through one of two query
 * shapes. Both methods always hand back a non-null collection, log any exception and report it
 * only through a false return.
 */
using System;
using System.Collections.Generic;
using Bralavia.Drawings.Application.Enums;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class CustomerAccount
  {
    public long CustomerId { get; set; }
    public long AccountId { get; set; }

    public CustomerAccount() { }

    public CustomerAccount(long customerId, long accountId)
    {
      this.CustomerId = customerId;
      this.AccountId = accountId;
    }
  }

  public static class CustomerAccounts
  {
    #region Public Methods 

    /// <summary>
    /// Get a List of CustomerAccount steered by the any of both of the Ids
    /// </summary>
    public static Boolean GetCustomerAccounts(Nullable<Int64> CustomerId, Nullable<Int64> AccountId, Int32 OnlyActive, Nullable<Int64> CountRows, out List<CustomerAccount> Result)
    {
      Result = new List<CustomerAccount>();

      try
      {
        StringBuilder _sql_str = new StringBuilder();

        _sql_str.AppendLine("SELECT");

        // CountRows is formatted into the SQL text instead of being bound, and as an Int64 it
        // renders only as digits with an optional sign, so 5 gives "TOP 5". Without it every
        // matching row is returned.
        if (CountRows.HasValue)
        {
          _sql_str.AppendLine(String.Format("    TOP {0}", CountRows));
        }

        _sql_str.AppendLine("    CustomerId,AccountId");
        _sql_str.AppendLine("    FROM   FU_CustomerAccounts (@pCustomerId, @pAccountId, @pOnlyActive)   ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // A null id is sent as DBNull, so the function receives SQL NULL for that argument.
            _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId == null ? (object)DBNull.Value : CustomerId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId == null ? (object)DBNull.Value : AccountId;
            _cmd.Parameters.Add("@pOnlyActive", SqlDbType.Int).Value = OnlyActive;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                // Columns are read by position, so the select list must stay in the order
                // CustomerId, AccountId.
                Result.Add(new CustomerAccount(_reader.GetInt64(0), _reader.GetInt64(1)));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        // Rows added before the failure stay in Result, so on false the list may be partial.
        return false;
      }
      return true;
    } // GetCustomerAccounts

    /// <summary>
    /// Get the existing documents for a given account
    /// </summary>
    public static Boolean GetExistingAccountDocuments(Int64 AccountId, Boolean IsReception, out Dictionary<int, string> ExistingDocuments)
    {
      ExistingDocuments = new Dictionary<int, string>();

      try
      {
        StringBuilder _sql_str = new StringBuilder();

        // The first query is used only when extended document support is on and the caller is not
        // reception. IsReception true always takes the type-based query.
        if (WELVOLIA.CommonA.Misc.IsDocumentExtendedSupportEnabled() && !IsReception)
        {
          // Get the type from curd_data
          _sql_str.AppendLine(" SELECT     CAST(SUBSTRING(CURD_DATA, CHARINDEX('<type>', CURD_DATA)  ");
          // The type is the integer between <type> and </type> in CURD_DATA. For "<type>12</type>"
          // the start is 1 + 6 = 7 and the length is 9 - 1 - 6 = 2, which gives "12", cast to 12.
          _sql_str.AppendLine("            + LEN('<type>'), CHARINDEX('</type>', CURD_DATA) -        ");
          _sql_str.AppendLine("            CHARINDEX('<type>', CURD_DATA) - LEN('<type>')) AS INT),  ");
          _sql_str.AppendLine("            CURD_DOCUMENT_NUMBER                                      ");
          _sql_str.AppendLine(" FROM       CUSTOMER_ACCOUNTS                                         ");
          _sql_str.AppendLine(" INNER JOIN CUSTOMER_RECORDS ON CUR_CUSTOMER_ID = CA_CUSTOMER_ID      ");
          _sql_str.AppendLine(" INNER JOIN CUSTOMER_RECORD_DETAILS ON CURD_RECORD_ID = CUR_RECORD_ID ");
          _sql_str.AppendLine(" WHERE      CA_ACCOUNT_ID = @pAccountId                               ");
          // In this branch only detail rows of type 501 are read, and the value kept is their
          // document number, not CURD_DATA.
          _sql_str.AppendLine(" AND        CURD_TYPE = 501                                           ");
          _sql_str.AppendLine(" AND        CURD_DELETED = 0                                          ");
        }
        else
        {
          // Get the type from curd_type
          _sql_str.AppendLine(" SELECT     distinct (CURD_TYPE - 6000) AS CURD_TYPE, CURD_DATA       ");
          // Here the type comes from CURD_TYPE offset by 6000, so CURD_TYPE 6003 yields key 3 with
          // its CURD_DATA as the value. DISTINCT drops only rows that repeat both type and data.
          _sql_str.AppendLine(" FROM       CUSTOMER_ACCOUNTS                                         ");
          _sql_str.AppendLine(" INNER JOIN CUSTOMER_RECORDS ON CUR_CUSTOMER_ID = CA_CUSTOMER_ID      ");
          _sql_str.AppendLine(" INNER JOIN CUSTOMER_RECORD_DETAILS ON CURD_RECORD_ID = CUR_RECORD_ID ");
          _sql_str.AppendLine(" WHERE      CA_ACCOUNT_ID = @pAccountId                               ");
          _sql_str.AppendLine(" AND        CURD_TYPE > 6000                                          ");
          _sql_str.AppendLine(" AND        CURD_DELETED = 0                                          ");
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                // A type can appear twice, for example the same type with two different numbers.
                // Only the first row read for each type is kept.
                if (!ExistingDocuments.ContainsKey(_reader.GetInt32(0)))
                {
                  // GetString throws on a NULL second column, and the method then returns false
                  // with whatever entries were already added.
                  ExistingDocuments.Add(_reader.GetInt32(0), _reader.GetString(1));
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
      return true;
    } // GetExistingAccountDocuments

    #endregion

  }
}

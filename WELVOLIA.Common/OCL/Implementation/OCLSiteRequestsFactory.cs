/*
 * Builds typed site requests from DATACENTER_SITE_REQUESTS rows read in GetNextPending's column
 * order, choosing the class by the DSR_TYPE value. Two types produce objects, two recognized types
 * yield null, and any other type throws. When building throws InvalidOperationException, the row
 * is deleted on the caller's transaction, and that transaction is committed before rethrowing. A
 * helper joins dictionary keys into a comma-separated string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;

namespace WELVOLIA.Common.OCL.Implementation
{
  public static class OCLSiteRequestsFactory
  {
    #region Constantes

    /// <summary>
    /// Ordinal positions that must match the SELECT column order in
    /// OCLSiteRequestsRepository.GetNextPending; change both together.
    /// </summary>
    private const Int32 SQL_COLUMN_REQUEST_ID = 0;
    private const Int32 SQL_COLUMN_TRANSACTION_SEQUENCE= 1;
    private const Int32 SQL_COLUMN_ACCOUNT_ID = 2;
    private const Int32 SQL_COLUMN_CREATED = 3;
    private const Int32 SQL_COLUMN_LAST_UPDATED = 4;
    private const Int32 SQL_COLUMN_OCR_TYPE = 5;
    private const Int32 SQL_COLUMN_OCR_STATUS = 6;
    private const Int32 SQL_COLUMN_OCR_DETAILS = 7;
    private const Int32 SQL_COLUMN_OCR_PRIORITY = 8;
    private const Int32 SQL_COLUMN_OCR_REMAINING_TRIES = 9;

    #endregion

    public static IOCLSiteRequests CreateRequestFromDataRow(DataRow RequestDr, SqlTransaction SqlTrx)
    {
      IOCLSiteRequests _request = null;

      try
      {
        // The type column is read as Int16 and cast to the enum.
        switch ((OCLSiteRequest_Type)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_TYPE]))
        {
          case OCLSiteRequest_Type.ACCOUNT_ACTIVATION:
            // Arguments follow the base constructor order of id, sequence and account. A NULL
            // details column becomes an empty string through DBNull's ToString, so no
            // deserialization runs.
            _request = ((IOCLSiteRequests)new OCLSiteRequest_Activation(Convert.ToInt64(RequestDr[SQL_COLUMN_REQUEST_ID]),
                                                                             Convert.ToInt64(RequestDr[SQL_COLUMN_TRANSACTION_SEQUENCE]),
                                                                             Convert.ToInt64(RequestDr[SQL_COLUMN_ACCOUNT_ID]),
                                                                                  (OCLSiteRequest_Type)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_TYPE]),
                                                                                  (OCLSiteRequest_Status)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_STATUS]),
                                                                                  Convert.ToDateTime(RequestDr[SQL_COLUMN_CREATED]),
                                                                                  Convert.ToDateTime(RequestDr[SQL_COLUMN_LAST_UPDATED]),
                                                                                  (OCLSiteRequest_Priority)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_PRIORITY]),
                                                                                  Convert.ToInt32(RequestDr[SQL_COLUMN_OCR_REMAINING_TRIES]),
                                                                                  RequestDr[SQL_COLUMN_OCR_DETAILS].ToString()));
            break;

          case OCLSiteRequest_Type.ACCOUNT_UPDATE_PIN:
            // Arguments are passed as id, account, then sequence; keep them in step with
            // OCLSiteRequest_UpdatePin's constructor.
            _request = ((IOCLSiteRequests)new OCLSiteRequest_UpdatePin(Convert.ToInt64(RequestDr[SQL_COLUMN_REQUEST_ID]),
                                                                                  Convert.ToInt64(RequestDr[SQL_COLUMN_ACCOUNT_ID]),
                                                                                  Convert.ToInt64(RequestDr[SQL_COLUMN_TRANSACTION_SEQUENCE]),
                                                                                  (OCLSiteRequest_Type)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_TYPE]),
                                                                                  (OCLSiteRequest_Status)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_STATUS]),
                                                                                  Convert.ToDateTime(RequestDr[SQL_COLUMN_CREATED]),
                                                                                  Convert.ToDateTime(RequestDr[SQL_COLUMN_LAST_UPDATED]),
                                                                                  (OCLSiteRequest_Priority)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_PRIORITY]),
                                                                                  Convert.ToInt32(RequestDr[SQL_COLUMN_OCR_REMAINING_TRIES]),
                                                                                  RequestDr[SQL_COLUMN_OCR_DETAILS].ToString()));
            break;

          // No object is built for this type or ACCOUNT_LOCK, so null is returned and
          // GetNextPending adds that null to its list.
          case OCLSiteRequest_Type.ACCOUNT_UPDATE_PERSONAL_DATA:
            break;

          case OCLSiteRequest_Type.ACCOUNT_LOCK:
            break;

          // Unknown types reach the general catch below, where they are logged and rethrown
          // without deleting the row.
          default:
            throw new Exception(String.Format("CreateRequestFromDataRow. Type not implemented. Type: {0}. DataRow: {1}", RequestDr[SQL_COLUMN_OCR_TYPE], RequestDr.ToString()));
        }

        return _request;

      }
      catch (System.InvalidOperationException _ex) // Error desirializando
      {
        // XmlSerializer reports malformed XML as InvalidOperationException. Deleting the row stops
        // it from being fetched again; if the delete affects no row, nothing is committed and the
        // exception still propagates.
        OCLSiteRequestsRepository rep = new OCLSiteRequestsRepository();
        // The caller rolls its transaction back when this throws: the delete is committed here.
        if (rep.DB_DeleteRequestById(Convert.ToInt64(RequestDr[SQL_COLUMN_REQUEST_ID]), SqlTrx))
        {
          SqlTrx.Commit();
        }
        Bralavia.Logger.Log.Exception(_ex);
        throw;
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
        throw;
      }
    }

    /// <summary>
    /// Joins the keys in dictionary enumeration order and ignores the values. For example, {5:1,
    /// 9:2} gives "5,9", and an empty dictionary gives an empty string.
    /// </summary>
    public static String ConvertKeysToString(Dictionary<Int64, Int64> _dict_accounts)
    {
      String _str = String.Empty;

      foreach (KeyValuePair<Int64, Int64> _key in _dict_accounts)
      {
        if (!String.IsNullOrEmpty(_str))
        {
          _str += ",";
        }

        _str += _key.Key.ToString();
      }

      return _str;
    }

  }
}

// CustomerPreferencesBusinessLogic: reads one customer preference of the catalog
// (CUSTOMER_PREFERENCES_CATALOG) by its id or by its catalog option, in the caller's transaction.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Dtos;
using Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Interfaces;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences
{
  /// <summary>
  /// The two public lookups differ only in the key column they hand to ReadOne, which builds the
  /// query, reads at most one row and maps it.
  /// </summary>
  public class CustomerPreferencesBusinessLogic : ICustomerPreferencesBusinessLogic
  {
    /// <summary>
    /// Errors go through the static Log.Exception; this field is only stored.
    /// </summary>
    private readonly ILogger m_logger;

    public CustomerPreferencesBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CustomerPreferencesBusinessLogic

    public ResponseDto<CustomerPreferencesDto> GetById(Int64 CustomerPreferencesId, SqlTransaction Trx)
    {
      return ReadOne("CPC_ID", CustomerPreferencesId, Trx);
    } // GetById

    public ResponseDto<CustomerPreferencesDto> GetByCatalogOptionId(Int64 CatalogOptionId, SqlTransaction Trx)
    {
      return ReadOne("CPC_CATALOG_OPTION_ID", CatalogOptionId, Trx);
    } // GetByCatalogOptionId

    // The preference whose KeyColumn (CPC_ID or CPC_CATALOG_OPTION_ID) is KeyValue; not found fails.
    private ResponseDto<CustomerPreferencesDto> ReadOne(String KeyColumn, Int64 KeyValue, SqlTransaction Trx)
    {
      ResponseDto<CustomerPreferencesDto> _response;
      StringBuilder _sb;

      _response = new ResponseDto<CustomerPreferencesDto>();
      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CPC_ID                      ");
      _sb.AppendLine("       , CPC_CATALOG_ITEM_GROUP_ID   ");
      _sb.AppendLine("       , CPC_CATALOG_OPTION_ID       ");
      _sb.AppendLine("       , CPC_NAME                    ");
      _sb.AppendLine("       , CPC_AVAILABLE_IN            ");
      _sb.AppendLine("       , CPC_MANDATORY               ");
      _sb.AppendLine("       , CPC_STATUS                  ");
      _sb.AppendLine("       , CPC_DESCRIPTION             ");
      _sb.AppendLine("       , CPC_LAST_UPDATE             ");
      _sb.AppendLine("  FROM   CUSTOMER_PREFERENCES_CATALOG ");
      // KeyColumn is placed in the SQL text, so it takes only the two fixed column names given by
      // GetById and GetByCatalogOptionId. The key value goes through @pKey.
      _sb.AppendLine(" WHERE   " + KeyColumn + " = @pKey     ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pKey", SqlDbType.BigInt).Value = KeyValue;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // With no row, the method returns a message naming the column and value; Success stays
            // unset and DataOut stays null.
            if (!_reader.Read())
            {
              _response.Message = String.Format("Customer preference {0} = {1} not found.", KeyColumn, KeyValue);

              return _response;
            }
            // Only the first row is read. Id is not checked for NULL, while the other columns fall
            // back to defaults. Example: CPC_AVAILABLE_IN 2 becomes (PREF_CUSTOMER_AVAILABLE_IN)2
            // with no check that the enum names it.
            _response.DataOut = new CustomerPreferencesDto
            {
              Id = Convert.ToInt64(_reader[0]),
              CatalogItemGroupId = _reader.IsDBNull(1) ? 0 : Convert.ToInt64(_reader[1]),
              CatalogOptionId = _reader.IsDBNull(2) ? 0 : Convert.ToInt64(_reader[2]),
              Name = _reader.IsDBNull(3) ? String.Empty : Convert.ToString(_reader[3]),
              AvailableIn = _reader.IsDBNull(4) ? PREF_CUSTOMER_AVAILABLE_IN.NONE : (PREF_CUSTOMER_AVAILABLE_IN)Convert.ToInt32(_reader[4]),
              IsMandatory = !_reader.IsDBNull(5) && Convert.ToBoolean(_reader[5]),
              Status = !_reader.IsDBNull(6) && Convert.ToBoolean(_reader[6]),
              Description = _reader.IsDBNull(7) ? String.Empty : Convert.ToString(_reader[7]),
              LastUpdate = _reader.IsDBNull(8) ? DateTime.MinValue : Convert.ToDateTime(_reader[8]),
            };
          }
        }
        // Success is set only after DataOut has been filled.
        _response.Success = true;
      }
      catch (Exception _ex)
      {
        // The exception is logged and its message returned without setting Success.
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // ReadOne
  } // CustomerPreferencesBusinessLogic
}

/*
 * Reads the account-movement configuration from the SP_AccountMovementsProperties stored
 * procedure, passing the country ISO code from general parameters, and maps each result row to a
 * DTO. Exceptions are not caught here; the business layer logs them and returns an empty list.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.AccountMovements.Interface;
using Bralavia.Database;

namespace WELVOLIA.Common.AccountMovements
{
  public class AccountMovementDao : IAccountMovementDao
  {
    public List<AccountMovementConfigurationDto> GetAccountMovementConfiguration()
    {
      List<AccountMovementConfigurationDto> _lst = new List<AccountMovementConfigurationDto>();

      using (DB_TRX _sql_tx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand("SP_AccountMovementsProperties", _sql_tx.SqlTransaction.Connection, _sql_tx.SqlTransaction))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;
          _sql_cmd.Parameters.Add("@pIsoCode", SqlDbType.VarChar).Value = GeneralParam.GetString("RegionalOptions", "CountryISOCode2", "MX");

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // Rows are added in the order the procedure returns them, and the business layer keeps
            // that order when it inserts scanned-document rows.
            while (_reader.Read())
            {
              // MovementTypeCreate, MovementTypeUpdate, ParamaterName and GroupDescription are
              // cast directly, so a NULL in any of them throws InvalidCastException. The other
              // columns map NULL to null, and a NULL Visible becomes false.
              _lst.Add(new AccountMovementConfigurationDto {
                MovementTypeCreate = (int)_reader["MovementTypeCreate"],
                MovementTypeUpdate = (int)_reader["MovementTypeUpdate"],
                Nls = _reader["Nls"] == System.DBNull.Value ? null : (string)_reader["Nls"],
                NlsConcat = _reader["NlsConcat"] == System.DBNull.Value ? null : (string)_reader["NlsConcat"],
                ParamaterName = (string)_reader["ParamaterName"],
                Visible = _reader["Visible"] != System.DBNull.Value && (bool)_reader["Visible"],
                GroupDescription = (string)_reader["GroupDescription"],
                DocumentId = _reader["DocumentId"] != System.DBNull.Value ? (int?)_reader["DocumentId"] : null,
                StaticName = _reader["StaticName"] == System.DBNull.Value ? null : (string)_reader["StaticName"],
                CashierControlName = _reader["CashierControlName"] == System.DBNull.Value ? null : (string)_reader["CashierControlName"],
                GuiControlName = _reader["GUIControlName"] == System.DBNull.Value ? null : (string)_reader["GUIControlName"],
              });
            }
          }
        }
      }

      return _lst;
    }
  }
}

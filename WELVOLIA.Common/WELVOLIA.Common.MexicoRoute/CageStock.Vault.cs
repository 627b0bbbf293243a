using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;
using Cages = Bralavia.Constants.Legacy.Cages;

// CageStock, part for the multicage callers (Cage.cs, NEW_COLLECTION_GUI.cage.cs): the stock statement with the
// cage vault the caller works in, and the vault a cage screen works in now.
namespace WELVOLIA.Common.MexicoRoute
{
  public partial class CageStock
  {
    //------------------------------------------------------------------------------
    // PURPOSE : The insert or update statement of the cage stock, for a cage vault.
    //           The first commit's CAGE_STOCK and CHIPS_STOCK name no vault column (CGS_VAULT_ID stands in
    //           CAGE_SESSIONS only), so the stock the statement moves is the one of all vaults.
    //
    public static String GetSqlCommandUpdateCageStock(Boolean FeatureChips_IsCurrencyExchangeTypeChips, Decimal CurDem, Cages.CageOperationType OperationType, Boolean IsCancellMovement, Int32 CageVaultId)
    {
      return GetSqlCommandUpdateCageStock(FeatureChips_IsCurrencyExchangeTypeChips, CurDem, OperationType, IsCancellMovement);
    } // GetSqlCommandUpdateCageStock

    //------------------------------------------------------------------------------
    // PURPOSE : The vault a cage screen works in: its own vault, or the default vault (CAGE_VAULT.CGVA_DEFAULT)
    //           when it has none, as Cage.GetVaultIdByUserId falls back for a user with no vault.
    //           0 when there is no default vault or the read fails.
    //
    public static Int32 GetCurrentVaultId(Int32 CageVaultId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Object _obj;

      if (CageVaultId > 0)
      {
        return CageVaultId;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   TOP 1 ISNULL(CGVA_ID, 0) AS CGVA_ID ");
        _sb.AppendLine("  FROM   CAGE_VAULT                          ");
        _sb.AppendLine(" WHERE   CGVA_DEFAULT = @pDefault            ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pDefault", SqlDbType.Bit).Value = true;
          _obj = _sql_cmd.ExecuteScalar();

          if (_obj != null && _obj != DBNull.Value)
          {
            return Convert.ToInt32(_obj);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return 0;
    } // GetCurrentVaultId
  } // CageStock
}

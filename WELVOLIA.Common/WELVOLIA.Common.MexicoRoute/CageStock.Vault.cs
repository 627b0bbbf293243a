using System;
using System.Data.SqlClient;
using Cages = Bralavia.Constants.Legacy.Cages;

// CageStock, part for the multicage callers (Cage.cs, NEW_COLLECTION_GUI.cage.cs): the stock statement with the
// cage vault the caller works in, and the vault a cage screen works in now.
namespace WELVOLIA.Common.MexicoRoute
{
  public partial class CageStock
  {
    //------------------------------------------------------------------------------
    // PURPOSE : The insert or update statement of the cage stock, for a cage vault.
    //           The library's CAGE_STOCK and CHIPS_STOCK SQL names no vault column (CGS_VAULT_ID stands in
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
      return CageVaultId > 0 ? CageVaultId : Cage.GetDefaultVaultId(SqlTrx);
    } // GetCurrentVaultId
  } // CageStock
}

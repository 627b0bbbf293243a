// CustomerPreferencesDto: one customer preference of the catalog (CUSTOMER_PREFERENCES_CATALOG).
using System;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Dtos
{
  /// <summary>
  /// Filled by CustomerPreferencesBusinessLogic.ReadOne. Nullable columns become 0, String.Empty,
  /// NONE or false there.
  /// </summary>
  public class CustomerPreferencesDto
  {
    public Int64 Id { get; set; }
    public Int64 CatalogItemGroupId { get; set; }
    public Int64 CatalogOptionId { get; set; }
    public String Name { get; set; }
    public PREF_CUSTOMER_AVAILABLE_IN AvailableIn { get; set; }
    public Boolean IsMandatory { get; set; }
    public Boolean Status { get; set; }
    public String Description { get; set; }
    /// <summary>
    /// DateTime.MinValue when CPC_LAST_UPDATE is NULL.
    /// </summary>
    public DateTime LastUpdate { get; set; }
  } // CustomerPreferencesDto
}

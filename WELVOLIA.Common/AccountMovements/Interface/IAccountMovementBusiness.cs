using System.Collections.Generic;

namespace WELVOLIA.Common.AccountMovements.Interface
{
  /// <summary>
  /// Business access to account-field configuration.
  /// </summary>
  public interface IAccountMovementBusiness
  {
    /// <summary>
    /// Obtains the account movement configuration. When the includeScannedDocuments is true, all Documents configuration
    /// are duplicated for ScannedDocuments (this logic is applied in the presentation level)
    /// </summary>
    /// <param name="includeScannedDocuments"></param>
    /// <returns></returns>
    List<AccountMovementConfigurationDto> GetAccountMovementConfiguration(bool includeScannedDocuments);
  }
}

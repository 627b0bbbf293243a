// CustomerScannedOwner: whose scanned document a customer document is; Account is the account holder,
// numbered as ACCOUNT_SCANNED_OWNER.HOLDER.
namespace WELVOLIA.Common
{
  public enum CustomerScannedOwner
  {
    Account = 1
  } // CustomerScannedOwner
}

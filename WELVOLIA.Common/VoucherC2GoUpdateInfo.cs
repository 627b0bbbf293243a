/*
 * Update-info voucher input with no members beyond VoucherC2goBase.
 */
namespace WELVOLIA.Common
{
  public class VoucherC2GoUpdateInfo : VoucherC2goBase
  {
  }
}

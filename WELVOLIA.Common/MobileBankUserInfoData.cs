// The user and mobile bank card data of a cashier user.
using System;

namespace WELVOLIA.Common
{
  public class MobileBankUserInfoData
  {
    // Properties
    public Int32 UserId { get; set; }
    public String UserName { get; set; }
    public String UserHolderName { get; set; }
    public Int64 MobileBankId { get; set; }
    public String MobileBankHolderName { get; set; }
    public String MobileInternalTrackData { get; set; }
    public String MobileExternalTrackData { get; set; }
    public Boolean MobileBlocked { get; set; }
    public String MobilePin { get; set; }
    public Boolean IsVirtualCard { get; set; }
  } // MobileBankUserInfoData
}

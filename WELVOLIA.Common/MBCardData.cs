// A mobile bank card: the members its callers use.
using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Plain data holder for one mobile cashier card; fields are public and no default is set.
  /// </summary>
  public class MBCardData
  {
    public Int64 CardId;
    public String HolderName;
    public Boolean Blocked;
    public String TrackData;
    public String Pin;
    public Int32 UserId;                        // Id of the mobile bank user.
    public Boolean IsVirtualCard;
  } // MBCardData
}

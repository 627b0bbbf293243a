/*
 * Holds the text for one bucket voucher: account lines, bucket name, the initial, increment and
 * final values as strings, and details. The constructor only copies its arguments, and AccountInfo
 * comes first in its parameters.
 */
using System;

namespace WELVOLIA.Common
{
  public class BucketVoucher
  {
    public String BucketName { get; set; }
    public String Initial { get; set; }
    public String Increment { get; set; }
    public String Final { get; set; }
    public String[] AccountInfo { get; set; }
    public String Details { get; set; }

    public BucketVoucher(String[] AccountInfo, String BucketName, String Initial, String Increment, String Final, String Details)
    {
      this.BucketName = BucketName;
      this.Initial = Initial;
      this.Increment = Increment;
      this.Final = Final;
      this.AccountInfo = AccountInfo;
      this.Details = Details;
    }
  }
}

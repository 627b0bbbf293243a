/*
 * Holds a voucher preview's HTML together with its named decimal amounts.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class VoucherPrintPreview
  {
    public string HTML;

    public Dictionary<string, decimal> Fields;
  }

}

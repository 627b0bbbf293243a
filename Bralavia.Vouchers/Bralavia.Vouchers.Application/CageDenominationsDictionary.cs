using System.Collections.Generic;
using Bralavia.Vouchers.Application.Structs;

namespace Bralavia.Vouchers.Application
{
  // Cage amounts of a voucher by currency and kind (key), with the denominations of each.
  public class CageDenominationsDictionary : Dictionary<CommonDefinitions.CageDenominationKey, CommonDefinitions.CageDenominationsItem>
  {
  } // CageDenominationsDictionary
}

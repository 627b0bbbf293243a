/*
 * Pairs a currency type with one denomination item; it is the element type of
 * CashierSessionTransferInfo.DenominationDetail.
 */
using Bralavia.Common;
using Bralavia.CommonExtended;
using WELVOLIA.Common.CashDeskDraws.TITA;
using WELVOLIA.Common.Domain.General;
using WELVOLIA.Common.Utilities.Extensions;

namespace WELVOLIA.Common.Domain.DTO
{
  public class CurrencyDenomination
  {
    public CurrencyIsoType Currency { get; set; }
    public DenominationItem Denomination { get; set; }
  }
}

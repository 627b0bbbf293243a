using System;
using System.Data;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: card data, as the voucher code fills and reads it.
  public class CardData
  {
    public long AccountId { get; set; }
    public String[] CardHolderInfo { get; set; }
    public string CountriesString { get; set; }
    public bool HasStates { get; set; }
    public string IdentificationName { get; set; }
    public string NationalitiesString { get; set; }
    public string OccupationsDescriptionString { get; set; }
    public PlayerTrackingData PlayerTracking { get; set; }
    public DataTable States { get; set; }
  } // CardData
}

namespace Bralavia.Vouchers.Application
{
  // Voucher model: venue info, as the voucher code fills and reads it.
  public class VenueInfo
  {
    public string ExternalVenueId { get; set; }
    public string FullName { get; set; }
    public int Id { get; set; }
    public string ShortName { get; set; }
  } // VenueInfo
}

// EnumVenueStatus: the value of the general param Site.Venue.Enabled.
namespace Bralavia.Constants.Legacy
{
  public enum EnumVenueStatus
  {
    Disabled = 0,
    Enabled = 1
  } // EnumVenueStatus
}

/*
 * Classifies events; None is zero, so unset fields default to it.
 */
namespace WELVOLIA.Common.Enums
{
  public enum EventClassType
  {
    None,
    VenueTransfer,
    Production
  }
}

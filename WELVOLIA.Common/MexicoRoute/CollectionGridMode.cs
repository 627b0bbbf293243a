/*
 * Three collection grid modes; OPEN and PENDING share their values with MCGridStatus.
 */
namespace WELVOLIA.Common.MexicoRoute
{
  public enum CollectionGridMode
  {
    OPEN = 0,
    PENDING = 1,
    COLLECTED = 2
  }
}

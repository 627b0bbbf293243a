// Status of the cancel order of a money collection (CCSH_STATUS); the cage GUI sets it, no member is named in these libraries.
namespace Bralavia.Constants.Legacy
{
  public enum CollectionCancelOrderStatus
  {
  } // CollectionCancelOrderStatus
}

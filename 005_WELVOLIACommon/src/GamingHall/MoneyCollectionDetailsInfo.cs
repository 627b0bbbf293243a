/*
 * Property bag that pairs one collection id with a face value, the expected and collected amounts,
 * and a cage currency type.
 */
namespace WELVOLIA.Common.GamingHall
{
  public class MoneyCollectionDetailsInfo
  {
    public long CollectionId { get; set; }
    public decimal Face { get; set; }
    public decimal Expected { get; set; }
    public decimal Collected { get; set; }
    public CageCurrencyType CageCurrencyType { get; set; }
  }
}

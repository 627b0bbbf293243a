/*
 * Data holder for one detail row of a money collection, keyed by collection id and currency type,
 * with its face, expected and collected amounts.
 */
using System;
using Bralavia.Enums;

namespace WELVOLIA.Common.GamingHall
{
  public class MoneyCollectionDetailsInfo
  {
    #region "Properties"

    public Int64 CollectionId { get; set; }
    public CageCurrencyType CageCurrencyType { get; set; }
    public Decimal Face { get; set; }
    public Decimal Expected { get; set; }
    public Decimal Collected { get; set; }


    #endregion

  }
}

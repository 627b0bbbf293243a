/*
 * Plain data carrier for one money collection detail row, pairing a Face value with its Expected
 * and Collected amounts.
 */
using System;
using Bralavia.Enums;

namespace WELVOLIA.Common.MexicoRoute
{
  public class MoneyCollectionDetailsInfo
  {
    #region Properties

    public Int64 CollectionId { get; set; }
    public decimal Face { get; set; }
    public decimal Expected { get; set; }
    public decimal Collected { get; set; }
    public CageCurrencyType CageCurrencyType { get; set; }

    #endregion
  }
}

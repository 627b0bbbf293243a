// GamingDayProcessRequestDto: the gaming day whose buckets are to be processed, with the exchange and movement writers to use.
using System;
using System.Data;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.BucketGamingDayService.Dto
{
  /// <summary>
  /// Carries the dates and cashier sessions of a gaming-day run together with delegates the bucket
  /// code calls back. Each delegate takes an IDbTransaction, so its work runs in the transaction it
  /// is handed.
  /// </summary>
  public class GamingDayProcessRequestDto
  {
    public DateTime ToDate { get; set; }
    public DateTime TodayOpening { get; set; }
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput1 { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput2GetById { get; set; }
    /// <summary>
    /// Takes a Currency, two strings and a transaction, and gives back a Currency.
    /// </summary>
    public System.Func<Currency, String, String, IDbTransaction, Currency> GetExchange { get; set; }
    /// <summary>
    /// Both movement writers report their outcome as a Boolean.
    /// </summary>
    public System.Func<CreateMovementAccountDto, IDbTransaction, Boolean> CreateMovementAccount { get; set; }
    public System.Func<CreateMovementCashierDto, IDbTransaction, Boolean> CreateMovementCashier { get; set; }
  } // GamingDayProcessRequestDto
}

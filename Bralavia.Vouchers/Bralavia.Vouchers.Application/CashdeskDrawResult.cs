/*
 * Holds the outcome of one cash desk draw and has no logic of its own. Every member is a settable
 * auto-property, so unset lists and nested objects are null, and nothing checks that the flags
 * match the amounts.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: cashdesk draw result, as the voucher code fills and reads it.
  public class CashdeskDrawResult
  {
    /// <summary>
    /// Null until set, as is WinningCombination; the class never compares the two lists.
    /// </summary>
    public List<Int32> BetNumbers { get; set; }
    public Bralavia.Vouchers.Application.CashdeskDrawOutCashPrizeMode CashPrizeMode { get; set; }
    /// <summary>
    /// DateTime.MinValue until set.
    /// </summary>
    public DateTime DateDraw { get; set; }
    public long DrawId { get; set; }
    public bool IsCashPrize { get; set; }
    public bool IsWinner { get; set; }
    public Currency NrAwarded { get; set; }
    public decimal ParticipationAmount { get; set; }
    public Bralavia.Constants.Legacy.CashDeskDraw.PrizeType PrizeType { get; set; }
    public Currency ReAwarded { get; set; }
    public Currency ReGross { get; set; }
    public Currency UnrTax1 { get; set; }
    public Currency UnrTax2 { get; set; }
    public Currency UnrTax3 { get; set; }
    public Currency UreTax1 { get; set; }
    public Currency UreTax2 { get; set; }
    public Currency UreTax3 { get; set; }
    public List<Int32> WinningCombination { get; set; }
  } // CashdeskDrawResult
}

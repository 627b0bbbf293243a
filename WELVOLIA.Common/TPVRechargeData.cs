/*
 * Plain data holder with no logic: seven settable properties for an operation, account, amount,
 * status, date, authorization code and last card number.
 */
using System;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class TPVRechargeData
  {
    public Int64 OperationId { get; set; }
    public Int64 AccountId { get; set; }
    public decimal Amount { get; set; }
    public TPVRechargesStatus Status { get; set; }
    public DateTime Date { get; set; }
    public Int64 AuthCode { get; set; }
    public Int16 CreditCardLastNumber { get; set; }
  }
}

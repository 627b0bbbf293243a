/*
 * Carries the input for one credit line operation: the action, the account and amounts it moves,
 * and a list of field changes, each later written as its own credit line movement with old and new
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.BucketServices.BusinessLogic;
using Bralavia.Logger;
using Bralavia.Constants.Legacy.CreditLines;

namespace WELVOLIA.Common.CreditLines
{
  public class CreditLineActions
  {
    public ActionType Action { get; set; }
    public List<CreditLineAction> Actions { get; set; }
    public long CreditLineId { get; set; }
    public long AccountId { get; set; }
    public string CardTrackData { get; set; }
    public decimal AvailableAmount { get; set; }
    public decimal FinalAmount { get; set; }
    public decimal AddSubAmount { get; set; }
    public CurrencyExchangeResult CurrencyExchange { get; set; }
  }

  public class CreditLineAction
  {
    public CreditLineMovementType MovementType { get; set;}
    public string OldValue { get; set; }
    public string NewValue { get; set; }
    public string CreationUser { get; set; }
  }
}

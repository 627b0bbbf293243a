using System;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface
{
  // Builds the request to insert an account operation, for the controllers that are given it (buckets).
  public interface IInsertOperationsFactory
  {
    InsertOperationRequestDto Create(OperationCode Code, Int64 AccountId, Int64 CashierSessionId, Int64 PromotionId, Currency Amount, Currency NonRedeemable);
  } // IInsertOperationsFactory
}

using System;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface;
using WELVOLIA.Common;
using WELVOLIA.Common.OperationsBusiness;

namespace Bralavia.Operations.Application.BusinessLayer.Operations.Factory
{
  // Builds the request of an account operation made in a cashier session, with that session's data
  // (through WELVOLIA.Common.OperationsBusiness.CommonOperationsFactory).
  public class InsertOperationsFactory : IInsertOperationsFactory
  {
    public InsertOperationRequestDto Create(OperationCode Code, Int64 AccountId, Int64 CashierSessionId, Int64 PromotionId, Currency Amount, Currency NonRedeemable)
    {
      return CommonOperationsFactory.Create(CashierSessionId)
                                    .Create(Code, AccountId, CashierSessionId, 0, PromotionId, Amount, NonRedeemable, 0, 0, String.Empty);
    } // Create
  } // InsertOperationsFactory
}

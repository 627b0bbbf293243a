// OperationsFactoryExtensions: the Create forms that the gift request (InsertPromotionToAccountFactory) and
// the data center recharge (OCL_DataCenterRequests) call with their own argument names; each hands its
// arguments on, in the same order, to the IOperationsFactory.Create they match.
using System;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using WELVOLIA.Common.OperationsBusiness.Interfaces;

namespace WELVOLIA.Common
{
  public static class OperationsFactoryExtensions
  {
    // As Buckets.InsertPromotionToAccount inserts the promotion's operation: no amount, the credit as non redeemable.
    public static InsertOperationRequestDto Create(this IOperationsFactory Factory, OperationCode code, Int64 accountId, Int64 cashierSessionId,
                                                   Int64 referenceId, Currency tokenAmount, Int64 promotionId, Currency operationAmount,
                                                   Currency balance, Currency commissionAmount, Int64 mbDeposit, Int64 mbCashableBalance,
                                                   String documentNumber)
    {
      return Factory.Create(code, accountId, cashierSessionId, referenceId, tokenAmount, promotionId, operationAmount,
                            balance, commissionAmount, mbDeposit, mbCashableBalance, documentNumber);
    } // Create

    // As Accounts.DB_CardCreditAdd inserts a recharge: amount, promotion, the non redeemable parts and the operation data.
    public static InsertOperationRequestDto Create(this IOperationsFactory Factory, OperationCode operationCode, Int64 accountId, Int64 sessionId,
                                                   Int64 terminalId, Currency operationAmount, Int64 operationId, Currency cardReplacementPrice,
                                                   Currency cardReplacementTax, Currency card_paid, Int64 operationFiscalBoxId, Boolean undo,
                                                   Int64 associatedOperationId, String externalReference, String externalReferenceHandPay)
    {
      return Factory.Create(operationCode, accountId, sessionId, terminalId, operationAmount, operationId, cardReplacementPrice,
                            cardReplacementTax, card_paid, operationFiscalBoxId, undo, associatedOperationId, externalReference,
                            externalReferenceHandPay);
    } // Create
  } // OperationsFactoryExtensions
}

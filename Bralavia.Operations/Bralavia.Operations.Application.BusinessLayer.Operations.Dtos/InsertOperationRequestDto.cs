/*
 * Gathers what an account operation is inserted with: the code, account and session ids, amounts
 * split by kind, reason and comments, currency-exchange type, and the external validation input
 * and output. OperationsBusinessLogic.InsertOperation writes only OperationCode, AccountId,
 * CashierSessionId, Amount and UserId, falling back to CashierSessionInfo.UserId and storing an id
 * of 0 as NULL; the other fields only travel with the request.
 */
using System;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;

namespace Bralavia.Operations.Application.BusinessLayer.Operations.Dtos
{
  // What an account operation is inserted with (built by WELVOLIA.Common.OperationsBusiness.OperationsFactory).
  public class InsertOperationRequestDto
  {
    public OperationCode OperationCode { get; set; }
    public Int64 AccountId { get; set; }
    public Int64 CashierSessionId { get; set; }
    public Int64 MbAccountId { get; set; }
    public Int64 PromotionId { get; set; }
    public Currency Amount { get; set; }
    public Currency NonRedeemable { get; set; }
    public Currency NonRedeemable2 { get; set; }
    public Currency NonRedeemableWonLock { get; set; }
    public Int64 OperationData { get; set; }
    public Boolean IsChipsSaleRegister { get; set; }
    public Int64 AccountOperationReasonId { get; set; }
    public String AccountOperationComment { get; set; }
    public String AccountOperationCommentHandPay { get; set; }
    public String HolderName { get; set; }
    public Int64 UserId { get; set; }
    public CurrencyExchangeType Type { get; set; }
    public CurrencyExchangeSubType SubType { get; set; }
    public String BankDocumentNumber { get; set; }
    /// <summary>
    /// Nullable, unlike the other ids, so having no terminal is null here rather than 0.
    /// </summary>
    public Int64? TerminalId { get; set; }
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
    public CashierSessionInfoDto GetCashierSessionById { get; set; }
    public ExternalValidationInputParameters ExpedInputParams { get; set; }
    public ExternalValidationOutputParameters ExpedOutputParams { get; set; }
  } // InsertOperationRequestDto
}

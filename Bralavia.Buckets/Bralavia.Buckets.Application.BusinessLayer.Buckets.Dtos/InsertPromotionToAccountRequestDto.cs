// InsertPromotionToAccountRequestDto: a bucket credit to give to an account as a promotion, with the readers and writer to use.
using System;
using Bralavia.Domain.BusinessLayer.Dtos;
using System.Data;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;
using WELVOLIA.Common.MultiPromos;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  /// <summary>
  /// Crediting a bucket to an account as a promotion goes through the delegates supplied here: two
  /// parameterless checks, a promotion reader and a promotion writer.
  /// </summary>
  public class InsertPromotionToAccountRequestDto
  {
    public AccountInfo AccountInfo { get; set; }
    public BucketId BucketId { get; set; }
    public Decimal BucketCredit { get; set; }
    public Decimal BucketCreditInitialValue { get; set; }
    public Int32 TerminalId { get; set; }
    public String TerminalName { get; set; }
    public TerminalTypes TerminalType { get; set; }
    public CashierSessionInfoDto CashierSession { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput1 { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput2GetById { get; set; }
    /// <summary>
    /// Both checks are parameterless, so they take their answer from outside the request.
    /// </summary>
    public System.Func<GU_USER_TYPE> GetUserTypePromobox { get; set; }
    public System.Func<Boolean> IsNoteAcceptorEnabled { get; set; }
    /// <summary>
    /// The reader takes a PROMOTION_TYPE and a transaction, and returns the promotion wrapped in a
    /// ResponseDto.
    /// </summary>
    public System.Func<PROMOTION_TYPE, IDbTransaction, ResponseDto<AccountPromotionDto>> ReadPromotionData { get; set; }
    /// <summary>
    /// The writer takes an AddPromotionRequestDto, which repeats BucketCredit, TerminalId and
    /// TerminalName from this request, and returns the recharge result wrapped in a ResponseDto.
    /// </summary>
    public System.Func<AddPromotionRequestDto, IDbTransaction, ResponseDto<RechargeOutputParametersDto>> AddPromotion { get; set; }
  } // InsertPromotionToAccountRequestDto
}

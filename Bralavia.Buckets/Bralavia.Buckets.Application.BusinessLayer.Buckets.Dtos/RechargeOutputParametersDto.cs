// RechargeOutputParametersDto: what crediting a promotion from a bucket gives back (as RechargeOutputParameters).
using System;
using System.Collections;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common;
using WELVOLIA.Common.MultiPromos;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  /// <summary>
  /// Holds the result of crediting a promotion: balances before and after, vouchers, sales limit,
  /// error code and message, and the promotion ids.
  /// </summary>
  public class RechargeOutputParametersDto
  {
    public Int64 OperationId { get; set; }
    /// <summary>
    /// An untyped ArrayList, so readers must cast each voucher.
    /// </summary>
    public ArrayList VoucherList { get; set; }
    public Boolean SalesLimitReached { get; set; }
    public Currency RemainingSalesLimit { get; set; }
    public ENUM_DRAW_CONFIGURATION CashDeskDraw { get; set; }
    /// <summary>
    /// Both balances are AccountBalance objects, not single amounts.
    /// </summary>
    public AccountBalance InitialBalance { get; set; }
    public AccountBalance FinalBalance { get; set; }
    public RECHARGE_ERROR_CODE ErrorCode { get; set; }
    public String ErrorMessage { get; set; }
    public Currency CoverCouponAmount { get; set; }
    /// <summary>
    /// Two promotion ids come back: one for the credited promotion and one for the cover coupon.
    /// </summary>
    public Int64 AccountPromotionId { get; set; }
    public Int64 CoverCouponAccountPromotionId { get; set; }
  } // RechargeOutputParametersDto
}

/*
 * Collects the results of a recharge as public fields: the operation id, the generated vouchers,
 * the sales limit state, the draw result, balances before and after, error details, cover coupon
 * data and any created ticket. Nothing here computes these values.
 */
using System.Collections;
using SystemTicket = WELVOLIA.CommonA.Ticket;
using System;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common.MultiPromos;

namespace WELVOLIA.Common
{
  public class RechargeOutputParameters
  {
    public RechargeOutputParameters()
    {
      
    }

    public RechargeOutputParameters(Int64 OperationId)
    {
      this.OperationId = OperationId;
    }

    // Defaults
    public long OperationId;
    public ArrayList VoucherList = new ArrayList();
    public bool SalesLimitReached;
    public Currency RemainingSalesLimit = 0;
    public ENUM_DRAW_CONFIGURATION CashDeskDraw = ENUM_DRAW_CONFIGURATION.DISABLED;
    public Result CashDeskDrawResult;
    public AccountBalance InitialBalance = AccountBalance.Zero;
    public AccountBalance FinalBalance = AccountBalance.Zero;
    /// <summary>
    /// Starts as a database internal error, so a result whose code is never overwritten reports
    /// failure, not success.
    /// </summary>
    public RECHARGE_ERROR_CODE ErrorCode = RECHARGE_ERROR_CODE.INTERNAL_ERROR_DB;
    public string ErrorMessage = String.Empty;

    public Currency CoverCouponAmount = 0;
    public long AccountPromotionId = 0;
    public long CoverCouponAccountPromotionId = 0;

    public SystemTicket TicketCreated;
  }
}

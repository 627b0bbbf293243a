/*
 * Collects the results of a recharge as public fields whose initial values describe a failed,
 * empty outcome until a caller fills them in.
 */
using System;
using System.Collections;
using WELVOLIA.Common.CreditLines;
using WELVOLIA.Common.MultiPromos;

namespace WELVOLIA.Common
{
  public class RechargeOutputParameters
  {
    public Currency RemainingSalesLimit = 0;
    public bool SalesLimitReached;
    /// <summary>
    /// Starts as ERROR_GENERIC, so the result reads as failed unless a caller sets another code.
    /// </summary>
    public RECHARGE_ERROR_CODE ErrorCode = RECHARGE_ERROR_CODE.ERROR_GENERIC;
    public string ErrorMessage = String.Empty;
    public Result CashDeskDrawResult;
    public long AccountPromotionId;
    public long OperationId;
    public long CoverCouponAccountPromotionId;
    public Currency CoverCouponAmount = 0;
    public Ticket TicketCreated;
    /// <summary>
    /// A non-generic list, so items are untyped and need casts when read.
    /// </summary>
    public ArrayList VoucherList = new ArrayList();
    public AccountBalance InitialBalance = AccountBalance.Zero;
    public AccountBalance FinalBalance = AccountBalance.Zero;
    public CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION CashDeskDraw;

    public RechargeOutputParameters()
    {
    }

    /// <summary>
    /// Sets only OperationId; every other field keeps its initializer value.
    /// </summary>
    public RechargeOutputParameters(long OperationId)
    {
      this.OperationId = OperationId;
    }
  }
}

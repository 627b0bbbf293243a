using System;
using Bralavia.Constants.Legacy;

// CashDeskDrawBusinessLogic, part: whether the cash desk draw (DRAW_00, cash desk id 0) pays cash prizes;
// CashierSessionsReports asks it without naming a draw, as the older callers did with DRAW_00.
namespace WELVOLIA.Common
{
  public partial class CashDeskDrawBusinessLogic
  {
    public static Boolean IsCashPrizeCashDeskDraw()
    {
      return IsCashPrizeCashDeskDraw(ENUM_DRAW_CONFIGURATION.CASH_DESK_DRAW_00);
    } // IsCashPrizeCashDeskDraw
  } // CashDeskDrawBusinessLogic
}

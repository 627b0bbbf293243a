using System;

// CashDeskDrawBusinessLogic (part): the titles of the cash desk draw's winner and loser vouchers,
// read from the draw's general params (VoucherDrawCashDesk prints them).
namespace WELVOLIA.Common
{
  public partial class CashDeskDrawBusinessLogic
  {
    public static String GetCashDeskDrawVoucherTitle(short CashDeskId = 0)
    {
      return GeneralParam.GetString("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "WinnerPrizeVoucherTitle");
    } // GetCashDeskDrawVoucherTitle

    public static String GetCashDeskDrawVoucherComplementaryTitle(short CashDeskId = 0)
    {
      return GeneralParam.GetString("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "LoserPrizeVoucherTitle");
    } // GetCashDeskDrawVoucherComplementaryTitle
  } // CashDeskDrawBusinessLogic
}

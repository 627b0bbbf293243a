// OperationUndo (part): the chips of an undone chips sale or purchase taken back out of the gaming table
// session's chip totals (GAMING_TABLES_SESSIONS), as the cashier transfers write them.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class OperationUndo
  {
    //------------------------------------------------------------------------------
    // PURPOSE: A sale's chips left the table (credits) and a purchase's came in (fills): the undo takes
    //          TotalChips, in the currency of IsoType, off that total of the table session of this cashier
    //          session, which is kept in the national currency (as GamingTablesDealerSessions keeps its
    //          session's). True when there is nothing to take.
    //
    private static Boolean UpdateGamingTableSession(Int64 CashierSessionId, Int64 GamingTableSessionId, OperationCode OperationCode,
                                                    Currency TotalChips, CurrencyIsoType IsoType, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Currency _national_chips;

      if (GamingTableSessionId <= 0 || (Decimal)TotalChips == 0)
      {
        return true;
      }

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   GAMING_TABLES_SESSIONS ");
      if (OperationCode == OperationCode.CHIPS_PURCHASE)
      {
        _sb.AppendLine("    SET   GTS_FILLS_CHIPS_AMOUNT = ISNULL(GTS_FILLS_CHIPS_AMOUNT, 0) - @pChips ");
      }
      else
      {
        _sb.AppendLine("    SET   GTS_CREDITS_CHIPS_AMOUNT = ISNULL(GTS_CREDITS_CHIPS_AMOUNT, 0) - @pChips ");
      }
      _sb.AppendLine("  WHERE   GTS_GAMING_TABLE_SESSION_ID = @pSessionId ");
      _sb.AppendLine("    AND   GTS_CASHIER_SESSION_ID      = @pCashierSessionId ");

      try
      {
        _national_chips = TotalChips;
        if (IsoType != null && !String.IsNullOrEmpty(IsoType.IsoCode))
        {
          _national_chips = WELVOLIA.CommonA.CurrencyExchange.GetExchange(TotalChips, IsoType.IsoCode, CurrencyExchange.GetNationalCurrency(), Trx);
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pChips", SqlDbType.Money).Value = (Decimal)_national_chips;
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = GamingTableSessionId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateGamingTableSession
  } // OperationUndo
}

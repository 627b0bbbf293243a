using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.MexicoRoute
{
  // TerminalCurrencyInfoDAO (Mexico route): reads a terminal currency through the gaming hall DAO
  // (TERMINAL_CURRENCY and its details, TERMINALS.TE_TERMINAL_CURRENCY_ID) and hands it back as the
  // Mexico route's TerminalCurrencyInfo (same members, same details list).
  internal class TerminalCurrencyInfoDAO
  {
    public Boolean DB_GetTerminalCurrencyById(Int32 TerminalCurrencyId, TerminalCashDirection TerminalCashDirection, out TerminalCurrencyInfo TerminalCurrencyInfo, SqlTransaction Trx)
    {
      WELVOLIA.Common.GamingHall.TerminalCurrencyInfo _gaming_hall_info;

      TerminalCurrencyInfo = null;

      if (!new WELVOLIA.Common.GamingHall.TerminalCurrencyInfoDAO().DB_GetTerminalCurrencyById(TerminalCurrencyId, TerminalCashDirection, out _gaming_hall_info, Trx))
      {
        return false;
      }

      TerminalCurrencyInfo = new TerminalCurrencyInfo
      {
        Id = _gaming_hall_info.Id,
        Name = _gaming_hall_info.Name,
        TerminalCurrencyDetailsList = _gaming_hall_info.TerminalCurrencyDetailsList,
      };

      return true;
    } // DB_GetTerminalCurrencyById

    public Int32? GetTerminalCurrencyIdByTerminalId(Int32 TerminalId, SqlTransaction Trx)
    {
      return new WELVOLIA.Common.GamingHall.TerminalCurrencyInfoDAO().GetTerminalCurrencyIdByTerminalId(TerminalId, Trx);
    } // GetTerminalCurrencyIdByTerminalId
  } // TerminalCurrencyInfoDAO
}

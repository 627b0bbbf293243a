using System;

namespace WELVOLIA.Common.TITO
{
  // Utils (ticket address): kept apart from the TITO mode checks, since it needs the terminal and
  // ticket classes of WELVOLIA.CommonA while the mode checks need only Misc and GeneralParam.
  public partial class Utils
  {
    // Address line 1 or 2 printed on a ticket the terminal itself issues (no cashier session)
    public static String GetValueAddres(Terminal.TerminalInfo TerminalInfo, Int32 IndexAddres)
    {
      return WELVOLIA.CommonA.TITO.Utils.GetValueAddres(TerminalInfo, 0, IndexAddres);
    } // GetValueAddres
  } // Utils
}

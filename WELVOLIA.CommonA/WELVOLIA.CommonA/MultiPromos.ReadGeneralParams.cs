// MultiPromos (part): ReadGeneralParams, the general param as text that MultiPromos, the account movements
// and T3GS read inside their transaction; it is Misc's reading of GENERAL_PARAMS.
using System;
using System.Data.SqlClient;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    public static String ReadGeneralParams(String Group, String Subject, SqlTransaction Trx)
    {
      return Misc.ReadGeneralParams(Group, Subject, Trx);
    } // ReadGeneralParams

  } // MultiPromos
}

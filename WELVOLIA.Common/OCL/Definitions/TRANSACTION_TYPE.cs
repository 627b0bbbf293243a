/*
 * Integer transaction type code; the only one defined is a closed-loop balance change, at zero.
 */
using System;


namespace WELVOLIA.Common.OCL.Definitions
{
  public static class TRANSACTION_TYPE
  {
    public const Int32  CLOSEDLOOPBALANCECHANGE = 0;
  }
}

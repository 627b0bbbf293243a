// The balance of a cashier session in its national currency: the shorter UpdateSessionBalance
// overloads (no currency given, as the callers that pass "" and no type do).
using System;
using System.Data.SqlClient;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public static Currency UpdateSessionBalance(SqlTransaction SQLTransaction, Int64 CurrentSessionId, Currency Increment, GU_USER_TYPE UserType)
    {
      return UpdateSessionBalance(SQLTransaction, CurrentSessionId, Increment, String.Empty, null, UserType);
    } // UpdateSessionBalance

    public static Currency UpdateSessionBalance(SqlTransaction SQLTransaction, Int64 CurrentSessionId, Currency Increment)
    {
      return UpdateSessionBalance(SQLTransaction, CurrentSessionId, Increment, String.Empty, null, GU_USER_TYPE.SYS_SYSTEM);
    } // UpdateSessionBalance
  } // Cashier
}

/*
 * Declares an internal class with nothing but an empty constructor.
 */
using System.Data.SqlClient;
using WELVOLIA.Common;

namespace WELVOLIA.Common { 
  internal class AccountPromotions {
      public AccountPromotions() { }
  }
}

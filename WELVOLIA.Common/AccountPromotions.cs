/*
 * Declares an internal class in the common namespace that holds no members.
 */
using System.Data.SqlClient;
using WELVOLIA.Common.TITO;

namespace WELVOLIA.Common
{
  internal class AccountPromotions
  {

  }
}

/*
 * Declares an internal class with no members or behaviour.
 */
namespace WELVOLIA.Common.Jackpot
{
  class JackpotType
  {
  }
}

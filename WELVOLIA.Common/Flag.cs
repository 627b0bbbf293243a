/*
 * Declares an empty Flag class with no members or behavior.
 */
namespace WELVOLIA.Common
{
  public class Flag
  {
  }
}

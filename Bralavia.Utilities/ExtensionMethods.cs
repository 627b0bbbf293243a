/*
 * Declares an empty public class that has no members.
 */
namespace Bralavia.Utilities
{
  public class ExtensionMethods
  {
  }
}

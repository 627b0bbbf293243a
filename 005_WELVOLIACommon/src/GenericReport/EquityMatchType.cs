/*
 * Text match modes, Contains or Equality; no member is zero, so the default value is unnamed.
 */
namespace WELVOLIA.Common.GenericReport
{
  public enum EquityMatchType
  {
    Contains = 1,
    Equality = 2
  }
}

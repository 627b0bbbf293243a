/*
 * Variable sources numbered 1 to 3; the zero default is not a member.
 */
namespace WELVOLIA.Common.GenericReport
{
  public enum VariableType
  {
    GeneralParam = 1,
    CurrentUser = 2,
    Parameter = 3
  }
}

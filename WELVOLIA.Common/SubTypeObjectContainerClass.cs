/*
 * Static holder for the object container subtype enum, in which zero is unknown.
 */
namespace WELVOLIA.Common
{
  public static class SubTypeObjectContainerClass
  {
    public enum SubTypeObjectContainer
    {
      Unknow = 0,
      EmailValidation = 1
    }
  }
}

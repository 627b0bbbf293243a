/*
 * Nests two enums inside static classes, so callers write the class name first, e.g.
 * SubTypeObjectContainerClass.SubTypeObjectContainer.EmailValidation; Unknow (0) is each enum's
 * default.
 */
namespace WELVOLIA.Common
{
  public static class SubTypeObjectContainerClass
  {
    public enum SubTypeObjectContainer
    {
      Unknow = 0,
      EmailValidation = 1,
    }
  }

  public static class TypeResourceObjectContainerClass
  {
    public enum TypeResourceObjectContainer
    {
      Unknow = 0,
      Text = 1,
      Image = 2,
      Html = 3,
      TemplateEmailValidation = 4,
    }
  }
}

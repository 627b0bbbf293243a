/*
 * Static holder for the resource container type enum: text, image, HTML, or an email-validation
 * template.
 */
namespace WELVOLIA.Common
{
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

/*
 * Report output formats, JSON or XML, numbered from zero.
 */
namespace WELVOLIA.Common.SCLM.Enums
{
  public enum SCLMFileType
  {
    JSON = 0,
    XML = 1
  }
}

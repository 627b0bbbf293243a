/*
 * Two generation modes, Automatic and Manual, numbered zero and one.
 */
namespace WELVOLIA.Common.SCLM.Enums
{
  public enum SCLMGenerationType
  {
    Automatic = 0,
    Manual = 1,
  }
}

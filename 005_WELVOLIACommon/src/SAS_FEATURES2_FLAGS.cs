/*
 * Bit flags for SAS features2; the value 0x4000 marks AFT.
 */
namespace WELVOLIA.Common
{
  public enum SAS_FEATURES2_FLAGS
  {
    NONE = 0x0,
    SAS_FEATURES2_AFT = 0x4000
  }
}

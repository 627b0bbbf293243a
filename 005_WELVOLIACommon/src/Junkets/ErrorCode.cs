/*
 * Validation result codes; Valid is zero, and Unknown jumps to 99.
 */
namespace WELVOLIA.Common.Junkets
{
  public enum ErrorCode
  {
    Valid = 0,
    NotExist = 1,
    Expired = 2,
    Applied = 3,
    HasAlredy = 4,
    Unknown = 99,
  }
}

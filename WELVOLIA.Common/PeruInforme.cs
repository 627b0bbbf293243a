/*
 * Defines numeric codes for a frame's sending state and for its economical or technical type.
 */
namespace WELVOLIA.Common
{
  public enum PERU_FRAME_STATUS
  {
    STATUS_PENDING = 0,
    STATUS_SENT = 1,
    STATUS_ERROR = 2
  }

  public enum PERU_FRAME_TYPE
  {
    TYPE_ECONOMICAL = 1,
    TYPE_TECHNICAL = 2
  }
}

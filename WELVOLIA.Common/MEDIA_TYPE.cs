/*
 * Media kinds numbered from 1, so a default 0 matches no member.
 */
namespace WELVOLIA.Common
{
  public enum MEDIA_TYPE
  {
    IMAGE = 1,
    AUDIO = 2,
    VIDEO = 3
  }
}

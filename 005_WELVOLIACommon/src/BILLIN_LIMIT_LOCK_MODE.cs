/*
 * Besides zero, the modes are separate bits 1, 2 and 4, so a combination such as 3 matches no
 * named member.
 */
namespace WELVOLIA.Common
{
  public enum BILLIN_LIMIT_LOCK_MODE
  {
    BILLIN_LIMIT_LOCK_MODE_NONE = 0,
    BILLIN_LIMIT_LOCK_MODE_NOTE_ACCEPTOR = 1,
    BILLIN_LIMIT_LOCK_MODE_EGM = 2,
    BILLIN_LIMIT_LOCK_MODE_HANDPAY = 4,
  }
}

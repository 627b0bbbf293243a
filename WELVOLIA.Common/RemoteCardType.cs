/*
 * Card kinds numbered from 1; a default 0 matches no member.
 */
namespace WELVOLIA.Common
{
  public enum RemoteCardType
  {
    Local = 1,
    C2GO = 2
  }
}

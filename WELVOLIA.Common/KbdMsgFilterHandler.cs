/*
 * Callback for keyboard message filter events that carries untyped extra data.
 */
using System;

namespace WELVOLIA.Common
{
  public delegate void KbdMsgFilterHandler(KbdMsgEvent Event, Object Data);
}

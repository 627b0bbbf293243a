/*
 * Callback that serializes a string, handing the bytes back through an out parameter that every
 * handler must assign.
 */
using System;

namespace WELVOLIA.Common
{
  public delegate void SerializeEvent(Object sender, String data, out Byte[] serialization);
}

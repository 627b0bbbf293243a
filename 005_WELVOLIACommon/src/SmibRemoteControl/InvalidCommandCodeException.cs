/*
 * Declares an exception type that adds no members of its own; each of its three constructors only
 * forwards its arguments to the matching Exception constructor.
 */
using System;

namespace WELVOLIA.Common.SmibRemoteControl
{
  public class InvalidCommandCodeException : Exception
  {
    public InvalidCommandCodeException()
      : base()
    {
    }

    public InvalidCommandCodeException(string message)
      : base(message)
    {
    }

    /// <summary>
    /// Passes the causing exception on as InnerException, so the earlier failure stays reachable
    /// from this one.
    /// </summary>
    public InvalidCommandCodeException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }
}

/*
 * Adds no members to Exception; its three constructors only pass the optional message and inner
 * exception on to the base class.
 */
using System;

namespace WELVOLIA.Common.Exceptions
{
  public class WebServiceConnectionException : Exception
  {
    public WebServiceConnectionException()
    {
    }

    public WebServiceConnectionException(string message)
      : base(message)
    {
    }

    public WebServiceConnectionException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }
}

/*
 * Exception subclass with no members of its own, offering the usual empty, message-only and
 * message-with-inner-exception constructors that pass straight to Exception.
 */
using System;

namespace WELVOLIA.Common.Exceptions
{

    public class WebServiceConnectionException : Exception
    {

        public WebServiceConnectionException()
        {
        }

        public WebServiceConnectionException(string message) : base(message) 
        { 

        }

        public WebServiceConnectionException(string message, Exception inner) : base(message, inner)
        {
        }

    }
}

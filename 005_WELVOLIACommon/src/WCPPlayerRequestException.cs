/*
 * Defines an exception that carries a WCP response code and an optional text. The message parsers
 * in these files throw it with WCP_RC_MSG_FORMAT_ERROR when a required tag is missing or cannot be
 * parsed.
 */
using System;

namespace WELVOLIA.Common
{
  public class WCPPlayerRequestException : Exception
  {
    private WCP_ResponseCodes response_code;
    private string response_code_text;

    public WCP_ResponseCodes ResponseCode
    {
      get { return response_code; }
    }

    public string ResponseCodeText
    {
      get { return response_code_text; }
    }

    /// <summary>
    /// Code-only form: ResponseCodeText stays null and Message is the default Exception text.
    /// </summary>
    public WCPPlayerRequestException (WCP_ResponseCodes Value)
      : base()
    {
      response_code = Value;
    }

    public WCPPlayerRequestException (WCP_ResponseCodes Code, string Text)
      : base(Text)
    {
      response_code = Code;
      response_code_text = Text;
    }

    public WCPPlayerRequestException (WCP_ResponseCodes Code, string Text , Exception InnerException)
      : base (Text,InnerException)
    {
      response_code = Code;
      response_code_text = Text;
    }

  }
}

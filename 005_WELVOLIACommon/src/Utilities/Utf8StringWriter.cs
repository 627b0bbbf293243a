/*
 * A StringWriter that reports UTF-8, so XML declarations written through it say utf-8, not utf-16.
 */
using System.IO;
using System.Text;

namespace WELVOLIA.Common.Utilities
{
  public class Utf8StringWriter : StringWriter
  {
    public override Encoding Encoding
    {
      get { return Encoding.UTF8; }
    }
  }
}

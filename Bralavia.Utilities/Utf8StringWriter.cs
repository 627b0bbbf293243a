using System.Text;
using System.IO;

namespace Bralavia.Utilities
{
  public class Utf8StringWriter : StringWriter
  {
    /// <summary>
    /// StringWriter reports UTF-16 by default. Overriding Encoding makes XmlSerializer write
    /// encoding="utf-8" in the XML declaration.
    /// </summary>
    public override Encoding Encoding { get { return Encoding.UTF8; } }
  }
}

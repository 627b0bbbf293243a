using System.Drawing;
using System.Xml.Serialization;

namespace WELVOLIA.Common
{
  // XmlColor: how a Color of the gaming table design is written to and read from its XML: its HTML name
  // (#RRGGBB or a known name) and, when not opaque, its alpha.
  public class XmlColor
  {
    private Color m_color = Color.Black;

    public XmlColor()
    {
    } // XmlColor

    public XmlColor(Color Color)
    {
      m_color = Color;
    } // XmlColor

    public static implicit operator Color(XmlColor XmlColor)
    {
      return XmlColor == null ? Color.Empty : XmlColor.m_color;
    } // operator Color

    public static implicit operator XmlColor(Color Color)
    {
      return new XmlColor(Color);
    } // operator XmlColor

    [XmlAttribute]
    public string Web
    {
      get { return ColorTranslator.ToHtml(m_color); }
      set { m_color = Color.FromArgb(m_color.A, ColorTranslator.FromHtml(value)); }
    } // Web

    [XmlAttribute]
    public byte Alpha
    {
      get { return m_color.A; }
      set { m_color = Color.FromArgb(value, m_color); }
    } // Alpha

    public bool ShouldSerializeAlpha()
    {
      return m_color.A < 255;
    } // ShouldSerializeAlpha
  } // XmlColor
}

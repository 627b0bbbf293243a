// Replacement for iTextSharp.tool.xml.XMLWorkerHelper (XMLWorker is not in iTextSharp.LGPLv2.Core):
// ParseXHtml lays HTML out into an open PDF document, handing on to the package's HtmlWorker.
// The CSS stream (a style block or plain rules) is read into HtmlWorker's style sheet: "tag {...}"
// rules become tag styles, ".class {...}" rules class styles; properties HtmlWorker does not know
// are ignored by it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace iTextSharp.tool.xml
{
  public class XMLWorkerHelper
  {
    private static readonly XMLWorkerHelper m_instance = new XMLWorkerHelper();
    private static readonly Regex m_rule = new Regex(@"([^{}]+)\{([^{}]*)\}", RegexOptions.Singleline);

    private XMLWorkerHelper()
    {
    } // XMLWorkerHelper

    public static XMLWorkerHelper GetInstance()
    {
      return m_instance;
    } // GetInstance

    public void ParseXHtml(PdfWriter Writer, Document Document, Stream Html, Stream Css)
    {
      ParseXHtml(Writer, Document, Html, Css, Encoding.UTF8);
    } // ParseXHtml

    public void ParseXHtml(PdfWriter Writer, Document Document, Stream Html, Encoding Charset)
    {
      ParseXHtml(Writer, Document, Html, null, Charset);
    } // ParseXHtml

    public void ParseXHtml(PdfWriter Writer, Document Document, Stream Html, Stream Css, Encoding Charset)
    {
      String _html;
      StyleSheet _styles;
      List<IElement> _elements;

      if (Document == null)
      {
        throw new ArgumentNullException("Document");
      }
      if (Html == null)
      {
        throw new ArgumentNullException("Html");
      }

      using (StreamReader _reader = new StreamReader(Html, Charset ?? Encoding.UTF8))
      {
        _html = _reader.ReadToEnd();
      }

      _styles = new StyleSheet();
      if (Css != null)
      {
        using (StreamReader _reader = new StreamReader(Css, Charset ?? Encoding.UTF8))
        {
          LoadCss(_styles, _reader.ReadToEnd());
        }
      }

      // A fragment (no html root) is wrapped, so the parser sees one document.
      if (_html.IndexOf("<html", StringComparison.OrdinalIgnoreCase) < 0)
      {
        _html = "<html><body>" + _html + "</body></html>";
      }

      using (StringReader _reader = new StringReader(_html))
      {
        _elements = HtmlWorker.ParseToList(_reader, _styles);
      }

      foreach (IElement _element in _elements)
      {
        Document.Add(_element);
      }
    } // ParseXHtml

    private static void LoadCss(StyleSheet Styles, String Css)
    {
      String _text;

      // Style tags and comments are dropped; what remains is a list of rules.
      _text = Regex.Replace(Css, @"</?style[^>]*>", " ", RegexOptions.IgnoreCase);
      _text = Regex.Replace(_text, @"/\*.*?\*/", " ", RegexOptions.Singleline);

      foreach (Match _rule in m_rule.Matches(_text))
      {
        foreach (String _selector_raw in _rule.Groups[1].Value.Split(','))
        {
          String _selector = _selector_raw.Trim();
          if (_selector.Length == 0 || _selector.Contains(" "))
          {
            continue;
          }
          foreach (String _declaration in _rule.Groups[2].Value.Split(';'))
          {
            int _colon = _declaration.IndexOf(':');
            if (_colon <= 0)
            {
              continue;
            }
            String _key = _declaration.Substring(0, _colon).Trim().ToLowerInvariant();
            String _value = _declaration.Substring(_colon + 1).Trim();
            if (_key.Length == 0 || _value.Length == 0)
            {
              continue;
            }
            // HtmlWorker reads "border" as the table attribute, a plain width: the CSS shorthand
            // ("1px solid #ddd", "none") is given as its width only.
            if (_key == "border")
            {
              Match _width = Regex.Match(_value, @"^\d+(\.\d+)?");
              _value = _width.Success ? _width.Value : "0";
            }
            if (_selector.StartsWith("."))
            {
              Styles.LoadStyle(_selector.Substring(1), _key, _value);
            }
            else
            {
              Styles.LoadTagStyle(_selector.ToLowerInvariant(), _key, _value);
            }
          }
        }
      }
    } // LoadCss
  } // XMLWorkerHelper
}

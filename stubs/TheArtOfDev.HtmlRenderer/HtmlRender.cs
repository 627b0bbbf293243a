// Stand-in for TheArtOfDev.HtmlRenderer.WinForms.HtmlRender (a renderer: not rebuilt). It draws the
// text of the HTML plainly, one line per line break, paragraph or table row, without its layout or
// styles (the head, style and script elements are not text), on an image sized to the text within the
// given minimum and maximum sizes.
using System;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;

namespace TheArtOfDev.HtmlRenderer.WinForms
{
  public static class HtmlRender
  {
    public static Image RenderToImageGdiPlus(String Html, Size MinSize, Size MaxSize)
    {
      String _text;
      SizeF _text_size;
      Bitmap _image;

      _text = Regex.Replace(Html ?? String.Empty, @"<\s*(head|style|script)\b.*?</\s*\1\s*>", String.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
      _text = Regex.Replace(_text, @"<\s*(br|/p|/tr|/div|/h\d)[^>]*>", "\n", RegexOptions.IgnoreCase);
      _text = WebUtility.HtmlDecode(Regex.Replace(_text, @"<[^>]*>", String.Empty));
      _text = Regex.Replace(_text, @"[ \t\r]*\n\s*", "\n").Trim();

      using (Font _font = new Font(FontFamily.GenericMonospace, 9))
      {
        using (Bitmap _measure = new Bitmap(1, 1))
        using (Graphics _graphics = Graphics.FromImage(_measure))
        {
          _text_size = _graphics.MeasureString(_text, _font, MaxSize.Width);
        }

        _image = new Bitmap(Math.Min(Math.Max((Int32)Math.Ceiling(_text_size.Width), MinSize.Width), MaxSize.Width),
                            Math.Min(Math.Max((Int32)Math.Ceiling(_text_size.Height), MinSize.Height), MaxSize.Height));

        using (Graphics _graphics = Graphics.FromImage(_image))
        {
          _graphics.Clear(Color.White);
          _graphics.DrawString(_text, _font, Brushes.Black, new RectangleF(0, 0, _image.Width, _image.Height));
        }
      }

      return _image;
    } // RenderToImageGdiPlus
  } // HtmlRender
}

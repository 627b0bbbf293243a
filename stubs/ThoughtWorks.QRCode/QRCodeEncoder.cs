// Replacement for ThoughtWorks.QRCode.Codec.QRCodeEncoder: encodes a text as a QR code bitmap,
// handing on to QRCoder. Promotion.ReadPromotionData.cs and VoucherCashDeskOverview.cs import this namespace; the
// entry point kept is the library's own, Encode(text) with its scale and error correction level.
using System;
using System.Drawing;
using System.IO;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
  public class QRCodeEncoder
  {
    public enum ERROR_CORRECTION
    {
      L,
      M,
      Q,
      H
    } // ERROR_CORRECTION

    public QRCodeEncoder()
    {
      QRCodeScale = 4;
      QRCodeErrorCorrect = ERROR_CORRECTION.M;
    } // QRCodeEncoder

    // Pixels per module.
    public int QRCodeScale { get; set; }

    public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

    public Bitmap Encode(String Content)
    {
      QRCodeGenerator.ECCLevel _level;

      if (Content == null)
      {
        throw new ArgumentNullException("Content");
      }

      switch (QRCodeErrorCorrect)
      {
        case ERROR_CORRECTION.L: _level = QRCodeGenerator.ECCLevel.L; break;
        case ERROR_CORRECTION.Q: _level = QRCodeGenerator.ECCLevel.Q; break;
        case ERROR_CORRECTION.H: _level = QRCodeGenerator.ECCLevel.H; break;
        default: _level = QRCodeGenerator.ECCLevel.M; break;
      }

      using (QRCodeGenerator _generator = new QRCodeGenerator())
      using (QRCodeData _data = _generator.CreateQrCode(Content, _level))
      using (PngByteQRCode _png = new PngByteQRCode(_data))
      {
        Byte[] _bytes = _png.GetGraphic(Math.Max(QRCodeScale, 1), true);
        using (MemoryStream _ms = new MemoryStream(_bytes))
        {
          // The bitmap is copied so it does not depend on the stream.
          return new Bitmap(Image.FromStream(_ms));
        }
      }
    } // Encode
  } // QRCodeEncoder
}

/*
 * Maps an Image's RawFormat to a file extension by comparing format GUIDs, and falls back to
 * ".bmp" for any format not listed. A null ResourceImage throws.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace WELVOLIA.Common
{
  public static class ImageFormatFileExtensionProvider
  {
    public static String GetFileExtensionForImageFormat(Image ResourceImage)
    {

      string _extension;

      if (ResourceImage.RawFormat.Guid == ImageFormat.Bmp.Guid)
      {
        _extension = ".bmp";
      }
      else
        if (ResourceImage.RawFormat.Guid == ImageFormat.Gif.Guid)
        {
          _extension = ".gif";
        }
        else
          if (ResourceImage.RawFormat.Guid == ImageFormat.Jpeg.Guid)
          {
            _extension = ".jpg"; ;
          }
          else
            if (ResourceImage.RawFormat.Guid == ImageFormat.Png.Guid)
            {
              _extension = ".png";
            }
            else
              if (ResourceImage.RawFormat.Guid == ImageFormat.Tiff.Guid)
              {
                _extension = ".tif";
              }
              else
                if (ResourceImage.RawFormat.Guid == ImageFormat.Wmf.Guid)
                {
                  _extension = ".wmf";
                }
                else
                {
                  // Unlisted formats get ".bmp", the same extension as real BMP images. These
                  // include Icon, Emf, Exif and MemoryBmp, the RawFormat of bitmaps created in
                  // memory.
                  _extension = ".bmp";
                }
      return _extension;
    }
  }
}

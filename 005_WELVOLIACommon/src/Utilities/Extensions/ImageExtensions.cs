/*
 * Encodes a clone of an image to a byte array with ImageConverter; any failure returns an empty
 * array.
 */
using System.Drawing;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class ImageExtensions
  {
    public static byte[] ToByteArray(this Image Image)
    {
      ImageConverter ImageConverter;

      ImageConverter = new ImageConverter();

      object Clone = Image.Clone();

      try
      {
        return (byte[])ImageConverter.ConvertTo(Clone, typeof(byte[]));
      }
      catch
      {
      }

      return new byte[0];
    }
  }
}

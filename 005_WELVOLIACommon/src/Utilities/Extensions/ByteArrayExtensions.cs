/*
 * Decodes encoded image bytes into a Bitmap with ImageConverter.
 */
using System.Drawing;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class ByteArrayExtensions
  {
    public static Image ToImage(this byte[] Array)
    {
      return (Bitmap)new ImageConverter().ConvertFrom(Array);
    }
  }   
}

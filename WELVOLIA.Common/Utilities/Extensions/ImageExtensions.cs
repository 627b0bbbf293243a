/*
 * Encodes a clone of the image into a byte array through ImageConverter and returns an empty array
 * if the conversion throws. A null image still throws, because Clone runs before the try.
 */
using System;
using System.Drawing;

namespace WELVOLIA.Common.Utilities.Extensions
{
    public static class ImageExtensions
    {
        public static Byte[] ToByteArray(this Image Image)
        {
            ImageConverter _converter;
            
            _converter = new ImageConverter();

            Object _clone = Image.Clone();

            try
            {
                return (Byte[])_converter.ConvertTo(_clone, typeof(Byte[]));
            }
            catch
            {
                return new Byte[0];
            }
        }
    }
}

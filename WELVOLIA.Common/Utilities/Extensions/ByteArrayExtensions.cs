/*
 * Turns encoded image bytes into a Bitmap through ImageConverter. A null array returns null; a
 * conversion failure is logged and also returns null.
 */
using System.Drawing;
using System;
using Bralavia.Logger;

namespace WELVOLIA.Common.Utilities.Extensions
{
    public static class ByteArrayExtensions
    {
        public static Image ToImage(this byte[] Array)
        {
            try
            {
                if (Array == null)
                {
                    return null;
                }
                                
                return (Bitmap)new ImageConverter().ConvertFrom(Array);
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return null;
        }
    }
}

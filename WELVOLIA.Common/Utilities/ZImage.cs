/*
 * Stacks two image files vertically on a canvas as wide as the wider image, with the first on top
 * and the second below a 20-pixel band. The result is saved as a JPEG over the first file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace WELVOLIA.Common.Utilities
{
    public class ZImage
    {
        static int ZHeight = 20;

        public static void Concat(String fileImageOne, String fileImageTwo)
        {
            Bitmap _img;
            int y;
            int _height;

            // Each file is read fully into memory first, so the source file is not held open and
            // the result can later be saved over fileImageOne.
            using (Image _image_1 = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileImageOne))))
            using (Image _image_2 = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileImageTwo))))
            {
                // For images of 300x100 and 200x50, y is 300 and the canvas is 300 by 170, with
                // the second image drawn starting at row 120; areas the images do not cover keep
                // the AppWorkspace fill.
                y = _image_1.Width >= _image_2.Width ? _image_1.Width : _image_2.Width;
                _height = _image_1.Height + _image_2.Height;
                _height = _height + ZHeight;

                _img = new Bitmap(y, _height, PixelFormat.Format32bppArgb);

                using (Image _image = _img)
                {
                    using (Graphics _graphics = Graphics.FromImage(_image))
                    {
                        _graphics.Clear(SystemColors.AppWorkspace);

                        // Set image one
                        _graphics.DrawImage(_image_1, new Rectangle(new Point(), _image_1.Size), new Rectangle(new Point(), _image_1.Size), GraphicsUnit.Pixel);

                        // Set image two
                        _graphics.DrawImage(_image_2, new Rectangle(new Point(0, _image_1.Height + ZHeight), _image_2.Size), new Rectangle(new Point(), _image_2.Size), GraphicsUnit.Pixel);
                    }

                    _image.Save(fileImageOne, ImageFormat.Jpeg);
                }
            }
        }
    }
}

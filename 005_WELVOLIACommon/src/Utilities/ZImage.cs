/*
 * Stacks a second image under a first, with a 20-pixel gap on the AppWorkspace background, and
 * saves the result as a JPEG over the first file.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace WELVOLIA.Common.Utilities
{
  public class ZImage
  {
    private static int ZHeight = 20;

    public static void Concat(string fileImageOne, string fileImageTwo)
    {
      // Both files are read fully into memory first, so the first file is not held open when the
      // result is saved over it.
      using (Image imageOne = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileImageOne))))
      using (Image imageTwo = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileImageTwo))))
      {
        // For 100×50 and 80×30 images the canvas is 100 wide and 50+30+20 = 100 high, and the
        // second image is drawn at y = 70.
        int width = imageOne.Width >= imageTwo.Width ? imageOne.Width : imageTwo.Width;
        int height = imageOne.Height + imageTwo.Height + ZHeight;

        using (Image imageMany = new Bitmap(width, height, PixelFormat.Format32bppArgb))
        {
          using (Graphics graphicImages = Graphics.FromImage(imageMany))
          {
            graphicImages.Clear(System.Drawing.SystemColors.AppWorkspace);
            graphicImages.DrawImage(imageOne, new Rectangle(new Point(), imageOne.Size), new Rectangle(new Point(), imageOne.Size), GraphicsUnit.Pixel);
            graphicImages.DrawImage(imageTwo, new Rectangle(new Point(0, (imageOne.Height + ZHeight)), imageTwo.Size), new Rectangle(new Point(), imageTwo.Size), GraphicsUnit.Pixel);
          }
          imageMany.Save(fileImageOne, ImageFormat.Jpeg);
        }
      }

    }
  }
}

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TORVALIX.Data.Documents.Rendering.Epub
{
    public sealed partial class EpubPageRenderer
    {
        /// <summary>
        /// Creates a page bitmap of 4 bytes a pixel, cleared to the background of the rendering
        /// settings and returned locked, so that callers write its BackBuffer and then Unlock it.
        /// </summary>
        private WriteableBitmap CreateWriteableBitmap(int width, int height)
        {
            width = System.Math.Max(1, width);
            height = System.Math.Max(1, height);
            var bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            Color background = RenderingSettings.Background;
            int pixel = (background.A << 24) | (background.R << 16) | (background.G << 8) | background.B;
            var pixels = new int[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = pixel;
            }
            bitmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);
            bitmap.Lock();
            return bitmap;
        }
    }
}

// Stand-in for the frame grabber VideoExplorer, the maker's renderer, which is not to be had: it
// gives a small black frame for any file.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VideoExplorer
{
    public class VideoThumbnail
    {
        private const int iWidth = 160;
        private const int iHeight = 90;

        public void GetThumbnailBitmap(string file, int position, int size, out BitmapSource bitmapSource)
        {
            bitmapSource = BitmapSource.Create(iWidth, iHeight, 96, 96, PixelFormats.Bgr32, null, new byte[iWidth * iHeight * 4], iWidth * 4);
        }
    }
}

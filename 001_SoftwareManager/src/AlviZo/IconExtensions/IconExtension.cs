/*
 * Turns a GDI Icon into a WPF ImageSource through its native icon handle, optionally scaled to a
 * square size.
 */
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlviZo.IconExtensions
{
  public static class IconExtension
  {
    public static ImageSource ToImageSource(this Icon icon, int height)
    {
      BitmapSizeOptions sizeOptions;
      // A height of 0 keeps the icon's own size. Any other value asks for a height-by-height
      // image, such as 32 by 32.
      if (height == 0)
      {
        sizeOptions = BitmapSizeOptions.FromEmptyOptions();
      }
      else
      {
        sizeOptions = BitmapSizeOptions.FromWidthAndHeight(height, height);
      }

      using (Bitmap bitmap = icon.ToBitmap())
      try
      {
        return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, sizeOptions);
      }
      catch
      {
        return null;
      }

    }
  }
}

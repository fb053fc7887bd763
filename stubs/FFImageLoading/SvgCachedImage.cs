// Stand-in for the FFImageLoading image libraries (assembly FFImageLoading.Svg.Forms, as the XAML names it): a
// renderer library, so the cached SVG image is a plain Xamarin.Forms Image here.
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : Image
    {
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

// Stand-in for FFImageLoading.Forms.Platform's CachedImageRenderer.Init: the stand-in CachedImage needs no native renderer, so Init has nothing to do.
namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

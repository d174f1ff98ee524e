// Stand-in for FFImageLoading.Work.ITransformation and FFImageLoading.Transformations.RoundedTransformation: the settings that a renderer applies to the image.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Transformations
{
    public class RoundedTransformation : FFImageLoading.Work.ITransformation
    {
        public double Radius { get; set; }
    }
}

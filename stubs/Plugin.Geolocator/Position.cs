// Stand-in for Plugin.Geolocator.Abstractions.Position (the type that NorroTec.Core.Droid/src/Api/ApiMobile.cs reads Latitude/Longitude from).
namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}

// Stand-in for Xamarin.Forms.Maps.Geocoder: no geocoding service is reachable here, so an address yields a position only when it is written as "latitude,longitude" (invariant culture); any other text yields an empty list.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public class Geocoder
    {
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            var parts = (address ?? string.Empty).Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude)
                && latitude >= -90 && latitude <= 90 && longitude >= -180 && longitude <= 180)
            {
                return Task.FromResult<IEnumerable<Position>>(new[] { new Position(latitude, longitude) });
            }
            return Task.FromResult(Enumerable.Empty<Position>());
        }
    }
}

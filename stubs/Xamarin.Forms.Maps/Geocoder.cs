// Stand-in for Xamarin.Forms.Maps.Geocoder: no geocoding service is reachable here, so it is a small offline geocoder. An address
// written as "latitude,longitude" (invariant culture) yields that position. Any other yields the position of its city when the city,
// one of its comma-separated parts (EnrollAddress.AddressLocation writes "street, city, state"), is one of Brazil's state capitals
// in the gazetteer BrazilCapitals.txt beside this file (accents and case aside); else the list is empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public class Geocoder
    {
        // City name (see Key) → position, read once from the gazetteer.
        static readonly Lazy<Dictionary<string, Position>> capitals = new Lazy<Dictionary<string, Position>>(ReadCapitals);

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
            foreach (var part in parts.Reverse())
                if (capitals.Value.TryGetValue(Key(part), out var position))
                    return Task.FromResult<IEnumerable<Position>>(new[] { position });
            return Task.FromResult(Enumerable.Empty<Position>());
        }

        // A place name without its accents, in lower case.
        static string Key(string name) =>
            new string(name.Trim().Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant();

        static Dictionary<string, Position> ReadCapitals()
        {
            var result = new Dictionary<string, Position>();
            using (var reader = new StreamReader(typeof(Geocoder).Assembly.GetManifestResourceStream("Xamarin.Forms.Maps.BrazilCapitals.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    var fields = line.Split(';');
                    result[Key(fields[0])] = new Position(double.Parse(fields[1], CultureInfo.InvariantCulture), double.Parse(fields[2], CultureInfo.InvariantCulture));
                }
            }
            return result;
        }
    }
}

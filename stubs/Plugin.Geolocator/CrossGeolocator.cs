// Stand-in for Plugin.Geolocator (CrossGeolocator, Abstractions.IGeolocator): the device's GPS. Its fix is the start program's
// setting NORROTEC_POSITION, "latitude,longitude" (invariant culture); unset or unreadable, geolocation is unavailable.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly IGeolocator current = new SettingGeolocator();

        public static IGeolocator Current => current;
    }

    internal sealed class SettingGeolocator : IGeolocator
    {
        // Read on every call so that a test may switch it.
        static Position Fix
        {
            get
            {
                var parts = (Environment.GetEnvironmentVariable("NORROTEC_POSITION") ?? "").Split(',');
                return parts.Length == 2
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude)
                    ? new Position { Latitude = latitude, Longitude = longitude } : null;
            }
        }

        public bool IsGeolocationAvailable => Fix != null;

        public bool IsGeolocationEnabled => Fix != null;

        // Without a fix the wait ends cancelled, as the plug-in's does when its timeout passes.
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null) =>
            Fix is Position fix ? Task.FromResult(fix) : Task.FromCanceled<Position>(new CancellationToken(true));
    }
}

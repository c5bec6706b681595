namespace TempleTour.Catalog;

// A coordinate pair is valid when both values are present, in range, and
// not the (0,0) placeholder.
public static class Coord
{
    public static bool IsValid(double? latitude, double? longitude)
    {
        if (!latitude.HasValue || !longitude.HasValue)
        {
            return false;
        }

        double lat = latitude.Value;
        double lon = longitude.Value;
        if (lat is < -90 or > 90 || lon is < -180 or > 180)
        {
            return false;
        }

        // Rejects only the exact origin, so a point lying on the equator or on the prime meridian
        // alone still passes.
        return lat != 0 || lon != 0;
    }
}

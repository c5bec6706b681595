/*
 * Builds a GeoJSON FeatureCollection string with one Point feature per temple that has a valid
 * coordinate pair. Each feature carries the temple's id, name, location and two tooltip texts as
 * properties. Temples without a valid pair are left out, and an empty input still yields a
 * collection with an empty features array.
 */
using System.Text.Json;

namespace TempleTour.Catalog;

// The temples catalog as GeoJSON (RFC 7946: [longitude, latitude]) for a
// map pin layer.
public static class TempleGeoJson
{
    public static string Create(IEnumerable<TempleRecord> temples)
    {
        List<object> features = new();
        foreach (TempleRecord temple in temples)
        {
            if (!Coord.IsValid(temple.Latitude, temple.Longitude))
            {
                continue;
            }

            // Longitude comes first, so latitude 40.4 and longitude -111.9 become [-111.9, 40.4].
            // The .Value reads are reached only after Coord.IsValid has confirmed that both values
            // are present.
            features.Add(new
            {
                type = "Feature",
                geometry = new
                {
                    type = "Point",
                    coordinates = new[] { temple.Longitude.Value, temple.Latitude.Value },
                },
                properties = new
                {
                    templeId = temple.Id,
                    name = temple.Name,
                    location = temple.Location,
                    constructionBegan = TooltipText.ConstructionBegan(temple),
                    open = TooltipText.Opening(temple),
                },
            });
        }

        return JsonSerializer.Serialize(new
        {
            type = "FeatureCollection",
            features,
        });
    }
}

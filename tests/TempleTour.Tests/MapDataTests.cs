/*
 * Checks the map's output and storage: icon scaling by zoom, the GeoJSON written for map pins, and
 * CatalogStore's save and load round trip.
 */
using System.Text.Json;
using TempleTour.Catalog;

namespace TempleTour.Tests;

public class IconScaleTests
{
    [Fact]
    public void ForZoomClampsAtBothEndsAndInterpolatesBetweenStops()
    {
        Assert.Equal(new IconFrame(2.5, 1, 0, 0), IconScale.ForZoom(0));
        Assert.Equal(new IconFrame(0, 0, 32, 1), IconScale.ForZoom(20));
        // Zooms 0 and 20 lie beyond the stops and get the end frames; 7.5 falls between stops and
        // gets a blended frame.
        Assert.Equal(new IconFrame(3.5, 0.5, 13, 0.575), IconScale.ForZoom(7.5));
    }
}

public class TempleGeoJsonTests
{
    [Fact]
    public void CreateWritesPinsForValidPointsWithTooltipDates()
    {
        var temples = new[]
        {
            new TempleRecord { Id = "a", Name = "A", Location = "Here", Latitude = 40, Longitude = -111, Groundbreaking = new DateOnly(1970, 5, 1), Dedicated = new DateOnly(1972, 2, 9) },
            new TempleRecord { Id = "b", Name = "B", Location = "There", Latitude = 10, Longitude = 20, ScheduledOpen = new DateOnly(2099, 6, 2) },
            new TempleRecord { Id = "c", Latitude = 0, Longitude = 0 },
            new TempleRecord { Id = "d" }
        };

        using var document = JsonDocument.Parse(TempleGeoJson.Create(temples));
        var features = document.RootElement.GetProperty("features").EnumerateArray().ToList();

        // Only a and b become pins: c sits at 0,0, which is rejected as a point, and d has none.
        Assert.Equal(2, features.Count);
        // GeoJSON puts longitude first, so latitude 40 and longitude -111 are written [-111,40].
        Assert.Equal("[-111,40]", features[0].GetProperty("geometry").GetProperty("coordinates").GetRawText());
        Assert.Equal("""{"templeId":"a","name":"A","location":"Here","constructionBegan":"May 1, 1970","open":"February 9, 1972"}""",
            features[0].GetProperty("properties").GetRawText());
        // With no dedication, "open" shows b's ScheduledOpen, and its unknown groundbreaking is
        // written as null rather than left out.
        Assert.Equal("""{"templeId":"b","name":"B","location":"There","constructionBegan":null,"open":"June 2, 2099"}""",
            features[1].GetProperty("properties").GetRawText());
    }
}

public class CatalogStoreTests
{
    [Fact]
    public void SaveThenLoadGivesTheRecordsBack()
    {
        // The directory does not exist yet, so Save has to create it.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "temples.json");
        var store = new CatalogStore(path);
        var temples = new[]
        {
            new TempleRecord { Id = "a", Latitude = 1.5, Longitude = 2.5, Precision = CoordinatePrecision.Site, Group = TempleGroup.BeingRenovated, Dedicated = new DateOnly(1972, 2, 9) },
            new TempleRecord { Id = "b", PlaceQuery = null }
        };

        store.Save(temples);

        Assert.Equal(temples, store.Load());
        // Save leaves no ".tmp" file beside the target.
        Assert.False(File.Exists(path + ".tmp"));
    }

    [Fact]
    public void MissingOrCorruptFileLoadsEmpty()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
        // A missing file and unparseable JSON both load as an empty catalog instead of throwing.
        Assert.Empty(new CatalogStore(path).Load());
        File.WriteAllText(path, "{ not json");
        Assert.Empty(new CatalogStore(path).Load());
    }
}

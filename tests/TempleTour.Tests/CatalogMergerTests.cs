/*
 * Checks CatalogMerger's three merge steps on small hand-built catalogs: rebuilding from the
 * official list, laying temple database facts over the result, and setting a geocoded point. Whole
 * records or tuples are compared, so any field a merge changes unexpectedly fails the test.
 */
using TempleTour.Catalog;

namespace TempleTour.Tests;

public class CatalogMergerTests
{
    /// <summary>
    /// The default location "Here" equals the PlaceQuery used below, so a Place point is kept
    /// unless a test passes another location.
    /// </summary>
    private static OfficialTemple Listed(string id, string location = "Here", TempleGroup group = TempleGroup.Announced,
        DateOnly? date = null, bool future = false) =>
        new(id, id + " Temple", location, "https://www.churchofjesuschrist.org/temples/details/" + id, group, date, future);

    [Fact]
    public void ApplyOfficialListCarriesKnownTemplesByExactAndLooseId()
    {
        var previous = new[]
        {
            new TempleRecord { Id = "a", Latitude = 1, Longitude = 2, Precision = CoordinatePrecision.Site, Groundbreaking = new DateOnly(1990, 1, 1) },
            new TempleRecord { Id = "nuku'alofa", Latitude = 3, Longitude = 4, Precision = CoordinatePrecision.Place, PlaceQuery = "Here" },
            new TempleRecord { Id = "gone" }
        };

        // "a" matches exactly and keeps its Site point and groundbreaking although its location
        // moved; "nuku'alofa" matches "nukualofa" loosely and takes the listed id; "gone" is not
        // listed and drops out, and the result follows the list's order.
        var merged = CatalogMerger.ApplyOfficialList(previous, new[] { Listed("a", "Moved"), Listed("nukualofa") });

        Assert.Equal(new[] { "a", "nukualofa" }, merged.Select(temple => temple.Id));
        Assert.Equal((1d, 2d, CoordinatePrecision.Site), (merged[0].Latitude, merged[0].Longitude, merged[0].Precision));
        Assert.Equal(new DateOnly(1990, 1, 1), merged[0].Groundbreaking);
        Assert.Equal((3d, 4d, "Here"), (merged[1].Latitude, merged[1].Longitude, merged[1].PlaceQuery));
    }

    [Fact]
    public void ApplyOfficialListDropsPlacePointWhenLocationChanged()
    {
        var previous = new[] { new TempleRecord { Id = "a", Latitude = 3, Longitude = 4, Precision = CoordinatePrecision.Place, PlaceQuery = "Old" } };

        var temple = Assert.Single(CatalogMerger.ApplyOfficialList(previous, new[] { Listed("a", "New") }));

        // A Place point belongs to the query that found it: with PlaceQuery "Old" against location
        // "New", the point, precision and query are all cleared.
        Assert.Equal((null, null, CoordinatePrecision.None, null),
            (temple.Latitude, temple.Longitude, temple.Precision, temple.PlaceQuery));
    }

    [Fact]
    public void ApplyOfficialListKeepsEarliestDedicationAndSchedulesFutureOpenings()
    {
        var previous = new[]
        {
            new TempleRecord { Id = "old", Dedicated = new DateOnly(1980, 1, 1) },
            new TempleRecord { Id = "new", Dedicated = new DateOnly(2020, 1, 1) }
        };
        var official = new[]
        {
            Listed("old", group: TempleGroup.InOperation, date: new DateOnly(1985, 1, 1)),
            Listed("new", group: TempleGroup.InOperation, date: new DateOnly(2010, 1, 1)),
            Listed("soon", group: TempleGroup.UnderConstruction, date: new DateOnly(2099, 1, 1), future: true)
        };

        var merged = CatalogMerger.ApplyOfficialList(previous, official);

        // The earlier dedication wins: "old" keeps its stored 1980 over the listed 1985, and "new"
        // takes the listed 2010 over its stored 2020; the future "soon" gets its date only as
        // ScheduledOpen.
        Assert.Equal(new DateOnly?[] { new(1980, 1, 1), new(2010, 1, 1), null }, merged.Select(temple => temple.Dedicated));
        Assert.Equal(new DateOnly?[] { null, null, new(2099, 1, 1) }, merged.Select(temple => temple.ScheduledOpen));
    }

    [Fact]
    public void ApplyOfficialListWithEmptyListChangesNothing()
    {
        var previous = new[] { new TempleRecord { Id = "a" } };

        // The same instance comes back, not a copy, so an empty list leaves the catalog as it was.
        Assert.Same(previous, CatalogMerger.ApplyOfficialList(previous, Array.Empty<OfficialTemple>()));
    }

    [Fact]
    public void ApplySiteFactsPointsWinAsSite()
    {
        var current = new[]
        {
            new TempleRecord { Id = "a", Latitude = 3, Longitude = 4, Precision = CoordinatePrecision.Place, Dedicated = new DateOnly(1990, 1, 1) },
            new TempleRecord { Id = "b", Latitude = 5, Longitude = 6, Precision = CoordinatePrecision.Place }
        };
        var facts = new[]
        {
            new TempleDbFact("a", 10, 20, new DateOnly(1988, 1, 1), new DateOnly(1991, 1, 1)),
            new TempleDbFact("b", null, null, null, null)
        };

        var merged = CatalogMerger.ApplySiteFacts(current, facts);

        // The fact's point replaces a Place point as Site and sets the groundbreaking, but the
        // stored 1990 dedication stays over the later 1991; "b", whose facts are all null, is
        // unchanged.
        Assert.Equal(current[0] with { Latitude = 10, Longitude = 20, Precision = CoordinatePrecision.Site, Groundbreaking = new DateOnly(1988, 1, 1) }, merged[0]);
        Assert.Equal(current[1], merged[1]);
    }

    [Fact]
    public void ApplyPlaceLeavesSitePointsAlone()
    {
        var current = new[]
        {
            new TempleRecord { Id = "a", Latitude = 1, Longitude = 2, Precision = CoordinatePrecision.Site },
            new TempleRecord { Id = "b" }
        };

        var site = CatalogMerger.ApplyPlace(current, "a", "Here", 7, 8);
        var place = CatalogMerger.ApplyPlace(current, "b", "There", 7, 8);

        // A geocode never overwrites a Site point; an unplaced temple gets the point as Place,
        // with the queried location kept as PlaceQuery.
        Assert.Equal(current, site);
        Assert.Equal(current[1] with { Latitude = 7, Longitude = 8, Precision = CoordinatePrecision.Place, PlaceQuery = "There" }, place[1]);
    }
}

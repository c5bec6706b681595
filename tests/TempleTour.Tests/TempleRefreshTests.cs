/*
 * Runs TempleRefresh end to end against StubServer on a local port, with all three source
 * addresses pointed at it through environment variables, and checks the batches passed to the
 * callback. Further tests show that a refused geocode skips only that temple and that cancellation
 * ends the run.
 */
using System.Net;
using System.Text.Json;
using TempleSources;
using TempleTour.Catalog;

namespace TempleTour.Tests;

public class TempleRefreshTests
{
    [Fact]
    public async Task RunFillsTheCatalogFromTheThreeSources()
    {
        await using var sources = await StartSourcesAsync();
        var store = new CatalogStore(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "temples.json"));
        var batches = new List<IReadOnlyList<TempleRecord>>();
        string geojson = null;
        using var http = new HttpClient();

        // What MapPage.OnBatch does with each batch: store it, then turn it into the map's pins.
        await new TempleRefresh(http).RunAsync(Array.Empty<TempleRecord>(), (catalog, _) =>
        {
            batches.Add(catalog);
            store.Save(catalog);
            geojson = TempleGeoJson.Create(catalog);
            return Task.CompletedTask;
        }, CancellationToken.None);

        // Three batches arrive because TEMPLETOUR_TEMPLE_DB is set: one after the official list,
        // one after the database facts, and one after geocoding.
        Assert.Equal(3, batches.Count);
        var temples = batches[^1].ToDictionary(temple => temple.Id);
        Assert.Equal(new[] { TempleGroup.InOperation, TempleGroup.BeingRenovated, TempleGroup.UnderConstruction, TempleGroup.Announced },
            batches[^1].Select(temple => temple.Group));
        // Points from the database arrive as Site.
        Assert.Equal((40.2497, -111.6487, CoordinatePrecision.Site), (temples["provo-utah"].Latitude, temples["provo-utah"].Longitude, temples["provo-utah"].Precision));
        Assert.Equal((new DateOnly(1969, 9, 15), new DateOnly(1972, 2, 9)), (temples["provo-utah"].Groundbreaking, temples["provo-utah"].Dedicated));
        Assert.Equal((40.7704, -111.8919, CoordinatePrecision.Site), (temples["salt-lake"].Latitude, temples["salt-lake"].Longitude, temples["salt-lake"].Precision));
        // Tonga has no database point, so the geocoder gives it a Place point with its location as
        // PlaceQuery; Cusco stays without a point.
        var tonga = temples["nuku'alofa-tonga"];
        Assert.Equal((-21.1393, -175.2049, CoordinatePrecision.Place, "Nuku'alofa, Tonga", new DateOnly(2099, 6, 1)),
            (tonga.Latitude, tonga.Longitude, tonga.Precision, tonga.PlaceQuery, tonga.ScheduledOpen));
        Assert.Equal((null, CoordinatePrecision.None), (temples["cusco-peru"].Latitude, temples["cusco-peru"].Precision));
        // Three pins are written, one for each temple with a valid point.
        Assert.Equal(3, JsonDocument.Parse(geojson).RootElement.GetProperty("features").GetArrayLength());
        Assert.Equal(batches[^1], store.Load());
    }

    [Fact]
    public async Task RunKeepsThePointsFoundWhenTheGeocoderRefusesARequest()
    {
        await using var sources = await StartSourcesAsync();
        IReadOnlyList<TempleRecord> last = null;
        using var http = new HttpClient(new RefusingCusco());

        await new TempleRefresh(http).RunAsync(Array.Empty<TempleRecord>(), (catalog, _) =>
        {
            last = catalog;
            return Task.CompletedTask;
        }, CancellationToken.None);

        // The refused Cusco request is skipped, and Tonga's geocoded point still reaches the final
        // batch.
        Assert.Equal(-21.1393, last.Single(temple => temple.Id == "nuku'alofa-tonga").Latitude);
    }

    [Fact]
    public async Task RunEndsWhenCancelled()
    {
        using var http = new HttpClient();

        // With an already-cancelled token the first request throws, so no source needs to be
        // running and onBatch is never called.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new TempleRefresh(http).RunAsync(
            Array.Empty<TempleRecord>(), (_, _) => Task.CompletedTask, new CancellationToken(true)));
    }

    private static async Task<Microsoft.AspNetCore.Builder.WebApplication> StartSourcesAsync()
    {
        // Port 0 lets the system pick a free port, and Urls then reports the real address.
        var sources = StubServer.Create(["--urls", "http://127.0.0.1:0"]);
        await sources.StartAsync();
        var origin = sources.Urls.Single();
        // These variables are process-wide and stay set after the test, so other tests in the
        // process see them too.
        Environment.SetEnvironmentVariable("TEMPLETOUR_OFFICIAL_LIST", origin + "/temples");
        Environment.SetEnvironmentVariable("TEMPLETOUR_TEMPLE_DB", origin + "/api/temples");
        Environment.SetEnvironmentVariable("TEMPLETOUR_GEOCODER", origin + "/search");
        return sources;
    }

    // A geocoder that throttles: it answers the query for Cusco, the last temple without a point, with 429.
    private sealed class RefusingCusco() : DelegatingHandler(new HttpClientHandler())
    {
        /// <summary>
        /// A 429 makes EnsureSuccessStatusCode throw HttpRequestException, which RunAsync catches.
        /// The escaped query keeps the letters of "Cusco", so Contains still finds it.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            request.RequestUri.Query.Contains("Cusco")
                ? Task.FromResult(new HttpResponseMessage(HttpStatusCode.TooManyRequests))
                : base.SendAsync(request, cancellationToken);
    }
}

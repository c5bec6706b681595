using System.Text.Json;

namespace TempleTour.Catalog;

/// <summary>
/// The background refresh: the official list, then the temple database, then a geocode of each
/// temple still without a point. The catalog so far is handed on after each step. Each source's
/// address comes from an environment variable, so that a run can point it elsewhere.
/// </summary>
public sealed class TempleRefresh
{
    private const string UserAgent = "TempleTour/1.0";

    private readonly HttpClient _http;

    public TempleRefresh(HttpClient http)
    {
        _http = http;
    }

    public async Task RunAsync(
        IReadOnlyList<TempleRecord> current,
        Func<IReadOnlyList<TempleRecord>, CancellationToken, Task> onBatch,
        CancellationToken cancellationToken)
    {
        // An unset or empty variable falls back to the default address.
        var listUrl = Setting("TEMPLETOUR_OFFICIAL_LIST", OfficialListParser.Origin + "/temples");
        var html = await GetAsync(listUrl, cancellationToken).ConfigureAwait(false);
        var official = OfficialListParser.Parse(html, DateOnly.FromDateTime(DateTime.Today));
        var catalog = CatalogMerger.ApplyOfficialList(current, official);
        // onBatch sees each partial catalog; a later step that throws leaves the earlier batches
        // delivered.
        await onBatch(catalog, cancellationToken).ConfigureAwait(false);

        // The temple database has no public address, so this step runs only when one is set.
        var databaseUrl = Setting("TEMPLETOUR_TEMPLE_DB", null);
        if (databaseUrl is not null)
        {
            var facts = new List<TempleDbFact>();
            // Pages count from 1 and go on while the last page reports more; a failing page throws
            // out before any fact is applied.
            var page = 0;
            string json;
            do
            {
                page++;
                json = await GetAsync($"{databaseUrl}?page={page}", cancellationToken).ConfigureAwait(false);
                facts.AddRange(TempleDbParser.Parse(json));
            }
            while (TempleDbParser.HasMore(json));
            catalog = CatalogMerger.ApplySiteFacts(catalog, facts);
            await onBatch(catalog, cancellationToken).ConfigureAwait(false);
        }

        // The query is the Location itself: ApplyOfficialList compares PlaceQuery with it.
        var geocoderUrl = Setting("TEMPLETOUR_GEOCODER", "https://nominatim.openstreetmap.org/search");
        // Taken before the loop, so the list does not change as catalog is reassigned.
        var unplaced = catalog
            .Where(temple => !Coord.IsValid(temple.Latitude, temple.Longitude)
                && !string.IsNullOrWhiteSpace(temple.Location))
            .ToList();
        foreach (var temple in unplaced)
        {
            var query = $"{geocoderUrl}?format=json&limit=1&q={Uri.EscapeDataString(temple.Location)}";
            string json;
            try
            {
                // Only HttpRequestException is skipped, which includes a non-success status;
                // cancellation still ends the run.
                json = await GetAsync(query, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
                // A refused request (a throttled one, say) leaves this temple unplaced; the rest go on.
                continue;
            }
            using var document = JsonDocument.Parse(json);
            var results = document.RootElement;
            if (results.ValueKind != JsonValueKind.Array || results.GetArrayLength() == 0)
                continue;
            // Nominatim gives lat and lon as strings; ReadDouble takes string values too.
            if (TempleDbParser.ReadDouble(results[0], "lat") is { } latitude
                && TempleDbParser.ReadDouble(results[0], "lon") is { } longitude)
                catalog = CatalogMerger.ApplyPlace(catalog, temple.Id, temple.Location, latitude, longitude);
        }
        // Sent even when no geocode succeeded, so a run ends with two or three batches.
        await onBatch(catalog, cancellationToken).ConfigureAwait(false);
    }

    private async Task<string> GetAsync(string url, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        // HttpClient sends no User-Agent by default, so every source gets this one.
        request.Headers.UserAgent.ParseAdd(UserAgent);
        using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
    }

    private static string Setting(string name, string fallback) =>
        Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : fallback;
}

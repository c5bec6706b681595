// A stand-in for the three sources TempleRefresh reads, none of which can be reached here: the
// Church's temple list page, the temple database and the geocoder. All it serves is computed
// from temples.json beside it.
using System.Net;
using System.Text.Json.Nodes;

namespace TempleSources;

public static class StubServer
{
    private const int PageSize = 2;

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "temples.json")));
        var listed = data["temples"].AsArray();
        var database = data["database"].AsArray();
        var places = data["places"].AsArray();

        // The official list page: a row per temple, in the markup OfficialListParser reads.
        app.MapGet("/temples", () => Results.Content(
            "<html><body>" + string.Concat(listed.Select(Row)) + "</body></html>", "text/html"));

        // The temple database's list, a page at a time.
        app.MapGet("/api/temples", (int page) => Results.Content(new JsonObject
        {
            ["temples"] = new JsonArray(database.Skip((page - 1) * PageSize).Take(PageSize)
                .Select(record => record.DeepClone()).ToArray()),
            ["pagination"] = new JsonObject { ["hasMore"] = page * PageSize < database.Count }
        }.ToJsonString(), "application/json"));

        // The geocoder: the places whose name is the query, case aside.
        app.MapGet("/search", (string q) => Results.Content(new JsonArray(places
            .Where(place => string.Equals((string)place["display_name"], q, StringComparison.OrdinalIgnoreCase))
            .Select(place => place.DeepClone()).ToArray()).ToJsonString(), "application/json"));

        return app;
    }

    public static void Main(string[] args) => Create(args).Run();

    private static string Row(JsonNode temple) =>
        $"<a class=\"DataList_templeName__x\" href=\"/temples/details/{Text(temple, "slug")}?lang=eng\"><span>{Text(temple, "name")}</span></a>" +
        $"<span class=\"DataList_templeLocation__x\">{Text(temple, "location")}</span>" +
        $"<span class=\"DataList_dedicated__x\">{Text(temple, "status")}</span>\n";

    private static string Text(JsonNode temple, string name) => WebUtility.HtmlEncode((string)temple[name]);
}

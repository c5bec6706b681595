namespace TempleTour.Catalog;

using System.Net;
using System.Text.RegularExpressions;

/// <summary>
/// One temple exactly as churchofjesuschrist.org lists it. This type carries no coordinates.
/// </summary>
public sealed record OfficialTemple(
    string Id,
    string Name,
    string Location,
    string OfficialUrl,
    TempleGroup Group,
    DateOnly? ListDate,
    bool IsFuture);

/// <summary>
/// Reads the temple list page the dashboard calls its source of truth:
/// <c>https://www.churchofjesuschrist.org/temples</c>.
///
/// One row per temple, each row carrying its name, its location and its status in separate spans.
/// </summary>
public static partial class OfficialListParser
{
    /// <summary>
    /// Every URL this parser accepts is rebuilt on this origin, whatever host the href named.
    /// </summary>
    public const string Origin = "https://www.churchofjesuschrist.org";

    // Anchored on the class names of the name, location and status spans. The markup is not
    // trusted: every captured group is HTML-decoded, the status is classified against a fixed
    // vocabulary (`StatusGroups.Classify`), and a row whose href is not an official temple URL is
    // dropped.
    [GeneratedRegex(@"<a\s+(?<attrs>[^>]*\bclass=""[^""]*DataList_templeName[^""]*""[^>]*)>\s*<span>(?<name>[^<]*)</span>\s*</a>\s*<span[^>]*\bclass=""[^""]*DataList_templeLocation[^""]*""[^>]*>(?<location>[^<]*)</span>\s*<span[^>]*\bclass=""[^""]*DataList_dedicated[^""]*""[^>]*>(?<status>[^<]*)</span>",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RowPattern();

    [GeneratedRegex(@"href=""([^""]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex HrefPattern();

    // Captures everything after `/temples/details/` up to a quote, a query or a fragment.
    [GeneratedRegex(@"/temples/details/([^""?#]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex SlugPattern();

    /// <summary>
    /// A row matches only when the name, location and status spans follow each other in that order.
    /// When an id repeats, the first row wins and later rows are skipped.
    /// </summary>
    public static IReadOnlyList<OfficialTemple> Parse(string html, DateOnly today)
    {
        if (string.IsNullOrWhiteSpace(html))
        {
            return Array.Empty<OfficialTemple>();
        }

        var temples = new List<OfficialTemple>();
        // Ordinal comparison is enough because ids come out of Slug.Normalize already lowercased.
        var seenIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (Match row in RowPattern().Matches(html))
        {
            // The id is added to seenIds only after the href is accepted, so a rejected row never
            // blocks a later valid row with the same id.
            if (!TryReadHref(row.Groups["attrs"].Value, out string id, out string officialUrl)
                || !seenIds.Add(id))
            {
                continue;
            }
            string name = Clean(row.Groups["name"].Value);
            string location = Clean(row.Groups["location"].Value);
            // Passing today lets a dated status split into in operation or future.
            ClassifiedStatus status = StatusGroups.Classify(Clean(row.Groups["status"].Value), today);
            temples.Add(new OfficialTemple(id, name, location, officialUrl, status.Group, status.Date, status.IsFuture));
        }
        return temples;
    }

    /// <summary>
    /// Extracts an official temple's identity from a row's anchor element.
    ///
    /// Rows whose href is not an official temple URL are DROPPED here rather than normalized into
    /// looking like one.
    /// </summary>
    public static bool TryReadHref(string attrs, out string id, out string officialUrl)
    {
        id = "";
        officialUrl = "";

        // Only the first href in the anchor's attributes is read.
        Match href = HrefPattern().Match(attrs);
        if (!href.Success)
        {
            return false;
        }

        // Entities such as &amp; are decoded before the slug is matched.
        string raw = WebUtility.HtmlDecode(href.Groups[1].Value).Trim();
        Match slug = SlugPattern().Match(raw);
        if (!slug.Success)
        {
            return false;
        }

        // The path keeps its original case and encoding for the URL, while the id is normalized.
        string path = slug.Groups[1].Value.Trim().Trim('/');
        id = Slug.Normalize(path);
        // A path made only of hyphens, such as "-", normalizes to empty and is rejected.
        if (id.Length == 0)
        {
            return false;
        }

        // The URL is rebuilt from the captured path as written, not from the normalized id.
        officialUrl = Origin + "/temples/details/" + path.TrimEnd() + "?lang=eng";

        // Refuse anything that is not an official temple URL.
        return ChurchUrl.IsOfficial(officialUrl);
    }

    /// <summary>
    /// Inner no-break spaces become plain spaces, so names and locations read as ordinary text.
    /// </summary>
    static string Clean(string value) => WebUtility.HtmlDecode(value).Replace('\u00A0', ' ').Trim();
}

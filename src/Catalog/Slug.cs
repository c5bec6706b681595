namespace TempleTour.Catalog;

using System.Net;

/// <summary>
/// Temple ids are the URL leaves churchofjesuschrist.org uses — "manchester-england",
/// "quetzaltenango-guatemala". Normalise every id the same way — once, here.
/// </summary>
public static class Slug
{
    // TRUST: attacker-controlled-input -- churchofjesuschrist.org href slugs are normalized here.
    public static string Normalize(string slug)
    {
        if (string.IsNullOrWhiteSpace(slug))
        {
            return "";
        }
        // Hrefs may be percent-encoded; decode before comparing.
        string s = WebUtility.UrlDecode(slug).Trim().ToLowerInvariant();
        // Decoding runs first, so an encoded %3F also cuts the query here, and '+' has already
        // become a space.
        int q = s.IndexOf('?');
        if (q >= 0)
        {
            s = s[..q];
        }
        s = s.Trim('/');
        // Full paths and bare leaves normalize to the same id.
        if (s.StartsWith("temples/details/", StringComparison.Ordinal))
        {
            s = s["temples/details/".Length..];
        }
        // Trailing hyphens are dropped, so "manchester-england-" becomes "manchester-england".
        return s.Trim().TrimEnd('-');
    }

    /// <summary>
    /// The same id with every apostrophe (plain or U+2019) removed, for COMPARISON only.
    /// Never use the result as an id — `Normalize` stays exact.
    /// </summary>
    public static string Loose(string slug) => Normalize(slug).Replace("'", "", StringComparison.Ordinal).Replace("\u2019", "", StringComparison.Ordinal);
}

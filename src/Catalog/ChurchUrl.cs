namespace TempleTour.Catalog;

/// <summary>Shared HTTPS host check for Church-published event URLs.</summary>
public static class ChurchUrl
{
    /// <summary>
    /// A usable official source for a "Learn more" link: HTTPS on
    /// <c>churchofjesuschrist.org</c> or one of its subdomains.
    /// </summary>
    public static bool IsOfficial(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return false;
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return false;
        if (!uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            return false;
        // Internationalised hosts are compared in their ASCII form, so Unicode lookalikes do not
        // match.
        var host = uri.IdnHost;
        // The leading dot stops a host such as "xchurchofjesuschrist.org" from passing.
        return host.Equals("churchofjesuschrist.org", StringComparison.OrdinalIgnoreCase)
               || host.EndsWith(".churchofjesuschrist.org", StringComparison.OrdinalIgnoreCase);
    }
}

using System.Globalization;
using System.Text.RegularExpressions;

namespace TempleTour.Catalog;

/// <summary>
/// Church-website event dates: full calendar dates only — never ranges.
/// </summary>
public static partial class ChurchDate
{
    /// <summary>
    /// A fixed en-US culture lets English month names parse whatever the device culture is.
    /// </summary>
    private static readonly CultureInfo English = CultureInfo.GetCultureInfo("en-US");

    private static readonly string[] Formats =
    {
        "MMMM d, yyyy", "MMMM dd, yyyy", "MMM d, yyyy", "MMM dd, yyyy",
        "d MMMM yyyy", "dd MMMM yyyy"
    };

    /// <summary>Parse one of the accepted display formats into a calendar date.</summary>
    public static bool TryParse(string? text, out DateOnly date)
    {
        date = default;
        if (string.IsNullOrWhiteSpace(text))
            return false;

        // Normalise non-breaking spaces before deciding it is a range.
        var normalized = text.Trim()
            .Replace('\u00A0', ' ');

        // An en dash, an em dash or " to " marks a range, which is rejected rather than read as
        // its first date.
        if (normalized.Contains('–') || normalized.Contains('—') ||
            normalized.Contains(" to ", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (DateTime.TryParseExact(normalized, Formats, English,
                DateTimeStyles.AllowWhiteSpaces, out var parsed))
        {
            date = DateOnly.FromDateTime(parsed);
            return true;
        }

        // Only fall back to a loose parse when a four-digit year is present.
        if (!YearPattern().IsMatch(normalized))
            return false;

        // Without a year the loose parse would fill in the current year, so "March 3" alone is
        // refused.
        if (DateTime.TryParse(normalized, English,
                DateTimeStyles.AllowWhiteSpaces, out var loose))
        {
            date = DateOnly.FromDateTime(loose);
            return true;
        }

        return false;
    }

    /// <summary>Format a date as month, day and year.</summary>
    public static string Format(DateOnly date) =>
        date.ToString("MMMM d, yyyy", English);

    [GeneratedRegex(@"\b\d{4}\b")]
    private static partial Regex YearPattern();
}

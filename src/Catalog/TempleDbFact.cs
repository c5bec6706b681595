/*
 * Turns temple-database JSON into TempleDbFact records and reads the pagination flag of a list
 * page. Parse accepts either a single "temple" object or a "temples" array and hands each element
 * to ReadTemple, which may reject it. ReadTemple uses ReadDouble for coordinates and keeps them
 * only as a valid pair. Blank or malformed JSON, or a root of the wrong shape, yields an empty
 * list or false.
 */
using System.Globalization;
using System.Text.Json;

namespace TempleTour.Catalog;

// Per-temple facts from the temple database: coordinates plus the two
// timeline milestones.
public sealed record TempleDbFact(
    string Id,
    double? Latitude,
    double? Longitude,
    DateOnly? Groundbreaking,
    DateOnly? Dedicated);

public static class TempleDbParser
{
    /// <summary>
    /// Returns at most one record for the "temple" shape, and one record per accepted array element
    /// for the "temples" shape, in array order.
    /// </summary>
    public static IReadOnlyList<TempleDbFact> Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return Array.Empty<TempleDbFact>();
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                return Array.Empty<TempleDbFact>();
            }

            // A "temple" object takes precedence when both shapes are present. If ReadTemple
            // rejects it, the result is an empty list, and the "temples" array is not read.
            if (root.TryGetProperty("temple", out JsonElement tpl) &&
                tpl.ValueKind == JsonValueKind.Object)
            {
                TempleDbFact record = ReadTemple(tpl);
                return record is null ? Array.Empty<TempleDbFact>() : [record];
            }

            if (!root.TryGetProperty("temples", out JsonElement temples) ||
                temples.ValueKind != JsonValueKind.Array)
            {
                return Array.Empty<TempleDbFact>();
            }

            List<TempleDbFact> records = new();
            foreach (JsonElement item in temples.EnumerateArray())
            {
                TempleDbFact record = ReadTemple(item);
                if (record is not null)
                {
                    records.Add(record);
                }
            }

            return records;
        }
        catch (JsonException)
        {
            // Malformed JSON is treated the same as blank input, so callers see no records rather
            // than an error.
            return Array.Empty<TempleDbFact>();
        }
    }

    // True when another page of the temple list exists (pagination.hasMore).
    public static bool HasMore(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return false;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            // Only a JSON literal true counts. A string "true", or a missing pagination object,
            // gives false.
            return document.RootElement.TryGetProperty("pagination", out JsonElement pagination) &&
                   pagination.TryGetProperty("hasMore", out JsonElement more) &&
                   more.ValueKind == JsonValueKind.True;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null when the id is missing or normalizes to an empty string, which tells Parse to
    /// skip the item.
    /// </summary>
    private static TempleDbFact ReadTemple(JsonElement item)
    {
        if (!item.TryGetProperty("id", out JsonElement idProp))
        {
            return null;
        }

        string id = Slug.Normalize(idProp.GetString());
        if (id.Length == 0)
        {
            return null;
        }

        double? latitude = null;
        double? longitude = null;
        if (item.TryGetProperty("location", out JsonElement location) &&
            location.ValueKind == JsonValueKind.Object)
        {
            latitude = ReadDouble(location, "latitude");
            longitude = ReadDouble(location, "longitude");
        }

        // Coordinates are kept or dropped as a pair. Latitude 40.4 with no longitude, or exactly
        // (0,0), leaves both null.
        if (!Coord.IsValid(latitude, longitude))
        {
            latitude = null;
            longitude = null;
        }

        DateOnly? groundbreaking = null;
        DateOnly? dedicated = null;
        if (item.TryGetProperty("timeline", out JsonElement timeline) &&
            timeline.ValueKind == JsonValueKind.Array)
        {
            // Entries without a milestone name, or with a date that ChurchDate.TryParse rejects,
            // are skipped. Names other than the two milestones are ignored.
            foreach (JsonElement milestone in timeline.EnumerateArray())
            {
                string name = milestone.TryGetProperty("milestone", out JsonElement nameProp)
                    ? nameProp.GetString()
                    : null;
                string date = milestone.TryGetProperty("date", out JsonElement dateProp)
                    ? dateProp.GetString()
                    : null;
                if (name is null || !ChurchDate.TryParse(date, out DateOnly parsed))
                {
                    continue;
                }

                if (name.Equals("Groundbreaking", StringComparison.OrdinalIgnoreCase))
                {
                    // The first Groundbreaking entry in array order is kept. For Dedicated, the
                    // earliest date is kept wherever it appears, so a later entry with an earlier
                    // date replaces the one already held.
                    groundbreaking ??= parsed;
                }
                else if (name.Equals("Dedicated", StringComparison.OrdinalIgnoreCase) &&
                         (dedicated is null || parsed < dedicated))
                {
                    dedicated = parsed;
                }
            }
        }

        return new TempleDbFact(id, latitude, longitude, groundbreaking, dedicated);
    }

    // Accepts a number or an invariant-culture numeric string ("40.409132").
    public static double? ReadDouble(JsonElement obj, string name)
    {
        if (!obj.TryGetProperty(name, out JsonElement prop))
        {
            return null;
        }

        if (prop.ValueKind == JsonValueKind.Number)
        {
            return prop.TryGetDouble(out double number) ? number : null;
        }

        // NumberStyles.Float allows a sign, an exponent and a decimal point but no group
        // separators, so "40,409132" yields null. Any other value kind, such as null or a boolean,
        // also yields null.
        if (prop.ValueKind == JsonValueKind.String &&
            double.TryParse(prop.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double text))
        {
            return text;
        }

        return null;
    }
}

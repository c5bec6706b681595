/*
 * Holds one temple's catalog entry: display text, an optional coordinate pair with its precision,
 * its group, an official link and optional milestone dates.
 */
namespace TempleTour.Catalog;

public sealed record TempleRecord
{
    /// <summary>
    /// String members default to empty rather than null, and Group defaults to Public when an
    /// initializer omits it.
    /// </summary>
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public string Location { get; init; } = "";
    public double? Latitude { get; init; }
    public double? Longitude { get; init; }
    public CoordinatePrecision Precision { get; init; }
    public TempleGroup Group { get; init; } = TempleGroup.Public;
    public string OfficialUrl { get; init; } = "";
    public DateOnly? Groundbreaking { get; init; }
    public DateOnly? Dedicated { get; init; }
    public DateOnly? ScheduledOpen { get; init; }

    // Address disambiguator (empty = none).
    public string PlaceQuery { get; init; } = "";
}

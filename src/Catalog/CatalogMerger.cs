namespace TempleTour.Catalog;

/// <summary>
/// Pure transforms over the temple catalog: official list merge, site facts overlay by id,
/// geocode precision promotion. No I/O.
/// </summary>
public static class CatalogMerger
{
    /// <summary>
    /// Rebuild the working catalog from the fetched official list. Known temples carry over
    /// their coordinates and dates by id; temples missing from the official list are not kept.
    /// </summary>
    public static IReadOnlyList<TempleRecord> ApplyOfficialList(
        IReadOnlyList<TempleRecord> previous, IReadOnlyList<OfficialTemple> official)
    {
        // An empty list returns the previous catalog, the same instance, instead of dropping every
        // temple, since temples absent from the list are not kept.
        if (official.Count == 0)
            return previous;

        // Exact id match is tried first, loose match second.
        var previousExact = Index(previous);
        // Keys are Slug.Loose forms, so "nuku'alofa" and "nukualofa" meet. When two previous ids
        // share a loose key, the later record wins.
        var previousLoose = IndexLoose(previous);

        var merged = new List<TempleRecord>(official.Count);
        var seen = new HashSet<string>(StringComparer.Ordinal);

        foreach (var incoming in official)
        {
            // A repeated official id keeps its first row only.
            if (!seen.Add(incoming.Id))
                continue;

            var matched = Find(previousExact, previousLoose, incoming.Id);
            var latitude = matched?.Latitude;
            var longitude = matched?.Longitude;
            var precision = matched?.Precision ?? CoordinatePrecision.None;
            var previousPlace = matched?.PlaceQuery;

            // A Place coordinate was geocoded from a location string; when the official
            // location differs, the cached point is stale and is discarded. Site precision
            // is kept as it is.
            if (precision == CoordinatePrecision.Place
                && !string.Equals(previousPlace, incoming.Location, StringComparison.Ordinal))
            {
                latitude = null;
                longitude = null;
                precision = CoordinatePrecision.None;
                previousPlace = null;
            }

            // Church dates are authoritative when present → keep the EARLIEST known date.
            var dedicated = matched?.Dedicated;
            // Rebuilt from the list on every run; a previous ScheduledOpen is never carried over.
            DateOnly? scheduled = null;

            // Example: known 1980 and list 1985 keep 1980; known 2020 and list 2010 give 2010.
            if (incoming.Group == TempleGroup.InOperation
                && incoming.ListDate is { } churchDate)
            {
                dedicated = Earlier(dedicated, churchDate);
            }
            else if (incoming.IsFuture)
            {
                // Only future rows can set a scheduled date.
                scheduled = incoming.ListDate;
            }

            merged.Add(new TempleRecord
            {
                Id = incoming.Id,
                Name = incoming.Name,
                Location = incoming.Location,
                Latitude = latitude,
                Longitude = longitude,
                Precision = precision,
                Group = incoming.Group,
                OfficialUrl = incoming.OfficialUrl,
                // Never drop a known date just because the refresh was thin.
                Groundbreaking = matched?.Groundbreaking,
                Dedicated = dedicated,
                ScheduledOpen = scheduled,
                // The query the coordinate is for travels with it.
                PlaceQuery = previousPlace
            });
        }

        return merged;
    }

    /// <summary>
    /// Merge curated site facts. Valid fact coordinates win and are marked Site precision;
    /// a fact groundbreaking date replaces the known one, a fact dedication date keeps the
    /// earlier of the two.
    /// </summary>
    public static IReadOnlyList<TempleRecord> ApplySiteFacts(
        IReadOnlyList<TempleRecord> current, IReadOnlyList<TempleDbFact> facts)
    {
        if (facts.Count == 0)
            return current;

        // A later fact with the same exact or loose id replaces an earlier one.
        var byId = new Dictionary<string, TempleDbFact>(StringComparer.Ordinal);
        var byLoose = new Dictionary<string, TempleDbFact>(StringComparer.Ordinal);
        foreach (var fact in facts)
        {
            byId[fact.Id] = fact;
            byLoose[Slug.Loose(fact.Id)] = fact;
        }

        return current.Select(temple =>
        {
            var fact = FindFact(byId, byLoose, temple.Id);
            if (fact is null)
                return temple;

            var latitude = temple.Latitude;
            var longitude = temple.Longitude;
            var precision = temple.Precision;
            // A fact without a valid point leaves the current point and its precision as they
            // were.
            if (Coord.IsValid(fact.Latitude, fact.Longitude))
            {
                latitude = fact.Latitude;
                longitude = fact.Longitude;
                precision = CoordinatePrecision.Site;
            }

            // Known dedication 1990 and fact 1991 give 1990; a null fact date keeps the known one.
            return temple with
            {
                Latitude = latitude,
                Longitude = longitude,
                Precision = precision,
                Groundbreaking = fact.Groundbreaking ?? temple.Groundbreaking,
                Dedicated = fact.Dedicated is { } row
                    ? Earlier(temple.Dedicated, row)
                    : temple.Dedicated
            };
        }).ToList();
    }

    /// <summary>
    /// Set a Place-precision coordinate for one temple from a geocoded location query.
    /// Site-precision temples are left untouched.
    /// </summary>
    public static IReadOnlyList<TempleRecord> ApplyPlace(
        IReadOnlyList<TempleRecord> current, string id, string locationQuery, double latitude, double longitude)
    {
        // An invalid point returns the input list itself, unchanged.
        if (!Coord.IsValid(latitude, longitude))
            return current;

        return current.Select(temple =>
        {
            // Exact id only, unlike the loose matching of the other merges; every record with this
            // id is updated.
            if (!string.Equals(temple.Id, id, StringComparison.Ordinal))
                return temple;
            // Site coordinates are never overwritten by a place geocode.
            if (temple.Precision == CoordinatePrecision.Site)
                return temple;
            return temple with
            {
                Latitude = latitude,
                Longitude = longitude,
                Precision = CoordinatePrecision.Place,
                PlaceQuery = locationQuery
            };
        }).ToList();
    }

    /// <summary>
    /// A null current gives the candidate; on a tie the existing date is kept.
    /// </summary>
    private static DateOnly Earlier(DateOnly? current, DateOnly candidate) =>
        current is { } existing && existing <= candidate ? existing : candidate;

    private static Dictionary<string, TempleRecord> Index(IReadOnlyList<TempleRecord> temples)
    {
        var map = new Dictionary<string, TempleRecord>(StringComparer.Ordinal);
        foreach (var temple in temples)
            map[temple.Id] = temple;
        return map;
    }

    private static Dictionary<string, TempleRecord> IndexLoose(IReadOnlyList<TempleRecord> temples)
    {
        var map = new Dictionary<string, TempleRecord>(StringComparer.Ordinal);
        foreach (var temple in temples)
            map[Slug.Loose(temple.Id)] = temple;
        return map;
    }

    /// <summary>
    /// An exact id match is preferred even when a different record has the same loose key.
    /// </summary>
    private static TempleRecord? Find(
        Dictionary<string, TempleRecord> byId, Dictionary<string, TempleRecord> byLoose, string id) =>
        byId.TryGetValue(id, out var exact) ? exact :
        byLoose.TryGetValue(Slug.Loose(id), out var loose) ? loose : null;

    private static TempleDbFact? FindFact(
        Dictionary<string, TempleDbFact> byId, Dictionary<string, TempleDbFact> byLoose, string id) =>
        byId.TryGetValue(id, out var exact) ? exact :
        byLoose.TryGetValue(Slug.Loose(id), out var loose) ? loose : null;
}

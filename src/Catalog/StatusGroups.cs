namespace TempleTour.Catalog;


/// <summary>A dashboard status string, classified.</summary>
public readonly record struct ClassifiedStatus(TempleGroup Group, DateOnly? Date, bool IsFuture);

/// <summary>Classifies the raw status strings the dashboard uses.</summary>
public static class StatusGroups
{
    /// <summary>
    /// Classifies a status string the way the dashboard listing groups it.
    ///
    /// Renovation and construction words decide first; "Announced" is announced; a date is in
    /// operation once it is on or before <paramref name="today"/> and under construction (in the
    /// future) after it. Anything else reads as Announced.
    /// </summary>
    public static ClassifiedStatus Classify(string cell, DateOnly today)
    {
        // A null cell reads as empty and falls through to Announced.
        string s = (cell ?? "").Trim().Replace('\u00A0', ' ');

        // "Renovation" is its own group.
        if (s.Equals("Renovation", StringComparison.OrdinalIgnoreCase) || s.Contains("renovat", StringComparison.OrdinalIgnoreCase))
        {
            // Renovation is checked first, so a status mentioning both renovation and construction
            // counts as renovated.
            return new(TempleGroup.BeingRenovated, null, false);
        }

        // "Opening Soon" counts as construction.
        if (s.Equals("Construction", StringComparison.OrdinalIgnoreCase)
            || s.Equals("Opening Soon", StringComparison.OrdinalIgnoreCase)
            || s.Contains("construct", StringComparison.OrdinalIgnoreCase)
            || s.Contains("opening soon", StringComparison.OrdinalIgnoreCase)
            || s.Contains("groundbreak", StringComparison.OrdinalIgnoreCase))
        {
            return new(TempleGroup.UnderConstruction, null, false);
        }

        // Keyword checks come before date parsing, so a cell holding a date next to "construction"
        // is never read as a date.
        if (s.Equals("Announced", StringComparison.OrdinalIgnoreCase))
        {
            return new(TempleGroup.Announced, null, false);
        }

        if (ChurchDate.TryParse(s, out DateOnly d))
        {
            // A date equal to today counts as in operation. Only a future date sets IsFuture.
            // Construction keywords leave it false.
            return d <= today
                ? new(TempleGroup.InOperation, d, false)
                : new(TempleGroup.UnderConstruction, d, true);
        }

        // An unrecognised status is Announced.
        return new(TempleGroup.Announced, null, false);
    }

    /// <summary>Tallies temples by group.</summary>
    public static TempleCounts Count(IEnumerable<TempleRecord> temples)
    {
        int op = 0, reno = 0, con = 0, ann = 0;
        foreach (TempleRecord t in temples)
        {
            // Every record lands in exactly one bucket, with unknown groups counted as Announced,
            // so Total always equals the number of records tallied.
            switch (t.Group)
            {
                case TempleGroup.InOperation: op++; break;
                case TempleGroup.BeingRenovated: reno++; break;
                case TempleGroup.UnderConstruction: con++; break;
                default: ann++; break;
            }
        }
        return new(op, reno, con, ann);
    }
}

/// <summary>
/// The four counts a status breakdown divides the temples into.
/// </summary>
public readonly record struct TempleCounts(int InOperation, int BeingRenovated, int UnderConstruction, int Announced)
{
    public int Total => InOperation + BeingRenovated + UnderConstruction + Announced;
}

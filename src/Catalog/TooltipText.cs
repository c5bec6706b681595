namespace TempleTour.Catalog;

// The dates a map pin's tooltip shows, as ChurchDate writes them; null when
// the date is unknown.
public static class TooltipText
{
    public static string ConstructionBegan(TempleRecord temple) => Format(temple.Groundbreaking);

    // The dedication date, or the scheduled opening of a temple not open yet.
    public static string Opening(TempleRecord temple) => Format(temple.Dedicated ?? temple.ScheduledOpen);

    /// <summary>
    /// Null, not an empty string, so the pin's property is written as JSON null.
    /// </summary>
    private static string Format(DateOnly? date) => date is { } value ? ChurchDate.Format(value) : null;
}

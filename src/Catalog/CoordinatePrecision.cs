namespace TempleTour.Catalog;

// Where a temple's point came from: nowhere yet, a geocoded location
// string, or the temple database's site coordinates.
public enum CoordinatePrecision
{
    None,
    Place,
    /// <summary>
    /// Site outranks Place: ApplyPlace never replaces a Site point.
    /// </summary>
    Site,
}

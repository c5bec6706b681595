namespace TempleTour.Catalog;

// The status group a temple is counted in.
public enum TempleGroup
{
    /// <summary>
    /// Being first, InOperation is default(TempleGroup).
    /// </summary>
    InOperation,
    BeingRenovated,
    UnderConstruction,
    Announced,
    Public,
}

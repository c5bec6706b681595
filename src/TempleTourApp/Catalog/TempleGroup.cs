namespace TempleTour.Catalog;

// The status group a temple is counted in. InOperation comes first: the
// merger reads the default value as a dated, in-operation temple.
public enum TempleGroup
{
    InOperation,
    BeingRenovated,
    UnderConstruction,
    Announced,
    Public,
}

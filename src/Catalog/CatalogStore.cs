using System.Text.Json;
using System.Text.Json.Serialization;

namespace TempleTour.Catalog;

/// <summary>
/// The on-disk catalog: a small JSON document holding the last merged temple list and the
/// moment it was refreshed. Schema-versioned so a future record change is a migration, not
/// a corrupt file.
/// </summary>
public sealed class CatalogFile
{
    public int Schema { get; set; } = 1;

    public DateTime RefreshedUtc { get; set; }

    public List<TempleRecord> Temples { get; set; } = new();
}

/// <summary>
/// Read/write the catalog, writing to a sibling file first and swapping it into place, so a
/// crash mid-refresh does not leave a half-written catalog behind.
/// </summary>
public sealed class CatalogStore
{
    /// <summary>
    /// Property and enum names are stored in camelCase, so changing either policy stops existing
    /// catalog files from reading back as before.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
    };

    private readonly string _path;

    public CatalogStore(string path)
    {
        _path = path;
    }

    /// <summary>
    /// The working catalog, or an empty catalog when nothing has been saved yet. A corrupt
    /// or unreadable file is treated as absent (the refresh rebuilds it) rather than thrown.
    /// </summary>
    public IReadOnlyList<TempleRecord> Load()
    {
        try
        {
            if (!File.Exists(_path))
                return Array.Empty<TempleRecord>();

            var json = File.ReadAllText(_path);
            var file = JsonSerializer.Deserialize<CatalogFile>(json, JsonOptions);
            // A document of just "null", or a null temples value, falls back to an empty list so
            // callers never receive null.
            return file?.Temples ?? new List<TempleRecord>();
        }
        catch (Exception error) when (error is JsonException or IOException or UnauthorizedAccessException)
        {
            return Array.Empty<TempleRecord>();
        }
    }

    /// <summary>
    /// Replace the catalog. Write to a sibling file first and only swap it into place once
    /// the write has completed.
    /// </summary>
    public void Save(IReadOnlyList<TempleRecord> temples)
    {
        var directory = Path.GetDirectoryName(_path);
        // A bare file name has no directory part, and creating a directory from an empty path
        // would throw.
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        var file = new CatalogFile
        {
            Schema = 1,
            RefreshedUtc = DateTime.UtcNow,
            Temples = temples.ToList()
        };

        var json = JsonSerializer.Serialize(file, JsonOptions);
        // The sibling file sits in the same directory, so the move below is a rename on the same
        // volume.
        var temporary = _path + ".tmp";

        File.WriteAllText(temporary, json);
        try
        {
            // Overwriting replaces the previous catalog in one step, so readers see either the old
            // file or the new one.
            File.Move(temporary, _path, overwrite: true);
        }
        catch (IOException)
        {
            // Move failed — copy over the destination, then delete the sibling file.
            File.Copy(temporary, _path, overwrite: true);
            // Runs only after the copy succeeds, so the complete sibling file survives if the copy
            // throws.
            File.Delete(temporary);
        }
    }
}

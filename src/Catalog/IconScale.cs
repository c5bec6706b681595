namespace TempleTour.Catalog;

using System.Text.Json;

/// <summary>The size the marker icons should be at a given map zoom level.</summary>
public readonly record struct IconFrame(double DotRadiusPx, double DotOpacity, double MoroniSizePx, double MoroniOpacity);

/// <summary>
/// How the map's pins should look at each zoom level.
/// </summary>
public static class IconScale
{
    /// <summary>Anchor stops, zoom → frame. Between stops the frame is interpolated linearly.</summary>
    public static IReadOnlyList<(double Zoom, IconFrame Frame)> Stops { get; } =
    [
        // ZOOM OUT: tiny dots. Design note: "when zoomed out it'd be nice to just be a small dot,
        // and on click go in".
        (1, new IconFrame(2.5,  1, 0, 0)),

        // MID: the dot stays, a tiny glyph appears. Design note: "maybe also a small image".
        (6, new IconFrame(7, 1, 8, 0.15)),

        // ZOOM IN: dot hides, glyph appears.
        (9, new IconFrame(0, 0, 18, 1)),

        // Fully zoomed in: a real icon.
        (13, new IconFrame(0, 0, 32, 1)),
    ];

    /// <summary>
    /// Zoom is clamped to the first and last stops. Example: zoom 7.5 sits between stops 6 and 9,
    /// so t = 0.5, giving dot 3.5px at opacity 0.5 and glyph 13px at opacity 0.575.
    /// </summary>
    public static IconFrame ForZoom(double zoom)
    {
        if (zoom <= Stops[0].Zoom)
        {
            return Stops[0].Frame;
        }
        if (zoom >= Stops[Stops.Count - 1].Zoom)
        {
            return Stops[Stops.Count - 1].Frame;
        }

        // Stops must be in ascending zoom order. The first stop at or above the zoom is the upper
        // bound, and the stop before it is the lower bound.
        for (int i = 1; i < Stops.Count; i++)
        {
            if (zoom > Stops[i].Zoom)
            {
                continue;
            }
            (double z0, IconFrame a) = Stops[i - 1];
            (double z1, IconFrame b) = Stops[i];
            double span = z1 - z0;
            // A zero span happens only when two stops share a zoom. It yields the lower frame
            // instead of dividing by zero.
            double t = span == 0 ? 0 : (zoom - z0) / span;
            return new IconFrame(
                Lerp(a.DotRadiusPx, b.DotRadiusPx, t),
                Lerp(a.DotOpacity, b.DotOpacity, t),
                Lerp(a.MoroniSizePx, b.MoroniSizePx, t),
                Lerp(a.MoroniOpacity, b.MoroniOpacity, t));
        }

        return Stops[Stops.Count - 1].Frame;
    }

    /// <summary>JSON of the stops so the map script can interpolate the same numbers.</summary>
    public static string StopsJson() => JsonSerializer.Serialize(
        Stops.Select(stop => new
        {
            zoom = stop.Zoom,
            dot = stop.Frame.DotRadiusPx,
            dotOpacity = stop.Frame.DotOpacity,
            moroni = stop.Frame.MoroniSizePx,
            moroniOpacity = stop.Frame.MoroniOpacity,
        }));

    static double Lerp(double from, double to, double t) => from + ((to - from) * t);
}

#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using TempleTour.Catalog;
using Microsoft.Web.WebView2.Core;

namespace TempleTour;

public sealed class MapPage : ContentPage
{
    /// <summary>
    /// Map page served from the "map" asset folder; every script call and every incoming message
    /// goes through this view.
    /// </summary>
    private readonly HybridWebView _map = new()
    {
        HybridRoot = "map",
        DefaultFile = "index.html",
        BackgroundColor = Color.FromArgb("#E8E4DC")
    };
    /// <summary>
    /// Overlay for a temple's official site, hidden until OpenTemple sets a source.
    /// </summary>
    private readonly WebView _temple = new()
    {
        IsVisible = false,
        BackgroundColor = Colors.White
    };
    private readonly Button _close;
    private readonly HttpClient _http = new();
    /// <summary>
    /// Cancelled when the page loses its handler, which stops the background refresh.
    /// </summary>
    private readonly CancellationTokenSource _refreshCts = new();
    private readonly CatalogStore _store;
    /// <summary>
    /// Mutated only by Replace, which runs from OnAppearing or on the main thread inside OnBatch.
    /// </summary>
    private readonly List<TempleRecord> _temples = new();
    private bool _started;
    private bool _mapReady;
    private bool _refreshing;

    public MapPage()
    {
        _store = new CatalogStore(Path.Combine(FileSystem.AppDataDirectory, "temples.json"));
        BackgroundColor = Color.FromArgb("#1B3A4B");
        // The explicit empty Style keeps any implicit app-wide Button style from being applied to
        // this button.
        _close = new Button
        {
            Text = "X",
            Style = new Style(typeof(Button)),
            IsVisible = false,
            WidthRequest = 44,
            HeightRequest = 44,
            CornerRadius = 22,
            Padding = 0,
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Color.FromArgb("#1B3A4B"),
            TextColor = Color.FromArgb("#F3E6C4"),
            BorderColor = Color.FromArgb("#C4A35A"),
            BorderWidth = 1,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(
                0,
                DeviceInfo.Platform == DevicePlatform.Android ? 48 : 12,
                12,
                0),
            ZIndex = 10
        };
        _close.Clicked += (_, _) => CloseTemple();

        // Z-order is map at the bottom, temple page at 5, close button at 10, so the button stays
        // clickable above the page.
        _temple.ZIndex = 5;

        _map.RawMessageReceived += (_, args) => HandleMessage(args.Message);
        _map.WebViewInitialized += OnWebViewInitialized;
        _map.WebResourceRequested += OnWebResourceRequested;
        var root = new Grid();
        root.Add(_map);
        root.Add(_temple);
        root.Add(_close);
        Content = root;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing can fire again after navigation; the flag makes the cache load and refresh
        // happen once.
        if (_started)
            return;
        _started = true;
        Replace(_store.Load());
        // If "ready" came before the page appeared, push now; otherwise OnMapReady will push the
        // loaded list.
        if (_mapReady)
            PushAll();
        // Fire-and-forget; RefreshAsync handles its own cancellation.
        _ = RefreshAsync();
    }

    protected override void OnHandlerChanging(HandlerChangingEventArgs args)
    {
        base.OnHandlerChanging(args);
        // A null new handler means the page is being detached, so pending refresh work is stopped.
        if (args.NewHandler is null)
            _refreshCts.Cancel();
    }

    protected override bool OnBackButtonPressed()
    {
        // Back closes an open temple page first and only leaves the map when none is shown.
        if (_temple.IsVisible)
        {
            CloseTemple();
            return true;
        }
        return base.OnBackButtonPressed();
    }

    private async Task RefreshAsync()
    {
        _refreshing = true;
        UpdateWaiting();
        try
        {
            // A copy is passed so Replace on the main thread cannot change the list the refresh is
            // reading.
            var current = _temples.ToList();
            var refresh = new TempleRefresh(_http);
            // With ConfigureAwait(false) the finally block may run off the main thread, which is
            // why UpdateWaiting is dispatched back.
            await refresh.RunAsync(current, OnBatch, _refreshCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // page closed
        }
        finally
        {
            _refreshing = false;
            MainThread.BeginInvokeOnMainThread(UpdateWaiting);
        }
    }

    private Task OnBatch(IReadOnlyList<TempleRecord> catalog, CancellationToken cancellationToken)
    {
        // Copied before switching threads so the main-thread update sees the catalog as it was at
        // this call.
        var snapshot = catalog.ToList();
        // The returned task finishes only after the list is replaced, saved and pushed on the main
        // thread.
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            Replace(snapshot);
            try
            {
                _store.Save(_temples);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // Keep the refreshed catalog in memory when storage cannot be written.
            }
            if (_mapReady)
                PushAll();
        });
    }

    private void OnWebViewInitialized(object? sender, WebViewInitializedEventArgs args)
    {
        // Settings exist only when the platform arguments expose them; otherwise nothing is
        // changed.
        if (args.PlatformArgs?.Settings is not { } settings)
            return;
        settings.AreDefaultContextMenusEnabled = false;
        settings.AreDevToolsEnabled = false;
    }

    private void OnWebResourceRequested(object? sender, WebViewWebResourceRequestedEventArgs args)
    {
        var uri = args.Uri;
        // Only the custom templetour scheme is intercepted; all other requests load normally.
        if (uri is null || !uri.Scheme.Equals("templetour", StringComparison.OrdinalIgnoreCase))
            return;
        // Answered locally with an empty 204 and marked handled before the message is acted on.
        args.SetResponse(204, "No Content", EmptyHeaders, new MemoryStream());
        args.Handled = true;
        if (uri.Host.Equals("msg", StringComparison.OrdinalIgnoreCase))
        {
            HandleMessage(QueryValue(uri, "d"));
            return;
        }
        if (uri.Host.Equals("open", StringComparison.OrdinalIgnoreCase))
            HandleMessage(JsonSerializer.Serialize(new { type = "open", id = QueryValue(uri, "id") }));
    }

    private void HandleMessage(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;
        string? type;
        string? id;
        try
        {
            using var document = JsonDocument.Parse(text);
            type = document.RootElement.TryGetProperty("type", out var typeValue) ? typeValue.GetString() : null;
            id = document.RootElement.TryGetProperty("id", out var idValue) ? idValue.GetString() : null;
        }
        catch (JsonException)
        {
            // Text that is not valid JSON is ignored.
            return;
        }
        // Dispatched to the main thread because messages may arrive from web view callbacks on
        // other threads.
        if (type == "ready")
            MainThread.BeginInvokeOnMainThread(OnMapReady);
        else if (type == "open")
            MainThread.BeginInvokeOnMainThread(() => OpenTemple(id));
    }

    private void OnMapReady()
    {
        _mapReady = true;
        // Tap hit radius passed to the map: 22 on Android, 16 elsewhere.
        var radius = DeviceInfo.Platform == DevicePlatform.Android ? 22 : 16;
        RunScript(
            "window.templeTour&&window.templeTour.setStops(" +
            JsonSerializer.Serialize(IconScale.StopsJson()) + ")");
        RunScript($"window.templeTour&&window.templeTour.setHitRadius({radius})");
        PushAll();
    }

    private void PushAll()
    {
        var geojson = TempleGeoJson.Create(_temples);
        var counts = StatusGroups.Count(_temples);
        var about = JsonSerializer.Serialize(new
        {
            inOperation = counts.InOperation,
            beingRenovated = counts.BeingRenovated,
            underConstruction = counts.UnderConstruction,
            announced = counts.Announced,
            total = counts.Total
        });
        RunScript("window.templeTour&&window.templeTour.setTemples(" +
            JsonSerializer.Serialize(geojson) + ")");
        // about is already a JSON string, so serializing it again makes a quoted JavaScript string
        // literal and setAbout receives text, with inner quotes escaped.
        RunScript("window.templeTour&&window.templeTour.setAbout(" +
            JsonSerializer.Serialize(about) + ")");
        UpdateWaiting();
    }

    private void UpdateWaiting()
    {
        if (!_mapReady)
            return;
        // The waiting indicator shows only while a refresh runs and no temple has valid
        // coordinates, e.g. a first launch with an empty cache.
        var waiting = _refreshing &&
            !_temples.Exists(temple => Coord.IsValid(temple.Latitude, temple.Longitude));
        RunScript("window.templeTour&&window.templeTour.setWaiting(" +
            (waiting ? "true" : "false") + ")");
    }

    private void OpenTemple(string? id)
    {
        if (string.IsNullOrEmpty(id))
            return;
        var temple = _temples.Find(item => item.Id == id);
        // Unknown ids and URLs that fail ChurchUrl.IsOfficial are ignored, so the overlay opens
        // only official pages.
        if (temple is null || !ChurchUrl.IsOfficial(temple.OfficialUrl))
            return;
        _temple.Source = new UrlWebViewSource { Url = temple.OfficialUrl! };
        _temple.IsVisible = true;
        _close.IsVisible = true;
    }

    private void CloseTemple()
    {
        _close.IsVisible = false;
        _temple.IsVisible = false;
        // Loading about:blank unloads the previous temple page so it does not keep running while
        // hidden.
        _temple.Source = new UrlWebViewSource { Url = "about:blank" };
    }

    private void Replace(IReadOnlyList<TempleRecord> temples)
    {
        _temples.Clear();
        _temples.AddRange(temples);
    }

    /// <summary>
    /// Shared empty header set for the 204 replies.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> EmptyHeaders =
        new Dictionary<string, string>();

    private void RunScript(string script)
    {
        // Script evaluation must start on the main thread, so calls from other threads are posted
        // there.
        if (MainThread.IsMainThread)
            _ = RunScriptCore(script);
        else
            MainThread.BeginInvokeOnMainThread(() => _ = RunScriptCore(script));
    }

    private async Task RunScriptCore(string script)
    {
        try
        {
            // Failures are swallowed; script results are never used.
            await _map.EvaluateJavaScriptAsync(script);
        }
        catch (Exception)
        {
            // The application window may close while a refresh callback arrives.
        }
    }

    /// <summary>
    /// Reads one query parameter by hand: names match case-insensitively, the first match wins, '+'
    /// becomes a space, and a pair without '=' yields an empty string; e.g. "?ID=a+b&amp;x" with
    /// key "id" returns "a b", and an absent key returns null.
    /// </summary>
    private static string? QueryValue(Uri uri, string key)
    {
        var query = uri.Query;
        if (query.StartsWith('?'))
            query = query[1..];
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            var name = Uri.UnescapeDataString(separator < 0 ? pair : pair[..separator]);
            if (!name.Equals(key, StringComparison.OrdinalIgnoreCase))
                continue;
            var value = separator < 0 ? "" : pair[(separator + 1)..];
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
        return null;
    }
}

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.VisualTree;
using WelnoTix.MailClient.IxneVio.Services;
using System.Collections.Generic;
using System.Linq;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Binds the shared palette (<see cref="ColorThemes"/>) to Avalonia. Every palette
/// color is written as a <c>Dc…</c> brush into the application resources, and the
/// accent color is also written into Fluent’s palettes for each theme variant.
/// </summary>
public static class AppTheme
{
    /// <summary>
    /// Defaults apply until Apply runs, so DarkMessages and palette resolution have settings from
    /// the start.
    /// </summary>
    private static ColorSettings _settings = new();
    /// <summary>
    /// Apply can run many times, but the system events must be subscribed only once. Otherwise each
    /// call would add another handler.
    /// </summary>
    private static bool _hooked;

    public static ColorPalette Current { get; private set; } = ColorThemes.Resolve(null, dark: false);

    /// <summary>Raised after every palette application, so self-painting controls repaint.</summary>
    public static event System.EventHandler? Changed;

    /// <summary>
    /// Whether messages should be darkened: only while the application is dark
    /// and the option is on.
    /// </summary>
    public static bool DarkMessages => Current.IsDark && _settings.DarkMessages;

    public static string MessageDocument(string document) =>
        DarkMessages
            ? MessageRenderer.DarkDocument(document, Current["Background"])
            : document;

    public static void Apply(ColorSettings settings)
    {
        // This must be set before RequestedThemeVariant changes below, because that change can
        // raise ActualThemeVariantChanged and FollowSystem reads the new Mode.
        _settings = settings ?? new ColorSettings();
        var app = Avalonia.Application.Current;
        // Without a running application, the settings are stored but neither the variant nor the
        // palette changes.
        if (app is null) return;

        Hook(app);

        // OsDefault leaves later changes of the system variant to the hooked
        // events; the palette is chosen from the system variant.
        app.RequestedThemeVariant = _settings.Mode switch
        {
            ThemeMode.Dark => ThemeVariant.Dark,
            ThemeMode.System => ThemeVariant.Default,
            _ => ThemeVariant.Light
        };
        // The system darkness is passed in so that OsDefault can resolve to light or dark.
        ApplyPalette(ColorThemes.Resolve(_settings, _settings.IsDark(SystemIsDark(app))));
    }

    /// <summary>Whether the operating system currently uses a dark theme.</summary>
    public static bool SystemIsDark(Avalonia.Application app) =>
        app.PlatformSettings?.GetColorValues().ThemeVariant == PlatformThemeVariant.Dark;

    private static void Hook(Avalonia.Application app)
    {
        if (_hooked) return;
        _hooked = true;
        if (app.PlatformSettings is { } settings)
            settings.ColorValuesChanged += (_, _) => FollowSystem(app);
        // This also fires when Apply sets RequestedThemeVariant. FollowSystem ignores it unless
        // Mode is OsDefault.
        app.ActualThemeVariantChanged += (_, _) => FollowSystem(app);
    }

    private static void FollowSystem(Avalonia.Application app)
    {
        if (_settings.Mode != ThemeMode.System) return;
        var dark = SystemIsDark(app);
        // Rewriting every brush only when darkness actually flips avoids repeated repaints on
        // unrelated color events.
        if (dark != Current.IsDark) ApplyPalette(ColorThemes.Resolve(_settings, dark));
    }

    /// <summary>Applies a finished palette (own colors + Fluent accent).</summary>
    public static void ApplyPalette(ColorPalette p)
    {
        // This is set before the application check, so ColorOf's fallback and DarkMessages see the
        // new palette even without an application.
        Current = p;
        var app = Avalonia.Application.Current;
        if (app is null) return;
        var resources = app.Resources;

        foreach (var key in ColorKeys.All)
            resources["Dc" + key] = new SolidColorBrush(Avalonia.Media.Color.Parse(p[key]));
        foreach (var (key, color) in Derived(p))
            resources["Dc" + key] = new SolidColorBrush(Avalonia.Media.Color.Parse(color));

        // Map the accent onto each of Fluent’s variant palettes.
        foreach (var fluent in app.Styles.OfType<FluentTheme>())
            foreach (var (variant, colors) in fluent.Palettes)
                colors.Accent = Avalonia.Media.Color.Parse(variant == ThemeVariant.Dark
                    ? ColorThemes.Resolve(_settings, true)["Accent"]
                    : ColorThemes.Resolve(_settings, false)["Accent"]);

        // Repaint every control of every open window.
        if (app.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            foreach (var window in desktop.Windows)
                foreach (var control in window.GetVisualDescendants().OfType<Control>())
                    control.InvalidateVisual();

        // This is raised last, after the brushes and the accent are in place, so handlers read the
        // new resources.
        Changed?.Invoke(null, System.EventArgs.Empty);
    }

    /// <summary>
    /// The tints computed from the palette rather than stored as a
    /// <see cref="ColorKeys"/> key.
    /// </summary>
    public static IEnumerable<(string Key, string Color)> Derived(ColorPalette p)
    {
        var background = p["Background"];
        // Petrol light keeps fixed tints for the accent border and the info bar.
        var petrolLight = !p.IsDark && p["Selection"] == "#D1ECE8" && p["Accent"] == "#00786E";
        yield return ("AccentBorder", petrolLight ? "#B2DFDB" : ColorThemes.Mix(p["Selection"], p["Accent"], 0.12));
        yield return ("NavTextActive", ColorThemes.ContrastText(p["NavHover"]));
        yield return ("OnAccent", ColorThemes.ContrastText(p["Accent"]));
        // A header colored like the nav reuses the nav hover, so both hover the same.
        yield return ("HeaderHover", p["Header"] == p["Nav"]
            ? p["NavHover"]
            : ColorThemes.Mix(p["Header"], p["HeaderText"], 0.15));
        yield return ("BorderStrong", ColorThemes.Mix(p["Border"], p["Text"], 0.09));
        // The calendar grid line reads between Base and Border.
        yield return ("LineLight", ColorThemes.Mix(p["Border"], background, 0.6));
        yield return ("TodayBack", ColorThemes.Mix(background, p["Today"], 0.4));
        // The info bar and the danger tint are a light wash of their state
        // color on the theme’s own background.
        yield return ("InfoBar", petrolLight ? "#FFF4CE" : ColorThemes.Mix(background, p["Highlight"], p.IsDark ? 0.18 : 0.2));
        yield return ("DangerLight", ColorThemes.Mix(background, p["Danger"], p.IsDark ? 0.2 : 0.12));
        yield return ("Link", p.IsDark ? "#7AB8F5" : "#0F6CBD");
    }

    /// <summary>
    /// Returns the brush stored at call time, or a new brush from Current if the resource is
    /// missing. It does not follow later palette changes.
    /// </summary>
    public static IBrush Brush(string key) =>
        Application.Current?.TryGetResource("Dc" + key, null, out var found) == true && found is IBrush brush
            ? brush : new SolidColorBrush(ColorOf(key));

    public static Avalonia.Media.Color ColorOf(string key) =>
        Application.Current?.TryGetResource("Dc" + key, null, out var found) == true && found is ISolidColorBrush brush
            ? brush.Color : Avalonia.Media.Color.Parse(Current[key]);

    /// <summary>
    /// The resource observable rebinds when ApplyPalette replaces the brush, unlike a Brush()
    /// snapshot.
    /// </summary>
    public static void Bind(Control control, AvaloniaProperty property, string key) =>
        control.Bind(property, control.GetResourceObservable("Dc" + key));
}

/*
 * Holds a fixed, ordered catalogue of panel colour palettes, each built from hex colour strings
 * and a few numbers and flags, and looks them up by key. Lookups ignore case. An unknown key falls
 * back to the first palette, and a separate check tells callers whether a key really matched.
 */
using SkiaSharp;

namespace Cyredex.Infrastructure.Mushaf;

/// <summary>The catalogue of panel palettes.</summary>
public static class MushafPanelStyles
{
    /// <summary>
    /// SKColor.Parse reads six-digit "#RRGGBB" strings as fully opaque colours. It throws on
    /// malformed text, and because All is a static field, that exception would surface when the
    /// class first initializes.
    /// </summary>
    private static SKColor C(string hex) => SKColor.Parse(hex);

    /// <summary>
    /// Order is significant: the first entry ("Rere") is the fallback returned by Get for any
    /// unmatched key. Lookups take the first match ignoring case, so a later key differing only in
    /// case from an earlier one could never be reached.
    /// </summary>
    public static readonly IReadOnlyList<MushafPanelPalette> All = new[]
    {
        new MushafPanelPalette("Rere", "Sepia", C("#ECDDBD"), C("#D8BF8E"), C("#8F5E2E"), 46, C("#FBF5E7"),
            C("#A8783F"), C("#7A4A1E"), C("#3B2A18"), C("#A8783F"), C("#8F5E2E"), true, PanelDecor.Auto, true),
        new MushafPanelPalette("SepiaZelixh", "Sepia · Zelixh", C("#E4CFA6"), C("#D2B484"), C("#9A6F38"), 215, C("#F7EEDC"),
            C("#A57A43"), C("#7A4E22"), C("#35271A"), C("#A57A43"), C("#D9BF8C"), false, PanelDecor.Zellige, true),
        new MushafPanelPalette("SepiaDrita", "Sepia · Drita", C("#4A3423"), C("#6B4B30"), C("#7A5634"), 16, C("#F3E6CC"),
            C("#E8D3AE"), C("#6B4422"), C("#3A281A"), C("#A9773F"), C("#E8D3AE"), false, PanelDecor.Light, true),
        new MushafPanelPalette("Smerald", "Smerald", C("#01423D"), C("#00221F"), C("#C9A35B"), 34, C("#012E2A"), C("#C9A35B"), C("#E2C27F"), C("#FDF8EA"), C("#C9A35B"), C("#01423D"), true, PanelDecor.Auto, true),
        new MushafPanelPalette("SepiaMinimal", "Sepia · Minimal", C("#EFE3CC"), C("#E2D0B0"), C("#8A5E30"), 0, C("#EFE3CC"),
            C("#A87A45"), C("#7A4E22"), C("#3A2A1A"), C("#A87A45"), C("#E6D5B6"), false, PanelDecor.Rules, true),
        new MushafPanelPalette("SepiaKafe", "Sepia · Kafe", C("#3B2B1F"), C("#22170F"), C("#C9A35B"), 14, C("#2E2117"),
            C("#C9A35B"), C("#E4C68C"), C("#F6EBD8"), C("#C9A35B"), C("#3B2B1F"), false, PanelDecor.Frame, true),
        new MushafPanelPalette("SepiaKarte", "Sepia · Kartë", C("#E9DCC3"), C("#DCCAA7"), C("#8A5E30"), 0, C("#FBF5EA"),
            C("#C2A06E"), C("#8A5A2B"), C("#35281A"), C("#B08850"), C("#F4EAD6"), false, PanelDecor.Card, true),
        new MushafPanelPalette("ModernPyll", "Moderne · Pyll", C("#183A28"), C("#24503A"), C("#E8E0C6"), 0, C("#C9C4AA"), C("#C9C4AA"), C("#E9DFC2"), C("#F4EEDD"), C("#CDBF93"), C("#24503A"), false, PanelDecor.Mist, true),
        new MushafPanelPalette("ModernDrite", "Moderne · Dritë", C("#0A0C08"), C("#0A0C08"), C("#9CCB3C"), 0, C("#1A1F12"),
            C("#9CCB3C"), C("#C4E86A"), C("#F2F4EC"), C("#B4DD55"), C("#2A3412"), false, PanelDecor.Beam, true),
        new MushafPanelPalette("ModernMuzg", "Moderne · Muzg", C("#22325E"), C("#1A2547"), C("#EE6E50"), 0, C("#B9C3D6"),
            C("#EE6E50"), C("#FFC2AE"), C("#F6F2EF"), C("#F28466"), C("#3A3F6B"), false, PanelDecor.Reeded, true),
        new MushafPanelPalette("Nate", "Natë e kaltër", C("#16244F"), C("#070D24"), C("#D4AF62"), 34, C("#0B1533"),
            C("#D4AF62"), C("#E9C987"), C("#F4EFE2"), C("#D4AF62"), C("#1B2C5E"), true, PanelDecor.Auto, false),
        new MushafPanelPalette("Bordo", "Bordo", C("#5E1622"), C("#2E070D"), C("#D2AC66"), 36, C("#420E17"),
            C("#D2AC66"), C("#EDCF93"), C("#FBF2E4"), C("#D2AC66"), C("#6B1A27"), true, PanelDecor.Auto, false),
        new MushafPanelPalette("Klasik", "Klasik (i thjeshtë)", C("#01423D"), C("#012F2B"), C("#B79560"), 0, C("#01423D"),
            C("#B79560"), C("#B79560"), C("#FDF8EA"), C("#B79560"), C("#01423D"), false, PanelDecor.Auto, false)
    };

    /// <summary>The user-pickable styles.</summary>
    public static IEnumerable<MushafPanelPalette> Picker => All.Where(p => p.InPicker);

    /// <summary>
    /// Uses the same case-insensitive match as IsValid. For example, Get("nate") returns the "Nate"
    /// palette, while Get("unknown") or Get(null) returns All[0], because no non-null key equals
    /// null.
    /// </summary>
    public static MushafPanelPalette Get(string key) => All.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)) ?? All[0];
    /// <summary>
    /// Lets callers tell a real match from Get's silent fallback: when this is false, Get returns
    /// the first palette.
    /// </summary>
    public static bool IsValid(string key) => All.Any(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
}

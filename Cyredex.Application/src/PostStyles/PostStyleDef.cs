/*
 * Defines the look of a text post as an immutable record and keeps a fixed catalog of twelve named
 * presets, three in each of four families. Each preset sets font, casing, alignment, size,
 * colours, decoration, scrim, a background colour pair and glow. Properties left unset in an entry
 * take the record's defaults. Get resolves a stored key to a preset and never returns null,
 * because unknown keys fall back to the first catalog entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cyredex.Application.PostStyles
{
    /// <summary>
    /// As a record, two definitions with equal property values compare equal. Properties are
    /// init-only, so a preset cannot change after construction; a variant is made with a `with`
    /// expression. Every `required` member must be set in the object initializer or the code does
    /// not compile.
    /// </summary>
    public record PostStyleDef
    {
        /// <summary>
        /// Lookup identity used by Get, matched case-insensitively. It can differ from DisplayName,
        /// as in "Serif" shown as "Klasik", so persisted values should use Key.
        /// </summary>
        public required string Key { get; init; }
        public required string DisplayName { get; init; }
        /// <summary>
        /// In the catalog each family sets one scrim across its three entries: Elegant uses Bottom,
        /// Bold uses Full, Minimal uses None and Rich uses Vignette.
        /// </summary>
        public required PostStyleFamily Family { get; init; }

        public required string FontFamily { get; init; }
        /// <summary>
        /// Only the three Bold-family presets set this to true.
        /// </summary>
        public bool Uppercase { get; init; }
        /// <summary>
        /// Editorial, Poster and Modern override this to Left; every other preset stays centred.
        /// </summary>
        public PostTextAlign Align { get; init; } = PostTextAlign.Center;
        // size in the 1080px design space; rendering scales down for smaller formats
        public float BaseFontSize { get; init; } = 60f;
        /// <summary>
        /// Catalog values range from 0.98 (Condensed) to 1.5 (Minimal, Clean). The tight spacing
        /// goes with the large uppercase Bold fonts.
        /// </summary>
        public float LineSpacing { get; init; } = 1.4f;

        /// <summary>
        /// Colours are "#RRGGBB" hex strings throughout the catalog.
        /// </summary>
        public required string TextColor { get; init; }
        public required string AccentColor { get; init; }

        /// <summary>
        /// Minimal relies on this Divider default only by restating it. Clean and Condensed opt out
        /// with None.
        /// </summary>
        public PostDecoration Decoration { get; init; } = PostDecoration.Divider;
        /// <summary>
        /// Applies only when an entry omits Scrim; all twelve catalog entries set it explicitly.
        /// </summary>
        public PostScrim Scrim { get; init; } = PostScrim.Bottom;

        /// <summary>
        /// In every catalog entry BgTop is a lighter shade than BgBottom, for example Royal's
        /// "#1A1230" over "#0B0715".
        /// </summary>
        public required string BgTop { get; init; }
        public required string BgBottom { get; init; }

        /// <summary>
        /// True only for the three Rich-family presets: Gold, Emerald and Royal.
        /// </summary>
        public bool Glow { get; init; }
    }

    /// <summary>
    /// Static and read-only, so every caller shares the same preset instances.
    /// </summary>
    public static class PostStyleCatalog
    {
        // ordered list shown to the user
        public static readonly IReadOnlyList<PostStyleDef> All =
        [
            new PostStyleDef
            {
                // Being first in All, this entry is also the fallback Get returns for an
                // unrecognised key.
                Key = "Elegant", DisplayName = "Elegant",
                Family = PostStyleFamily.Elegant,
                FontFamily = "PlayfairDisplay", BaseFontSize = 64f,
                TextColor = "#F3ECDD", AccentColor = "#C9A961",
                Decoration = PostDecoration.Divider, Scrim = PostScrim.Bottom,
                BgTop = "#1A2620", BgBottom = "#0B120E", LineSpacing = 1.4f
            },
            new PostStyleDef
            {
                Key = "Editorial", DisplayName = "Editorial",
                Family = PostStyleFamily.Elegant,
                FontFamily = "LibreBaskerville", Align = PostTextAlign.Left, BaseFontSize = 58f,
                TextColor = "#F5F1E8", AccentColor = "#C9A961",
                Decoration = PostDecoration.QuoteMarks, Scrim = PostScrim.Bottom,
                BgTop = "#262019", BgBottom = "#100E09", LineSpacing = 1.36f
            },
            new PostStyleDef
            {
                Key = "Serif", DisplayName = "Klasik",
                Family = PostStyleFamily.Elegant,
                FontFamily = "Cormorant", BaseFontSize = 74f,
                TextColor = "#FFFFFF", AccentColor = "#D9C48C",
                Decoration = PostDecoration.Ornament, Scrim = PostScrim.Bottom,
                BgTop = "#20242B", BgBottom = "#0C0F13", LineSpacing = 1.34f
            },

            new PostStyleDef
            {
                Key = "Impact", DisplayName = "Impakt",
                Family = PostStyleFamily.Bold,
                FontFamily = "Anton", Uppercase = true, BaseFontSize = 98f,
                TextColor = "#FFFFFF", AccentColor = "#FFC857",
                Decoration = PostDecoration.AccentBar, Scrim = PostScrim.Full,
                BgTop = "#121418", BgBottom = "#000000", LineSpacing = 1.04f
            },
            new PostStyleDef
            {
                Key = "Condensed", DisplayName = "Condensed",
                Family = PostStyleFamily.Bold,
                FontFamily = "BebasNeue", Uppercase = true, BaseFontSize = 112f,
                TextColor = "#F8F8F8", AccentColor = "#E0A800",
                Decoration = PostDecoration.None, Scrim = PostScrim.Full,
                BgTop = "#1B1B1F", BgBottom = "#050505", LineSpacing = 0.98f
            },
            new PostStyleDef
            {
                Key = "Poster", DisplayName = "Poster",
                Family = PostStyleFamily.Bold,
                FontFamily = "Oswald", Uppercase = true, Align = PostTextAlign.Left, BaseFontSize = 80f,
                TextColor = "#FFFFFF", AccentColor = "#46B98A",
                Decoration = PostDecoration.AccentBar, Scrim = PostScrim.Full,
                BgTop = "#16211C", BgBottom = "#0A0F0D", LineSpacing = 1.1f
            },

            new PostStyleDef
            {
                Key = "Minimal", DisplayName = "Minimal",
                Family = PostStyleFamily.Minimal,
                FontFamily = "Manrope", BaseFontSize = 52f,
                TextColor = "#F2F2F2", AccentColor = "#9AA0A6",
                Decoration = PostDecoration.Divider, Scrim = PostScrim.None,
                BgTop = "#17181A", BgBottom = "#0E0F10", LineSpacing = 1.5f
            },
            new PostStyleDef
            {
                Key = "Clean", DisplayName = "Clean",
                Family = PostStyleFamily.Minimal,
                FontFamily = "MerriweatherSans", BaseFontSize = 54f,
                TextColor = "#FFFFFF", AccentColor = "#C9A961",
                Decoration = PostDecoration.None, Scrim = PostScrim.None,
                BgTop = "#202832", BgBottom = "#10151B", LineSpacing = 1.5f
            },
            new PostStyleDef
            {
                Key = "Modern", DisplayName = "Modern",
                Family = PostStyleFamily.Minimal,
                FontFamily = "PlusJakartaSans", Align = PostTextAlign.Left, BaseFontSize = 54f,
                TextColor = "#FFFFFF", AccentColor = "#7AA2FF",
                Decoration = PostDecoration.AccentBar, Scrim = PostScrim.None,
                BgTop = "#14161C", BgBottom = "#0A0B0F", LineSpacing = 1.45f
            },

            new PostStyleDef
            {
                Key = "Gold", DisplayName = "Gold",
                Family = PostStyleFamily.Rich,
                FontFamily = "PlayfairDisplay", BaseFontSize = 64f,
                TextColor = "#E9CE86", AccentColor = "#C9A961",
                Decoration = PostDecoration.Ornament, Scrim = PostScrim.Vignette,
                BgTop = "#201607", BgBottom = "#0C0904",
                LineSpacing = 1.4f, Glow = true
            },
            new PostStyleDef
            {
                Key = "Emerald", DisplayName = "Emerald",
                Family = PostStyleFamily.Rich,
                FontFamily = "Montserrat", BaseFontSize = 56f,
                TextColor = "#EAF7F0", AccentColor = "#C9A961",
                Decoration = PostDecoration.Frame, Scrim = PostScrim.Vignette,
                BgTop = "#0C3A2C", BgBottom = "#04120D",
                LineSpacing = 1.32f, Glow = true
            },
            new PostStyleDef
            {
                Key = "Royal", DisplayName = "Royal",
                Family = PostStyleFamily.Rich,
                FontFamily = "Cormorant", BaseFontSize = 72f,
                TextColor = "#F3E9D2", AccentColor = "#C9A961",
                Decoration = PostDecoration.Frame, Scrim = PostScrim.Vignette,
                BgTop = "#1A1230", BgBottom = "#0B0715",
                LineSpacing = 1.3f, Glow = true
            }
        ];

        /// <summary>
        /// Scans All in order with an ordinal case-insensitive comparison, so "gold" or "GOLD" both
        /// return the Gold preset. A null, empty or unknown key matches nothing and yields All[0]
        /// (Elegant). Callers therefore always get a usable style, though a mistyped key is not
        /// reported. If keys were ever duplicated, the earlier entry would win.
        /// </summary>
        public static PostStyleDef Get(string key) =>
            All.FirstOrDefault(s => string.Equals(s.Key, key, System.StringComparison.OrdinalIgnoreCase)) ?? All[0];
    }
}

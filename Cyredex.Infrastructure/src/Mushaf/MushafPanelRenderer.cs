/*
 * Declares the line kinds and panel decoration styles for Mushaf panels, with fixed integer
 * values.
 */
namespace Cyredex.Infrastructure.Mushaf;

public enum MushafLineKind { Ayah = 0, SurahHeader = 1, Basmala = 2 }

public enum PanelDecor
{
    Auto = 0,
    Rules = 1,
    Frame = 2,
    Card = 3,
    Light = 4,
    Zellige = 5,
    Mist = 6,
    Beam = 7,
    Reeded = 8,
}

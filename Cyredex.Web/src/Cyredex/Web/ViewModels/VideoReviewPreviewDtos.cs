namespace Cyredex.Web.ViewModels;

// Phrase-level subtitle block for the review UI, holding the Arabic text,
// the Albanian translation and the phrase timing.
public record PhraseReviewDto(
    int AyahNumber,
    int PhraseIndex,
    string ArabicText,
    string AlbanianText,
    double StartSec,
    double DurationSec,
    bool IsTitle = false);

public record AyahMarkerDto(int AyahNumber, double StartSec);

public record PhraseSpanDto(double Start, double End);

namespace Cyredex.Web.ViewModels;

/// <summary>
/// Background picker page: a Pexels search (videos or photos), a single pasted Pexels link, or the
/// organization's own library when ShowLibrary is set.
/// </summary>
public class BrowseBackgroundsViewModel
{
    public string Query { get; set; } = string.Empty;

    /// <summary>"videos" or "photos".</summary>
    public string MediaType { get; set; } = "videos";

    public int Page { get; set; } = 1;

    /// <summary>
    /// Selected duration chip in seconds; 0 means any length.
    /// </summary>
    public int DurationBucket { get; set; }

    /// <summary>
    /// False when there is no Pexels API key (and not on desktop); the page then shows only the empty
    /// state.
    /// </summary>
    public bool ApiKeyConfigured { get; set; }

    public bool ShowLibrary { get; set; }
    public List<MyLibraryItem> MyLibrary { get; set; } = new();

    public string LinkInput { get; set; } = string.Empty;
    public bool IsLinkResult { get; set; }

    public int TotalResults { get; set; }
    public bool HasNextPage { get; set; }
    public bool HasPrevPage { get; set; }
    public List<BackgroundPhotoItem> Photos { get; set; } = new();
    public List<BackgroundVideoItem> Videos { get; set; } = new();
}

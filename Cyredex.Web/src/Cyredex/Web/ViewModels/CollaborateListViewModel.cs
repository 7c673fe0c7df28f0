/*
 * Carries shared-video rows, each a verse range with reciter and optional thumbnail, to a list
 * view.
 */
namespace Cyredex.Web.ViewModels;

public record SharedVideoRow(int Id, int SurahNumber, int AyahNumber, int? AyahNumberEnd, string ReciterName, string? ThumbnailPath);

public class CollaborateListViewModel
{
    public List<SharedVideoRow> Videos { get; set; } = new();
}

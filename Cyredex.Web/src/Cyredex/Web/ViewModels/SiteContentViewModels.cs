/*
 * Groups the view models for managed site content. The form model covers creating or editing one
 * item of a given kind, with validation attributes, cover and media uploads, and links to a source
 * video request or text post. The list, home, detail and index models carry SiteItem entities for
 * their pages, and the download records describe one optional file per desktop platform. The form
 * holds both new uploads and the paths of files already stored, so an edit post carries both back
 * to the server.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Microsoft.AspNetCore.Http;

namespace Cyredex.Web.ViewModels;

public class SiteItemFormViewModel
{
    /// <summary>
    /// Nullable, so the form can be posted without an id.
    /// </summary>
    public int? Id { get; set; }
    public SiteItemKind Kind { get; set; } = SiteItemKind.Article;

    /// <summary>
    /// The title is required and capped at 200 characters; model validation shows the Albanian
    /// message when either rule fails.
    /// </summary>
    [Required(ErrorMessage = "Shkruaj titullin.")]
    [StringLength(200, ErrorMessage = "Titulli mund të ketë deri në 200 shkronja.")]
    public string Title { get; set; } = string.Empty;

    [StringLength(600, ErrorMessage = "Përshkrimi mund të ketë deri në 600 shkronja.")]
    public string? Summary { get; set; }

    public string? Body { get; set; }

    [StringLength(150)]
    public string? Author { get; set; }

    /// <summary>
    /// New forms default to published, while the featured and download flags start off.
    /// </summary>
    public bool IsPublished { get; set; } = true;
    public bool IsFeatured { get; set; }
    public bool AllowDownload { get; set; }

    /// <summary>Kopertina (PNG/JPG).</summary>
    public IFormFile? CoverFile { get; set; }
    /// <summary>Video (MP4/MOV) ose libri (PDF).</summary>
    public IFormFile? MediaFile { get; set; }
    /// <summary>Heq kopertinën e ngarkuar (mbetet ajo automatike).</summary>
    public bool RemoveCover { get; set; }

    /// <summary>Lidhja me videon origjinale — kopertina e deritanishme ruhet.</summary>
    public int? SourceVideoRequestId { get; set; }
    /// <summary>Lidhja me postimin/artikullin — kopertina ruhet.</summary>
    public int? SourceTextPostId { get; set; }

    public string? ExistingCoverPath { get; set; }
    public string? ExistingMediaPath { get; set; }
    public string? Slug { get; set; }
}

public class SiteContentIndexViewModel
{
    public SiteItemKind? Filter { get; set; }
    public List<SiteItem> Items { get; set; } = new();
}

public class SiteHomeViewModel
{
    public SiteItem? Featured { get; set; }
    public List<SiteItem> Videos { get; set; } = new();
    public List<SiteItem> Articles { get; set; } = new();
    public List<SiteItem> Books { get; set; } = new();
}

public class SiteListViewModel
{
    public SiteItemKind Kind { get; set; }
    public List<SiteItem> Items { get; set; } = new();
    /// <summary>
    /// Page numbering starts at 1, and HasMore tells the view whether another page follows.
    /// </summary>
    public int Page { get; set; } = 1;
    public bool HasMore { get; set; }
}

public class SiteDetailViewModel
{
    public SiteItem? Item { get; set; }
    public List<SiteItem> More { get; set; } = new();
}

/// <summary>Skedari i shkarkueshëm për një platformë, lexuar nga manifest.json i release-it.</summary>
public sealed record SiteDownloadFile(string? Url, long SizeBytes, string? Version);

/// <summary>
/// Each platform entry is nullable, so a missing build can be represented for each platform on its
/// own.
/// </summary>
public sealed record SiteDownloadViewModel(
    SiteDownloadFile? Windows,
    SiteDownloadFile? MacAppleSilicon,
    SiteDownloadFile? MacIntel);

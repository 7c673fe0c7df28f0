/*
 * Declares positional records for wizard pickers: items from the user's own library with loop
 * style and photo motion, and background videos and photos with author, size and an
 * AlreadyDownloaded flag.
 */
using System.ComponentModel.DataAnnotations;
using Cyredex.Domain.Enums;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Cyredex.Web.ViewModels;

public record MyLibraryItem(int AssetId, string FileName, string DisplayName, bool IsVideo, BackgroundLoopStyle LoopStyle, PhotoMotion PhotoMotion);

public record BackgroundVideoItem(int Id, string Thumbnail, string VideoUrl, string AuthorName, int Duration, int Width, int Height, bool AlreadyDownloaded);

public record BackgroundPhotoItem(int Id, string Thumbnail, string FullUrl, string AuthorName, int Width, int Height, bool AlreadyDownloaded);

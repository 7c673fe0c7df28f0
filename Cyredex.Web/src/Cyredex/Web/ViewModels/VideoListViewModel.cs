/*
 * Wraps a list of video status rows for a listing view.
 */
using System.Collections.Generic;

namespace Cyredex.Web.ViewModels;

public class VideoListViewModel
{
    public List<VideoStatusViewModel> Videos { get; set; } = new();
}

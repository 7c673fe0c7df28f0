/*
 * List page model that pairs mushaf requests with reciter names keyed by reciter id.
 */
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;

namespace Cyredex.Web.ViewModels;

public class MushafListViewModel
{
    public List<MushafVideoRequest> Videos { get; set; } = [];
    public Dictionary<ReciterId, string> ReciterNames { get; set; } = [];
}

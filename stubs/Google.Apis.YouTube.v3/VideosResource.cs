// Stand-in for the NuGet package Google.Apis.YouTube.v3, which the registry here does not serve.
// Written from its only caller (Cyredex YouTubeUploadService) on top of Google.Apis' public base classes.
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Google.Apis.YouTube.v3.Data;

namespace Google.Apis.YouTube.v3;

/// <summary>The "videos" collection.</summary>
public class VideosResource
{
    private readonly IClientService _service;

    public VideosResource(IClientService service)
    {
        _service = service;
    }

    /// <summary>
    /// Starts a resumable upload of <paramref name="stream"/> with <paramref name="body"/> as the
    /// video's metadata; <paramref name="part"/> names the metadata parts to set and return.
    /// </summary>
    public virtual InsertMediaUpload Insert(Video body, string part, Stream stream, string contentType) =>
        new(_service, body, part, stream, contentType);

    /// <summary>POST upload/youtube/v3/videos?uploadType=resumable&amp;part=…</summary>
    public class InsertMediaUpload : ResumableUpload<Video, Video>
    {
        public InsertMediaUpload(IClientService service, Video body, string part, Stream stream, string contentType)
            : base(service, "upload/youtube/v3/videos", "POST", stream, contentType)
        {
            Body = body;
            Part = part;
        }

        /// <summary>Comma-separated resource parts, e.g. "snippet,status".</summary>
        [RequestParameter("part", RequestParameterType.Query)]
        public virtual string Part { get; set; }
    }
}

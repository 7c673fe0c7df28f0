// Stand-in for the NuGet package Google.Apis.YouTube.v3, which the registry here does not serve.
// Written from its only caller (Cyredex YouTubeUploadService) on top of Google.Apis' public base classes.
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.YouTube.v3.Data;

/// <summary>A YouTube video resource.</summary>
public class Video : IDirectResponseSchema
{
    [JsonProperty("id")]
    public virtual string? Id { get; set; }

    [JsonProperty("snippet")]
    public virtual VideoSnippet? Snippet { get; set; }

    [JsonProperty("status")]
    public virtual VideoStatus? Status { get; set; }

    [JsonProperty("etag")]
    public virtual string? ETag { get; set; }
}

/// <summary>Basic details of a video.</summary>
public class VideoSnippet
{
    [JsonProperty("title")]
    public virtual string? Title { get; set; }

    [JsonProperty("description")]
    public virtual string? Description { get; set; }

    [JsonProperty("tags")]
    public virtual IList<string>? Tags { get; set; }
}

/// <summary>Upload and privacy state of a video.</summary>
public class VideoStatus
{
    /// <summary>"public", "unlisted" or "private".</summary>
    [JsonProperty("privacyStatus")]
    public virtual string? PrivacyStatus { get; set; }
}

// Stand-in for the NuGet package Google.Apis.YouTube.v3, which the registry here does not serve.
// Written from its only caller (Cyredex YouTubeUploadService) on top of Google.Apis' public base classes.
using Google.Apis.Services;

namespace Google.Apis.YouTube.v3;

/// <summary>The YouTube Data API v3 service, reduced to video upload.</summary>
public class YouTubeService : BaseClientService
{
    public YouTubeService(Initializer initializer) : base(initializer)
    {
        Videos = new VideosResource(this);
    }

    public override string Name => "youtube";

    /// <summary><see cref="BaseClientService.Initializer.BaseUri"/> overrides the default host.</summary>
    public override string BaseUri => GetEffectiveUri(BaseUriOverride, "https://www.googleapis.com/");

    public override string BasePath => "youtube/v3/";

    public override IList<string> Features => Array.Empty<string>();

    public virtual VideosResource Videos { get; }

    /// <summary>OAuth 2.0 scopes.</summary>
    public static class Scope
    {
        /// <summary>Manage your YouTube videos.</summary>
        public const string YoutubeUpload = "https://www.googleapis.com/auth/youtube.upload";
    }
}

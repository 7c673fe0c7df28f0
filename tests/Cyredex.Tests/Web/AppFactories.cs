/*
 * Defines the two WebApplicationFactory fixtures that the web tests share through the "web"
 * collection. DesktopAppFactory starts the app in desktop mode on a new data folder. It points the
 * outside-service URLs and client credentials at StandIns.BaseUrl and signs a client in through
 * the start URL with its token. ServerAppFactory keeps server mode but swaps the database for a
 * migrated SQLite file and Hangfire's storage for in-memory storage. It also provides helpers that
 * create the creator account and post the login form.
 */
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Identity;
using Cyredex.Infrastructure.Persistence;
using Hangfire;
using Hangfire.InMemory;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Cyredex.Tests.Web;

/// <summary>The web app as the launcher starts it: desktop mode on a temporary data folder.</summary>
public sealed class DesktopAppFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// The same token goes into the Desktop:Token setting and into the start URL, which
    /// StartedClientAsync checks.
    /// </summary>
    public const string Token = "test-desktop-token";
    /// <summary>
    /// Each factory gets its own temporary data folder.
    /// </summary>
    public string DataDir { get; } = Directory.CreateTempSubdirectory("cyredex-desktop-").FullName;
    public StandInServer StandIns { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // UseSetting values override the app's own configuration for these keys.
        builder.UseSetting("Desktop:Enabled", "true");
        builder.UseSetting("Desktop:Token", Token);
        builder.UseSetting("Desktop:DataDir", DataDir);
        // The outside services the jobs call are the stand-in server's.
        builder.UseSetting("ExternalApis:EveryAyah:BaseUrl", StandIns.BaseUrl + "/everyayah/data/");
        builder.UseSetting("ExternalApis:QuranFoundation:BaseUrl", StandIns.BaseUrl + "/quran/api/v4");
        builder.UseSetting("ExternalApis:Pexels:BaseUrl", StandIns.BaseUrl + "/pexels/v1/");
        builder.UseSetting("ExternalApis:Pexels:ApiKey", "test-key");
        builder.UseSetting("Mushaf:QuranApiUrl", StandIns.BaseUrl + "/quran/api/v4/");
        builder.UseSetting("Mushaf:BaseUrl", StandIns.BaseUrl + "/mushaf/");
        builder.UseSetting("Mushaf:FontCdnUrl", StandIns.BaseUrl + "/fonts/quran/hafs/");
        // The Mushaf cache is kept inside DataDir, so it belongs to this factory's data folder.
        builder.UseSetting("Mushaf:CachePath", Path.Combine(DataDir, "mushaf-cache"));
        // Whisper loads the stand-in model (stubs/whisper/make_tiny_model.py); a rooted directory stays as it is.
        builder.UseSetting("Whisper:ModelDirectory", Cyredex.Tests.Infrastructure.StandInWhisperModel.Directory);
        // Google sign-in, YouTube upload, Instagram Login and Graph: the stand-in's registered apps (stubs/services/publishing.py).
        builder.UseSetting("YouTube:ClientId", "cyredex-stand-in.apps.googleusercontent.com");
        builder.UseSetting("YouTube:ClientSecret", "stand-in-google-secret");
        builder.UseSetting("YouTube:AuthorizeUrl", StandIns.BaseUrl + "/google/o/oauth2/v2/auth");
        builder.UseSetting("YouTube:TokenEndpoint", StandIns.BaseUrl + "/google/token");
        builder.UseSetting("YouTube:ChannelEndpoint", StandIns.BaseUrl + "/google/youtube/v3/channels?part=snippet&mine=true");
        builder.UseSetting("YouTube:ApiBaseUrl", StandIns.BaseUrl + "/google/");
        builder.UseSetting("Instagram:AppId", "990000000000001");
        builder.UseSetting("Instagram:AppSecret", "stand-in-instagram-secret");
        builder.UseSetting("Instagram:AuthorizeUrl", StandIns.BaseUrl + "/instagram/oauth/authorize");
        builder.UseSetting("Instagram:TokenUrl", StandIns.BaseUrl + "/instagram/oauth/access_token");
        builder.UseSetting("Instagram:LongLivedUrl", StandIns.BaseUrl + "/instagram/graph/access_token");
        builder.UseSetting("Instagram:MeUrl", StandIns.BaseUrl + "/instagram/graph/me?fields=id,username");
        builder.UseSetting("Instagram:GraphBaseUrl", StandIns.BaseUrl + "/instagram/graph/");
    }

    protected override void Dispose(bool disposing)
    {
        // Disposing the base first stops the host, and StandIns is disposed only after that.
        base.Dispose(disposing);
        if (disposing) StandIns.Dispose();
    }

    /// <summary>The antiforgery token of a rendered form (the first one in the page).</summary>
    public static string FormToken(string html) =>
        System.Text.RegularExpressions.Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>A client signed in as the local user through the launcher's start URL.</summary>
    public async Task<HttpClient> StartedClientAsync()
    {
        // CreateClient keeps cookies by default, so the session set by the start URL stays on this
        // client.
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // The start URL must answer with a redirect when the token is right.
        Assert.Equal(System.Net.HttpStatusCode.Redirect, (await client.GetAsync($"/desktop/start?token={Token}")).StatusCode);
        return client;
    }
}

/// <summary>
/// Server mode. SQL Server is not on these machines, so only the database (the project's SQLite
/// context) and the Hangfire storage (in memory) are replaced.
/// </summary>
public sealed class ServerAppFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// The domain ends in .test, a name reserved for testing.
    /// </summary>
    public const string Email = "creator@example.test";
    public const string Password = "Creator-pass1";
    /// <summary>
    /// A unique file name under the temp folder gives each factory its own database.
    /// </summary>
    private readonly string _connection = $"Data Source={Path.Combine(Path.GetTempPath(), $"cyredex-server-{Guid.NewGuid():N}.db")}";

    public ServerAppFactory()
    {
        // Migrating before the host starts means the app finds the schema already in place.
        using var db = new SqliteAppDbContext(new DbContextOptionsBuilder<SqliteAppDbContext>().UseSqlite(_connection).Options);
        db.Database.Migrate();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.ConfigureTestServices(services =>
    {
        services.RemoveAll<AppDbContext>();
        // The SQLite context is registered under the AppDbContext type that the app resolves.
        services.AddDbContext<AppDbContext, SqliteAppDbContext>(o => o.UseSqlite(_connection));
        // GlobalConfiguration.Configuration is process-wide, so both factories configure the same
        // Hangfire object.
        services.Replace(ServiceDescriptor.Singleton<IGlobalConfiguration>(_ => GlobalConfiguration.Configuration.UseInMemoryStorage()));
        // Resolving IGlobalConfiguration first ensures UseInMemoryStorage has run and set
        // JobStorage.Current before this singleton reads it.
        services.Replace(ServiceDescriptor.Singleton<JobStorage>(sp => { sp.GetRequiredService<IGlobalConfiguration>(); return JobStorage.Current; }));
    });

    /// <summary>A member with a password, as an organisation's video creator.</summary>
    public async Task EnsureCreatorAsync()
    {
        using var scope = Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        // Returns early if the creator already exists, so tests can call this any number of times
        // against the shared database.
        if (await users.FindByEmailAsync(Email) is not null) return;
        var user = new ApplicationUser { UserName = Email, Email = Email };
        // If creation fails, Identity's error descriptions become the assertion message.
        var result = await users.CreateAsync(user, Password);
        Assert.True(result.Succeeded, string.Join("; ", result.Errors.Select(e => e.Description)));
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var org = new Organization { Name = "Test", CreatedAt = DateTime.UtcNow };
        db.Organizations.Add(org);
        // The organisation is saved first so its Id is assigned before the membership refers to
        // it.
        await db.SaveChangesAsync();
        db.OrganizationMembers.Add(new OrganizationMember { OrganizationId = org.Id, UserId = user.Id, Role = OrgRole.VideoCreator, CreatedAt = DateTime.UtcNow });
        await db.SaveChangesAsync();
    }

    /// <summary>Posts the login form as the creator, with the given password.</summary>
    public static async Task<HttpResponseMessage> PostLoginAsync(HttpClient client, string password)
    {
        // Loading the form with returnUrl /Content makes a successful post redirect there.
        var page = await client.GetStringAsync("/Account/Login?returnUrl=%2FContent");
        // The action is read from the rendered form, with its returnUrl query. It is HTML-decoded
        // because & appears as &amp; in the markup.
        var action = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(page, "action=\"(/Account/Login[^\"]*)\"").Groups[1].Value);
        // Field names come from nameof on LoginViewModel, so they follow any rename of those
        // properties.
        return await client.PostAsync(action, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = DesktopAppFactory.FormToken(page),
            [nameof(Cyredex.Web.ViewModels.LoginViewModel.Email)] = Email,
            [nameof(Cyredex.Web.ViewModels.LoginViewModel.Password)] = password,
        }));
    }

    /// <summary>A client signed in as the creator through the login form.</summary>
    public async Task<HttpClient> SignedInClientAsync()
    {
        await EnsureCreatorAsync();
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // A redirect status means the login succeeded; a failed login shows the form again with
        // 200.
        Assert.Equal(System.Net.HttpStatusCode.Redirect, (await PostLoginAsync(client, Password)).StatusCode);
        return client;
    }
}

/// <summary>
/// Both factories are created once and shared by every test class in the "web" collection.
/// </summary>
[CollectionDefinition("web")]
public sealed class WebCollection : ICollectionFixture<DesktopAppFactory>, ICollectionFixture<ServerAppFactory>;

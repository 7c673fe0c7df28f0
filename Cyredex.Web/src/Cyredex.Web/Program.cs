using Cyredex.Application.Interfaces;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure;
using Cyredex.Infrastructure.External;
using Cyredex.Infrastructure.Identity;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Authorization;
using Cyredex.Web.Desktop;
using Cyredex.Web.Hubs;
using Cyredex.Web.Infrastructure;
using Cyredex.Web.Services;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.AspNetCore.StaticFiles;

// The launcher passes "--desktop --urls …"; the command-line provider would take "--urls" as the
// switch's value, so the switch is removed before the builder reads the arguments.
var builder = WebApplication.CreateBuilder(args.Where(a => a != "--desktop").ToArray());
if (args.Contains("--desktop"))
    builder.Configuration["Desktop:Enabled"] = "true";
var isDesktop = builder.Configuration.IsDesktop();

if (isDesktop)
{
    // The launcher hands its token, process id and data folder over in these variables.
    foreach (var (variable, key) in new[] {
        ("CYREDEX_DESKTOP_TOKEN", "Desktop:Token"), ("CYREDEX_PARENT_PID", "Desktop:ParentPid"), ("CYREDEX_DATA_DIR", "Desktop:DataDir") })
    {
        if (Environment.GetEnvironmentVariable(variable) is { Length: > 0 } value)
            builder.Configuration[key] = value;
    }
    var dataDir = builder.Configuration["Desktop:DataDir"] ??= Path.Combine(builder.Environment.ContentRootPath, "desktop-data");
    Directory.CreateDirectory(dataDir);
    builder.Configuration["Desktop:DatabasePath"] ??= Path.Combine(dataDir, "cyredex.db");
    // DesktopSettings/SavePexelsKey writes this file; reloading lets a new key apply at once.
    builder.Configuration.AddJsonFile(Path.Combine(dataDir, "settings.json"), optional: true, reloadOnChange: true);
}

builder.Services.AddControllersWithViews(options =>
{
    options.Filters.Add<OrgMembershipRequiredFilter>();
    options.Filters.Add<TranslatorRestrictionFilter>();
});
builder.Services.AddInfrastructureServices(builder.Configuration);

builder.Services.AddIdentity<ApplicationUser, IdentityRole>()
    .AddEntityFrameworkStores<AppDbContext>()
    .AddDefaultTokenProviders()
    .AddApiEndpoints()
    .AddClaimsPrincipalFactory<OrgClaimsPrincipalFactory>();
// The mobile and preview APIs authenticate with Identity's bearer tokens, issued at /api/auth/login.
builder.Services.AddAuthentication().AddBearerToken(IdentityConstants.BearerScheme);
builder.Services.AddAuthorization(options =>
{
    options.AddPolicy(AuthorizationPolicies.RequireOrgAdmin,
        p => p.AddRequirements(new OrgRoleRequirement(OrgRole.OrgAdmin)));
    options.AddPolicy(AuthorizationPolicies.RequireVideoCreatorOrAbove,
        p => p.AddRequirements(new OrgRoleRequirement(OrgRole.OrgAdmin, OrgRole.VideoCreator)));
    options.AddPolicy(AuthorizationPolicies.RequireTranslator,
        p => p.AddRequirements(new OrgRoleRequirement(OrgRole.OrgAdmin, OrgRole.Translator)));
});
builder.Services.AddScoped<IAuthorizationHandler, OrgRoleAuthorizationHandler>();
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<ICurrentOrgContext, CurrentOrgContext>();

builder.Services.AddSignalR();
builder.Services.AddSingleton<IVideoProgressNotifier, SignalRVideoProgressNotifier>();
// Every job is enqueued on the machine's own queue.
builder.Services.AddHangfireServer(options => options.Queues = new[] { HangfireQueues.Local, "default" });

builder.Services.AddRateLimiter(options => options.AddFixedWindowLimiter(ServerBackgroundSearchClient.RateLimitPolicy, limiter =>
{
    limiter.PermitLimit = 60;
    limiter.Window = TimeSpan.FromMinutes(1);
}));
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();
builder.Services.AddMemoryCache();
// The review page sends its token in this header on JSON posts.
builder.Services.AddAntiforgery(options => options.HeaderName = "X-CSRF-TOKEN");

// Uploads of up to 200 MB (250 MB with the rest of the form) must get through to the actions.
const long MaxRequestBytes = 250L * 1024 * 1024;
builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = MaxRequestBytes);
builder.Services.Configure<FormOptions>(options => options.MultipartBodyLengthLimit = MaxRequestBytes);

// Refresh and access tokens are stored protected, so the keys must outlive a restart.
var keysDir = isDesktop
    ? Path.Combine(builder.Configuration["Desktop:DataDir"]!, "keys")
    : Path.Combine(builder.Environment.ContentRootPath, "keys");
builder.Services.AddDataProtection()
    .SetApplicationName("Cyredex")
    .PersistKeysToFileSystem(new DirectoryInfo(keysDir));

if (isDesktop)
    builder.Services.AddHostedService<ParentWatchService>();

var app = builder.Build();

if (!isDesktop && !app.Environment.IsDevelopment())
    app.UseExceptionHandler("/Home/Error");

// Mushaf videos come with an .srt beside them, which the default table does not serve.
var contentTypes = new FileExtensionContentTypeProvider();
contentTypes.Mappings[".srt"] = "application/x-subrip";
app.UseStaticFiles(new StaticFileOptions { ContentTypeProvider = contentTypes });

app.UseRouting();
app.UseRateLimiter();
app.UseAuthentication();
if (isDesktop)
    app.UseMiddleware<DesktopAuthMiddleware>();
app.UseSession();
app.UseAuthorization();

app.UseHangfireDashboard("/hangfire", new DashboardOptions
{
    Authorization = new[] { new HangfireDashboardAuthFilter(app.Services.GetRequiredService<IServiceScopeFactory>()) }
});
app.MapHub<VideoHub>("/hubs/video");
app.MapGroup("/api/auth").MapIdentityApi<ApplicationUser>();
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

if (isDesktop)
    await DesktopSetup.RunAsync(app.Services);
else
    await OrganizationSeeder.SeedAsync(app.Services);

// Only the server's videos expire; the desktop app keeps the user's own videos on their machine.
if (!isDesktop)
    RecurringJob.AddOrUpdate<CleanupJob>("cleanup", HangfireQueues.Local, job => job.RunAsync(), Cron.Daily());

app.Run();

/// <summary>The entry point's class, named so that tests can start the app.</summary>
public partial class Program;

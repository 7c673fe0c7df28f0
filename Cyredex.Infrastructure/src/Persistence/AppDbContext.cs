/*
 * Entity Framework Core context that extends IdentityDbContext, so the Identity user, role and
 * user-role tables share one model with the domain entity sets below. Model building runs in a
 * fixed order: the base Identity mapping first, then every configuration class found in this
 * assembly. The protected constructor lets a subclass that takes its own options type reuse the
 * same sets and configuration.
 */
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Infrastructure.Persistence;

public class AppDbContext : IdentityDbContext<ApplicationUser>
{
    /// <summary>
    /// Takes options typed to AppDbContext; a subclass cannot pass its own typed options here, so
    /// it uses the protected overload instead.
    /// </summary>
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options) { }

    // Protected constructor overload for provider-specific subclasses
    // (SqliteAppDbContext) — lets them reuse the base model and DbSet
    // declarations while passing their own options type.
    protected AppDbContext(DbContextOptions options) : base(options) { }

    /// <summary>
    /// EF Core still finds these getter-only properties as entity types; because they have no
    /// setter, each read calls Set&lt;T&gt;() rather than returning a stored field.
    /// </summary>
    public DbSet<VideoRequest> VideoRequests => Set<VideoRequest>();
    public DbSet<Verse> Verses => Set<Verse>();
    public DbSet<Reciter> Reciters => Set<Reciter>();
    public DbSet<BackgroundAsset> BackgroundAssets => Set<BackgroundAsset>();
    public DbSet<WatermarkAsset> WatermarkAssets => Set<WatermarkAsset>();
    public DbSet<EndScreenAsset> EndScreenAssets => Set<EndScreenAsset>();
    public DbSet<YouTubeCredential> YouTubeCredentials => Set<YouTubeCredential>();
    public DbSet<InstagramCredential> InstagramCredentials => Set<InstagramCredential>();
    public DbSet<TikTokCredential> TikTokCredentials => Set<TikTokCredential>();
    public DbSet<UserSocialProfile> SocialProfiles => Set<UserSocialProfile>();
    public DbSet<StylePreset> StylePresets => Set<StylePreset>();
    public DbSet<VideoTemplate> VideoTemplates => Set<VideoTemplate>();
    public DbSet<TextPost> TextPosts => Set<TextPost>();
    public DbSet<Organization> Organizations => Set<Organization>();
    public DbSet<OrganizationMember> OrganizationMembers => Set<OrganizationMember>();
    public DbSet<ActivityLog> ActivityLogs => Set<ActivityLog>();
    public DbSet<SiteItem> SiteItems => Set<SiteItem>();
    public DbSet<MushafVideoRequest> MushafVideoRequests => Set<MushafVideoRequest>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Runs first so the Identity tables are mapped before the assembly configurations, which
        // may then adjust them.
        base.OnModelCreating(modelBuilder);
        // Picks up every IEntityTypeConfiguration in the assembly that holds AppDbContext, so a
        // new configuration class needs no line here.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(AppDbContext).Assembly);
    }
}

/*
 * Builds the application's SQL Server schema from an empty database. Up creates every table with
 * its columns, keys and defaults, seeds the Reciters rows, then adds the indexes. Down drops the
 * same tables, each referencing table before the table it points to. In Up, the tables other
 * tables reference (AspNetRoles, AspNetUsers, BackgroundAssets, EndScreenAssets, WatermarkAssets)
 * come before the tables with foreign keys to them, because a foreign key cannot name a table that
 * does not yet exist. Column types are SQL Server's own: nvarchar, datetime2, bit, int, float for
 * double and real for float. CA1814 is switched off because the seed call passes its rows as a
 * two-dimensional object array.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Cyredex.Infrastructure.Persistence.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Log rows keyed by an identity column that starts at 1 and steps by 1. OrganizationId
            // and UserId have no foreign key and no index, so the database does not check that
            // they name an existing organization or user. UserId is nvarchar(max), a type SQL
            // Server will not accept as an index key column.
            migrationBuilder.CreateTable(
                name: "ActivityLogs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    OrganizationId = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Action = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Details = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // The identity Id alone is the key; nothing else in a log row must be unique,
                    // so the same action by the same user at the same time is stored as separate
                    // rows.
                    table.PrimaryKey("PK_ActivityLogs", x => x.Id);
                });

            // Role table of the ASP.NET Core Identity schema. Its string Id is nvarchar(450)
            // rather than nvarchar(max) because it is the key and the target of AspNetRoleClaims
            // and AspNetUserRoles; 450 characters is 900 bytes, the SQL Server limit for a
            // clustered index key.
            migrationBuilder.CreateTable(
                name: "AspNetRoles",
                columns: table => new
                {
                    Id = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    NormalizedName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // No identity annotation is set on Id, so the database does not generate role
                    // ids; every insert must supply one.
                    table.PrimaryKey("PK_AspNetRoles", x => x.Id);
                });

            // User table of the Identity schema. The normalized name and email columns are capped
            // at 256 so they can carry UserNameIndex and EmailIndex, created further down.
            // LockoutEnd is datetimeoffset and keeps its UTC offset, unlike the datetime2 columns
            // elsewhere in this schema.
            migrationBuilder.CreateTable(
                name: "AspNetUsers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    UserName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    NormalizedUserName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Email = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    NormalizedEmail = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    EmailConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    PasswordHash = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SecurityStamp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PhoneNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PhoneNumberConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    TwoFactorEnabled = table.Column<bool>(type: "bit", nullable: false),
                    LockoutEnd = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    LockoutEnabled = table.Column<bool>(type: "bit", nullable: false),
                    AccessFailedCount = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Users also get a caller-supplied string Id. AspNetUserClaims,
                    // AspNetUserLogins, AspNetUserRoles and AspNetUserTokens all point at this key
                    // with cascading deletes, so deleting a user removes their rows in those four
                    // tables too.
                    table.PrimaryKey("PK_AspNetUsers", x => x.Id);
                });

            // Background files used by text posts and video requests. UserId and OrganizationId
            // are both nullable and unconstrained, so a row may belong to neither. BackgroundType,
            // LoopStyle, PhotoMotion, IsActive and IsFavorite are non-null with no database
            // default, so an INSERT that leaves any of them out fails.
            migrationBuilder.CreateTable(
                name: "BackgroundAssets",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    FileName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DisplayName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    BackgroundType = table.Column<int>(type: "int", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    UserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OrganizationId = table.Column<int>(type: "int", nullable: true),
                    IsFavorite = table.Column<bool>(type: "bit", nullable: false),
                    Tag = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LoopStyle = table.Column<int>(type: "int", nullable: false),
                    PhotoMotion = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Referenced by TextPosts (BackgroundAssetId) and twice by VideoRequests
                    // (BackgroundAssetId and Background2AssetId). That is why it is created before
                    // both tables and dropped after both in Down.
                    table.PrimaryKey("PK_BackgroundAssets", x => x.Id);
                });

            // End-screen uploads. UserId is required and OrganizationId optional, and neither has
            // a foreign key. OriginalFileName sits beside FileName, so the stored name and the
            // uploaded name are kept apart. CreatedAt has no default here, unlike on
            // WatermarkAssets, so the inserting code must set it.
            migrationBuilder.CreateTable(
                name: "EndScreenAssets",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    OrganizationId = table.Column<int>(type: "int", nullable: true),
                    FileName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    OriginalFileName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DisplayName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EndScreenAssets", x => x.Id);
                });

            // One connected account per row, with its token held as plain nvarchar(max) text.
            // UserId is nvarchar(max) with no index. Unlike the TikTok and YouTube tables, nothing
            // here limits a user to one row.
            migrationBuilder.CreateTable(
                name: "InstagramCredentials",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    EncryptedAccessToken = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    InstagramUserId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    InstagramUsername = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExpiresAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ConnectedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // ExpiresAt and ConnectedAt are required and have no default, so every insert
                    // must give both times.
                    table.PrimaryKey("PK_InstagramCredentials", x => x.Id);
                });

            // Jobs for Mushaf page videos: the surah and ayah range, the style choices as strings,
            // and the job's status, progress and output paths. ReciterId is an int with no foreign
            // key to Reciters, so the database does not check that the reciter exists. No style
            // string has a length cap, so each is nvarchar(max).
            migrationBuilder.CreateTable(
                name: "MushafVideoRequests",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SurahNumber = table.Column<int>(type: "int", nullable: false),
                    AyahStart = table.Column<int>(type: "int", nullable: false),
                    AyahEnd = table.Column<int>(type: "int", nullable: false),
                    ReciterId = table.Column<int>(type: "int", nullable: false),
                    MushafStyle = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PanelStyle = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    AlbanianEdition = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Theme = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    HighlightAyah = table.Column<bool>(type: "bit", nullable: false),
                    IncludeBismillah = table.Column<bool>(type: "bit", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    ProgressPercent = table.Column<int>(type: "int", nullable: false),
                    ProgressMessage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ErrorMessage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OutputFilePath = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ThumbnailPath = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DurationSec = table.Column<double>(type: "float", nullable: false),
                    YouTubeDescription = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SubtitlesSrtPath = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OrganizationId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // No other table points at MushafVideoRequests, and no index exists beyond its
                    // key. A lookup by UserId or OrganizationId therefore reads the whole table.
                    table.PrimaryKey("PK_MushafVideoRequests", x => x.Id);
                });

            // Links users to organizations with a Role int and a creation time. There is no
            // foreign key or unique index on OrganizationId and UserId, so the database accepts
            // the same user in the same organization more than once.
            migrationBuilder.CreateTable(
                name: "OrganizationMembers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    OrganizationId = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Role = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Membership rows are addressed by their own identity Id, not by the
                    // (OrganizationId, UserId) pair.
                    table.PrimaryKey("PK_OrganizationMembers", x => x.Id);
                });

            // Organization names are nvarchar(max) and not unique, so two organizations may share
            // a name.
            migrationBuilder.CreateTable(
                name: "Organizations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Many tables carry an OrganizationId, but none declares a foreign key to this
                    // table. Deleting an organization leaves all of those rows as they are.
                    table.PrimaryKey("PK_Organizations", x => x.Id);
                });

            // Lookup table of reciters, filled by the InsertData call below from
            // ReciterConfiguration's HasData. DisplayName is capped at 120 characters, as that
            // configuration sets. Code is an int with its own unique index.
            migrationBuilder.CreateTable(
                name: "Reciters",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Code = table.Column<int>(type: "int", nullable: false),
                    DisplayName = table.Column<string>(type: "nvarchar(120)", maxLength: 120, nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // MushafVideoRequests, VideoTemplates and VideoRequests each hold a ReciterId,
                    // but none has a foreign key to this key. A reciter row can be removed while
                    // those rows still hold its number.
                    table.PrimaryKey("PK_Reciters", x => x.Id);
                });

            // Site content of several kinds, told apart by the Kind int. Slug is required but has
            // no unique index, so the database does not stop two items from sharing a slug.
            // SourceVideoRequestId and SourceTextPostId are nullable ints without foreign keys, so
            // an item remains after the request or post it points to is deleted.
            migrationBuilder.CreateTable(
                name: "SiteItems",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Kind = table.Column<int>(type: "int", nullable: false),
                    OrganizationId = table.Column<int>(type: "int", nullable: false),
                    CreatedByUserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Slug = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Summary = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Body = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Author = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CoverPath = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MediaPath = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsPublished = table.Column<bool>(type: "bit", nullable: false),
                    IsFeatured = table.Column<bool>(type: "bit", nullable: false),
                    AllowDownload = table.Column<bool>(type: "bit", nullable: false),
                    SourceVideoRequestId = table.Column<int>(type: "int", nullable: true),
                    SourceTextPostId = table.Column<int>(type: "int", nullable: true),
                    PublishedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ViewCount = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // ViewCount is a non-null int with no default, so it must be written on
                    // insert; as int it tops out at 2,147,483,647.
                    table.PrimaryKey("PK_SiteItems", x => x.Id);
                });

            // Per-user handles for three services, each optional. UserId is required but neither
            // unique nor indexed, so the database allows several profile rows for one user.
            migrationBuilder.CreateTable(
                name: "SocialProfiles",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    YoutubeHandle = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InstagramHandle = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TikTokHandle = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // UpdatedAt has no database default, so the inserting code supplies it.
                    table.PrimaryKey("PK_SocialProfiles", x => x.Id);
                });

            // Named text styles saved by a user. The colour and style fields are unbounded
            // nvarchar(max), unlike the seven-character colour columns of VideoTemplates, so the
            // database puts no limit on their length or form.
            migrationBuilder.CreateTable(
                name: "StylePresets",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    FontFamily = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ArabicColor = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    AlbanianColor = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    TextBackdrop = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ReferenceStyle = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // There is no index on UserId here, so listing a user's presets reads the
                    // whole table.
                    table.PrimaryKey("PK_StylePresets", x => x.Id);
                });

            // Connected account per user. UserId is nvarchar(450) so it can carry the unique
            // IX_TikTokCredentials_UserId index created below; that index allows at most one row
            // per user, so a second insert for the same user fails. ConnectedAt takes
            // GETUTCDATE(), the server's UTC time, when an insert leaves it out.
            migrationBuilder.CreateTable(
                name: "TikTokCredentials",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: false),
                    EncryptedRefreshToken = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    OpenId = table.Column<string>(type: "nvarchar(120)", maxLength: 120, nullable: true),
                    Username = table.Column<string>(type: "nvarchar(120)", maxLength: 120, nullable: true),
                    ConnectedAt = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "GETUTCDATE()")
                },
                constraints: table =>
                {
                    // Nothing references this table and it references nothing, so its place in Up
                    // and Down is free.
                    table.PrimaryKey("PK_TikTokCredentials", x => x.Id);
                });

            // Cache of ayah texts per edition. Edition is capped at 50 characters and Text at
            // 2000, and SQL Server rejects a longer value with a truncation error rather than
            // cutting it. The unique index on (SurahNumber, AyahNumber, Edition) created below
            // allows only one row per ayah per edition.
            migrationBuilder.CreateTable(
                name: "Verses",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SurahNumber = table.Column<int>(type: "int", nullable: false),
                    AyahNumber = table.Column<int>(type: "int", nullable: false),
                    Edition = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Text = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: false),
                    CachedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // CachedAt has no default and must be supplied on insert.
                    table.PrimaryKey("PK_Verses", x => x.Id);
                });

            // Saved sets of video settings. The colour columns are nvarchar(7), room for a
            // seven-character value such as the "#FFFFFF" used as a default on VideoRequests, and
            // the font and preset names have their own caps. The asset ids are nullable ints
            // without foreign keys, unlike the same columns on VideoRequests, so deleting an asset
            // leaves templates that name it unchanged. OutputHeight defaults to 1280, and
            // WordHighlight and IsDefault to false, when an insert omits them.
            migrationBuilder.CreateTable(
                name: "VideoTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    OrganizationId = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: false),
                    Name = table.Column<string>(type: "nvarchar(80)", maxLength: 80, nullable: false),
                    AlbanianEdition = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                    ReciterId = table.Column<int>(type: "int", nullable: false),
                    BackgroundAssetId = table.Column<int>(type: "int", nullable: true),
                    Background2AssetId = table.Column<int>(type: "int", nullable: true),
                    WatermarkAssetId = table.Column<int>(type: "int", nullable: true),
                    EndScreenAssetId = table.Column<int>(type: "int", nullable: true),
                    WatermarkPosition = table.Column<int>(type: "int", nullable: false),
                    FontFamily = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    ArabicFontFamily = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ArabicWordSpacing = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    VideoStylePreset = table.Column<string>(type: "nvarchar(40)", maxLength: 40, nullable: false),
                    TextSizePreset = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    ArabicTextSizePreset = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    AlbanianTextSizePreset = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    ArabicFontColor = table.Column<string>(type: "nvarchar(7)", maxLength: 7, nullable: false),
                    FontColor = table.Column<string>(type: "nvarchar(7)", maxLength: 7, nullable: false),
                    TextBackdrop = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                    ReferenceStyle = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                    TextPositionY = table.Column<float>(type: "real", nullable: false),
                    VideoBitrateKbps = table.Column<int>(type: "int", nullable: false),
                    SocialBarStyle = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    SocialBarTiming = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    SocialBarColor = table.Column<string>(type: "nvarchar(7)", maxLength: 7, nullable: false),
                    HighlightColor = table.Column<string>(type: "nvarchar(7)", maxLength: 7, nullable: false),
                    OutputHeight = table.Column<int>(type: "int", nullable: false, defaultValue: 1280),
                    TitleFontFamily = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    TitleSizePreset = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    TitleColor = table.Column<string>(type: "nvarchar(7)", maxLength: 7, nullable: false),
                    TitleFrameStyle = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false),
                    WordHighlight = table.Column<bool>(type: "bit", nullable: false, defaultValue: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false, defaultValue: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "GETUTCDATE()"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // OrganizationId and UserId are both indexed below, so templates can be listed
                    // by either. IsDefault has no unique index, so the database does not limit how
                    // many templates carry it.
                    table.PrimaryKey("PK_VideoTemplates", x => x.Id);
                });

            // Watermark uploads. FileName and OriginalFileName are capped at 260 characters,
            // DisplayName at 120, and CreatedAt defaults to GETUTCDATE(). IsDefault has no unique
            // index, so more than one watermark per user can carry it.
            migrationBuilder.CreateTable(
                name: "WatermarkAssets",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: false),
                    OrganizationId = table.Column<int>(type: "int", nullable: true),
                    FileName = table.Column<string>(type: "nvarchar(260)", maxLength: 260, nullable: false),
                    OriginalFileName = table.Column<string>(type: "nvarchar(260)", maxLength: 260, nullable: false),
                    DisplayName = table.Column<string>(type: "nvarchar(120)", maxLength: 120, nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    DefaultPosition = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "GETUTCDATE()")
                },
                constraints: table =>
                {
                    // Referenced by TextPosts and VideoRequests with SetNull, so deleting a
                    // watermark clears their WatermarkAssetId and keeps the rows. Because of those
                    // references, Down drops it last.
                    table.PrimaryKey("PK_WatermarkAssets", x => x.Id);
                });

            // Same shape as TikTokCredentials: a unique nvarchar(450) UserId, so each user has at
            // most one row; an optional ChannelId and ChannelTitle with their own caps; and
            // ConnectedAt defaulting to the UTC time of insert.
            migrationBuilder.CreateTable(
                name: "YouTubeCredentials",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: false),
                    EncryptedRefreshToken = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ChannelId = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    ChannelTitle = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    ConnectedAt = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "GETUTCDATE()")
                },
                constraints: table =>
                {
                    // UserId is not a foreign key to AspNetUsers, so deleting a user does not
                    // remove this row.
                    table.PrimaryKey("PK_YouTubeCredentials", x => x.Id);
                });

            // Claims attached to a role. RoleId matches the nvarchar(450) type of AspNetRoles.Id,
            // which the foreign key below needs.
            migrationBuilder.CreateTable(
                name: "AspNetRoleClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RoleId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ClaimType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClaimValue = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Claim rows get their own identity Id, so a role can hold the same claim type
                    // and value more than once.
                    table.PrimaryKey("PK_AspNetRoleClaims", x => x.Id);
                    // Cascade: deleting a role deletes its claims in the same statement, so a role
                    // can be removed without clearing this table first.
                    table.ForeignKey(
                        name: "FK_AspNetRoleClaims_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Claims attached to a user, in the same shape as AspNetRoleClaims with UserId in
            // place of RoleId.
            migrationBuilder.CreateTable(
                name: "AspNetUserClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ClaimType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClaimValue = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Identity Id as key; repeated claims for one user are separate rows.
                    table.PrimaryKey("PK_AspNetUserClaims", x => x.Id);
                    // Deleting a user deletes all of that user's claims.
                    table.ForeignKey(
                        name: "FK_AspNetUserClaims_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // External logins linked to a user, one row per provider and provider key, with no
            // generated Id.
            migrationBuilder.CreateTable(
                name: "AspNetUserLogins",
                columns: table => new
                {
                    LoginProvider = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ProviderKey = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ProviderDisplayName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UserId = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    // Composite key: a given provider key for a given provider can belong to only
                    // one row, and so to only one user.
                    table.PrimaryKey("PK_AspNetUserLogins", x => new { x.LoginProvider, x.ProviderKey });
                    // Cascade: a user's external logins are deleted with the user; the
                    // IX_AspNetUserLogins_UserId index below lets SQL Server find them.
                    table.ForeignKey(
                        name: "FK_AspNetUserLogins_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Join table between users and roles, holding only the two ids.
            migrationBuilder.CreateTable(
                name: "AspNetUserRoles",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    RoleId = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    // The (UserId, RoleId) key stops the same user from being given the same role
                    // twice.
                    table.PrimaryKey("PK_AspNetUserRoles", x => new { x.UserId, x.RoleId });
                    // Deleting a role removes every assignment of it.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user removes all their role assignments. With both foreign keys
                    // cascading, a row is deleted when either side is deleted.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Tokens stored per user, provider and token name, with a nullable value.
            migrationBuilder.CreateTable(
                name: "AspNetUserTokens",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    LoginProvider = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Three-column key: one value per user, provider and name, so storing the same
                    // name again must update the row and not insert a new one.
                    table.PrimaryKey("PK_AspNetUserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                    table.ForeignKey(
                        name: "FK_AspNetUserTokens_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Text post jobs with many database defaults. An insert that omits Kind, Aspect,
            // StyleKey, OutputKind, TextBackdrop, FontScale, VideoDurationSec, SourceType,
            // SubtitleStyleKey, OutputHeight, Status or the two timestamps gets the values set
            // here, for example FontScale 1, VideoDurationSec 7.0 and OutputHeight 1920. UserId
            // and SessionId are both nullable and both indexed below, so a post can be found by
            // either.
            migrationBuilder.CreateTable(
                name: "TextPosts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    SessionId = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    Kind = table.Column<int>(type: "int", nullable: false, defaultValue: 2),
                    Aspect = table.Column<int>(type: "int", nullable: false, defaultValue: 1),
                    BodyText = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: false),
                    Attribution = table.Column<string>(type: "nvarchar(300)", maxLength: 300, nullable: true),
                    Translator = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    StyleKey = table.Column<string>(type: "nvarchar(48)", maxLength: 48, nullable: false, defaultValue: "Elegant"),
                    OutputKind = table.Column<int>(type: "int", nullable: false, defaultValue: 2),
                    BackgroundAssetId = table.Column<int>(type: "int", nullable: true),
                    TextColor = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: true),
                    TextBackdrop = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "Auto"),
                    TextPositionY = table.Column<float>(type: "real", nullable: false),
                    FontScale = table.Column<float>(type: "real", nullable: false, defaultValue: 1f),
                    VideoDurationSec = table.Column<double>(type: "float", nullable: false, defaultValue: 7.0),
                    SourceType = table.Column<int>(type: "int", nullable: false, defaultValue: 1),
                    SourceVideoPath = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    YoutubeUrl = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    SubtitleStyleKey = table.Column<string>(type: "nvarchar(48)", maxLength: 48, nullable: false, defaultValue: "CleanBottom"),
                    WatermarkAssetId = table.Column<int>(type: "int", nullable: true),
                    BlurredPad = table.Column<bool>(type: "bit", nullable: false),
                    OutputHeight = table.Column<int>(type: "int", nullable: false, defaultValue: 1920),
                    Status = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ErrorMessage = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                    OutputFilePath = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    ThumbnailPath = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "GETUTCDATE()"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "GETUTCDATE()")
                },
                constraints: table =>
                {
                    // Apart from the identity Id, BodyText, TextPositionY and BlurredPad are the
                    // only non-null columns without a default, so every insert must supply them.
                    table.PrimaryKey("PK_TextPosts", x => x.Id);
                    // SetNull: deleting a background asset keeps the post and clears its
                    // BackgroundAssetId, which is possible because that column is nullable.
                    table.ForeignKey(
                        name: "FK_TextPosts_BackgroundAssets_BackgroundAssetId",
                        column: x => x.BackgroundAssetId,
                        principalTable: "BackgroundAssets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Same for watermarks: the post remains, with WatermarkAssetId set to NULL.
                    table.ForeignKey(
                        name: "FK_TextPosts_WatermarkAssets_WatermarkAssetId",
                        column: x => x.WatermarkAssetId,
                        principalTable: "WatermarkAssets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // The main video job table. BackgroundAssetId is required, while the second
            // background, the watermark and the end screen are optional. The string defaults, such
            // as VideoStylePreset "EmeraldGold" and the "#FFFFFF" colours, fill in when an insert
            // omits them. AyahNumberEnd is nullable beside the required AyahNumber. ShareToken is
            // capped at 20 characters and uniquely indexed below when present.
            migrationBuilder.CreateTable(
                name: "VideoRequests",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ContentType = table.Column<int>(type: "int", nullable: false),
                    SurahNumber = table.Column<int>(type: "int", nullable: false),
                    AyahNumber = table.Column<int>(type: "int", nullable: false),
                    AyahNumberEnd = table.Column<int>(type: "int", nullable: true),
                    ReciterId = table.Column<int>(type: "int", nullable: false),
                    BackgroundAssetId = table.Column<int>(type: "int", nullable: false),
                    Background2AssetId = table.Column<int>(type: "int", nullable: true),
                    WatermarkAssetId = table.Column<int>(type: "int", nullable: true),
                    WatermarkPosition = table.Column<int>(type: "int", nullable: false, defaultValue: 1),
                    EndScreenAssetId = table.Column<int>(type: "int", nullable: true),
                    FontFamily = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ArabicFontFamily = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ArabicWordSpacing = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    VideoStylePreset = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false, defaultValue: "EmeraldGold"),
                    TextSizePreset = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "Medium"),
                    ArabicTextSizePreset = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "Medium"),
                    AlbanianTextSizePreset = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "Medium"),
                    ArabicFontColor = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "#FFFFFF"),
                    FontColor = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "#FFFFFF"),
                    TextBackdrop = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "None"),
                    ReferenceStyle = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    TextPositionY = table.Column<float>(type: "real", nullable: false),
                    AlbanianEdition = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    VideoBitrateKbps = table.Column<int>(type: "int", nullable: false),
                    SocialBarStyle = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SocialBarTiming = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SocialBarColor = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "#FFFFFF"),
                    HighlightColor = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "#C9A961"),
                    OutputHeight = table.Column<int>(type: "int", nullable: false, defaultValue: 1280),
                    Status = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ErrorMessage = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                    OutputFilePath = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    UserId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    OrganizationId = table.Column<int>(type: "int", nullable: true),
                    CustomTranslationsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ManualTimingsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ReviewChunksJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AudioSource = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    UploadedAudioPath = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    AudioTrimStartSec = table.Column<double>(type: "float", nullable: false),
                    AudioTrimEndSec = table.Column<double>(type: "float", nullable: false),
                    UploadedReciterName = table.Column<string>(type: "nvarchar(120)", maxLength: 120, nullable: true),
                    YoutubeVideoId = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    InstagramMediaId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TikTokPublishId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ShareToken = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                    TranslationOfRequestId = table.Column<int>(type: "int", nullable: true),
                    SharedWithCollaborators = table.Column<bool>(type: "bit", nullable: false),
                    VideoTitle = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VideoTitlePosition = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    TitleFontFamily = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false, defaultValue: "Montserrat"),
                    TitleSizePreset = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "Medium"),
                    TitleColor = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "#FFFFFF"),
                    TitleFrameStyle = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false, defaultValue: "None"),
                    TitleAudioStartSec = table.Column<double>(type: "float", nullable: true),
                    TitleAudioDurationSec = table.Column<double>(type: "float", nullable: true),
                    TitleChunkSilence = table.Column<bool>(type: "bit", nullable: false),
                    EndSilence = table.Column<bool>(type: "bit", nullable: false),
                    WordHighlight = table.Column<bool>(type: "bit", nullable: false, defaultValue: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "GETUTCDATE()"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "GETUTCDATE()")
                },
                constraints: table =>
                {
                    // The non-null columns without a default include ContentType, SurahNumber,
                    // AyahNumber, ReciterId, BackgroundAssetId, the font and spacing strings,
                    // ReferenceStyle, TextPositionY, AlbanianEdition, VideoBitrateKbps, the social
                    // bar style and timing, VideoTitlePosition, the audio trim times and the
                    // silence and sharing flags. An insert missing any of them fails.
                    table.PrimaryKey("PK_VideoRequests", x => x.Id);
                    // SetNull on the optional second background: deleting that asset leaves the
                    // request with only its first background.
                    table.ForeignKey(
                        name: "FK_VideoRequests_BackgroundAssets_Background2AssetId",
                        column: x => x.Background2AssetId,
                        principalTable: "BackgroundAssets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Restrict on the required BackgroundAssetId. The column cannot hold NULL, so
                    // SQL Server refuses to delete a background asset that any request still uses;
                    // those requests must be changed or deleted first.
                    table.ForeignKey(
                        name: "FK_VideoRequests_BackgroundAssets_BackgroundAssetId",
                        column: x => x.BackgroundAssetId,
                        principalTable: "BackgroundAssets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting an end-screen asset clears EndScreenAssetId on the requests that
                    // used it.
                    table.ForeignKey(
                        name: "FK_VideoRequests_EndScreenAssets_EndScreenAssetId",
                        column: x => x.EndScreenAssetId,
                        principalTable: "EndScreenAssets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a watermark clears WatermarkAssetId. WatermarkPosition keeps its
                    // value, since only the id column is tied to the key.
                    table.ForeignKey(
                        name: "FK_VideoRequests_WatermarkAssets_WatermarkAssetId",
                        column: x => x.WatermarkAssetId,
                        principalTable: "WatermarkAssets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Seeds one row per reciter code, matching ReciterConfiguration. Id and Code both take
            // the code's number, and DisplayName splits the code's name wherever a lower-case
            // letter meets an upper-case one, so MaherMuaiqly gives "Maher Muaiqly" (row 6). Id is
            // an identity column, so EF Core's SQL Server provider turns on IDENTITY_INSERT around
            // these rows to keep the given Ids 1 to 25; SQL Server then moves the identity counter
            // past the highest of them.
            migrationBuilder.InsertData(
                table: "Reciters",
                columns: new[] { "Id", "Code", "DisplayName", "IsActive" },
                values: new object[,]
                {
                    { 1, 1, "Alafasy", true },
                    { 2, 2, "Husary", true },
                    { 3, 3, "Minshawi", true },
                    { 4, 4, "Abdul Basit", true },
                    { 5, 5, "Sudais", true },
                    { 6, 6, "Maher Muaiqly", true },
                    { 7, 7, "Ghamadi", true },
                    { 8, 8, "Hani Rifai", true },
                    { 9, 9, "Hudhaify", true },
                    { 10, 10, "Shuraym", true },
                    { 11, 11, "Nasser Qatami", true },
                    { 12, 12, "Muhammad Ayyoub", true },
                    { 13, 13, "Abdullah Basfar", true },
                    { 14, 14, "Abu Bakr Shatri", true },
                    { 15, 15, "Muhammad Jibreel", true },
                    { 16, 16, "Yasser Dussary", true },
                    { 17, 17, "Ahmad Ajamy", true },
                    { 18, 18, "Tablawi", true },
                    { 19, 19, "Ibrahim Akhdar", true },
                    { 20, 20, "Khaled Qahtani", true },
                    { 21, 21, "Salah Budair", true },
                    { 22, 22, "Wadee Hammadi", true },
                    { 23, 23, "Khalifa Tunaiji", true },
                    { 24, 24, "Idrees Abkar", true },
                    { 25, 25, "Abdul Samad", true }
                });

            // Index on the foreign key column, used by lookups of a role's claims and by the
            // cascade from AspNetRoles.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetRoleClaims_RoleId",
                table: "AspNetRoleClaims",
                column: "RoleId");

            // Unique on NormalizedName only where it is not NULL. Without the filter, SQL Server's
            // unique index treats NULLs as equal, so only one role could lack a name.
            migrationBuilder.CreateIndex(
                name: "RoleNameIndex",
                table: "AspNetRoles",
                column: "NormalizedName",
                unique: true,
                filter: "[NormalizedName] IS NOT NULL");

            // Index for loading a user's claims and for the cascade delete from AspNetUsers.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserClaims_UserId",
                table: "AspNetUserClaims",
                column: "UserId");

            // Index for finding a user's external logins. The table's key starts with
            // LoginProvider, so it cannot serve a lookup by UserId.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserLogins_UserId",
                table: "AspNetUserLogins",
                column: "UserId");

            // The (UserId, RoleId) key already serves lookups by user; this index serves the other
            // direction, from a role to its users.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserRoles_RoleId",
                table: "AspNetUserRoles",
                column: "RoleId");

            // Not unique, so the database lets two users share a normalized email.
            migrationBuilder.CreateIndex(
                name: "EmailIndex",
                table: "AspNetUsers",
                column: "NormalizedEmail");

            // Unique user names where set, with the same NULL filter as RoleNameIndex, so users
            // without a name do not collide.
            migrationBuilder.CreateIndex(
                name: "UserNameIndex",
                table: "AspNetUsers",
                column: "NormalizedUserName",
                unique: true,
                filter: "[NormalizedUserName] IS NOT NULL");

            // Enforces the unique Code rule from ReciterConfiguration's HasIndex(...).IsUnique();
            // inserting a second reciter with an existing code fails.
            migrationBuilder.CreateIndex(
                name: "IX_Reciters_Code",
                table: "Reciters",
                column: "Code",
                unique: true);

            // Index on the SetNull foreign key, so deleting a background asset can find the posts
            // to update.
            migrationBuilder.CreateIndex(
                name: "IX_TextPosts_BackgroundAssetId",
                table: "TextPosts",
                column: "BackgroundAssetId");

            // SessionId is nvarchar(100), short enough to index, and posts can be looked up by
            // session, including posts with no UserId.
            migrationBuilder.CreateIndex(
                name: "IX_TextPosts_SessionId",
                table: "TextPosts",
                column: "SessionId");

            // Index for listing a user's posts. UserId here is nvarchar(450), unlike the
            // nvarchar(max) UserId columns elsewhere that cannot be index keys.
            migrationBuilder.CreateIndex(
                name: "IX_TextPosts_UserId",
                table: "TextPosts",
                column: "UserId");

            // Index on the watermark foreign key, serving the SetNull on watermark delete.
            migrationBuilder.CreateIndex(
                name: "IX_TextPosts_WatermarkAssetId",
                table: "TextPosts",
                column: "WatermarkAssetId");

            // Unique: at most one TikTokCredentials row per user.
            migrationBuilder.CreateIndex(
                name: "IX_TikTokCredentials_UserId",
                table: "TikTokCredentials",
                column: "UserId",
                unique: true);

            // Composite unique index: one cached text per surah, ayah and edition. A second insert
            // of surah 2 ayah 255 for the same edition fails, so the cached text is refreshed by
            // updating the row.
            migrationBuilder.CreateIndex(
                name: "IX_Verses_SurahNumber_AyahNumber_Edition",
                table: "Verses",
                columns: new[] { "SurahNumber", "AyahNumber", "Edition" },
                unique: true);

            // Index on the second background column, used when deleting an asset sets matching
            // rows to NULL.
            migrationBuilder.CreateIndex(
                name: "IX_VideoRequests_Background2AssetId",
                table: "VideoRequests",
                column: "Background2AssetId");

            // Index on the required background column, which SQL Server uses to look for
            // referencing rows before refusing an asset delete under Restrict.
            migrationBuilder.CreateIndex(
                name: "IX_VideoRequests_BackgroundAssetId",
                table: "VideoRequests",
                column: "BackgroundAssetId");

            // Index on the end-screen foreign key, serving the SetNull on delete.
            migrationBuilder.CreateIndex(
                name: "IX_VideoRequests_EndScreenAssetId",
                table: "VideoRequests",
                column: "EndScreenAssetId");

            // Index for listing an organization's requests; OrganizationId is only indexed, not a
            // foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_VideoRequests_OrganizationId",
                table: "VideoRequests",
                column: "OrganizationId");

            // Unique share tokens where present. The NULL filter lets any number of requests have
            // no token, while a second request with an existing token is refused.
            migrationBuilder.CreateIndex(
                name: "IX_VideoRequests_ShareToken",
                table: "VideoRequests",
                column: "ShareToken",
                unique: true,
                filter: "[ShareToken] IS NOT NULL");

            // Index for listing a user's requests; UserId is nvarchar(450), which keeps it
            // indexable.
            migrationBuilder.CreateIndex(
                name: "IX_VideoRequests_UserId",
                table: "VideoRequests",
                column: "UserId");

            // Index on the watermark foreign key, serving the SetNull on delete.
            migrationBuilder.CreateIndex(
                name: "IX_VideoRequests_WatermarkAssetId",
                table: "VideoRequests",
                column: "WatermarkAssetId");

            // Index for listing an organization's templates.
            migrationBuilder.CreateIndex(
                name: "IX_VideoTemplates_OrganizationId",
                table: "VideoTemplates",
                column: "OrganizationId");

            // Index for listing a user's templates.
            migrationBuilder.CreateIndex(
                name: "IX_VideoTemplates_UserId",
                table: "VideoTemplates",
                column: "UserId");

            // Index for listing an organization's watermarks; OrganizationId is nullable, and rows
            // without one share the NULL key.
            migrationBuilder.CreateIndex(
                name: "IX_WatermarkAssets_OrganizationId",
                table: "WatermarkAssets",
                column: "OrganizationId");

            // Index for listing a user's watermarks.
            migrationBuilder.CreateIndex(
                name: "IX_WatermarkAssets_UserId",
                table: "WatermarkAssets",
                column: "UserId");

            // Unique: at most one YouTubeCredentials row per user, as for TikTok.
            migrationBuilder.CreateIndex(
                name: "IX_YouTubeCredentials_UserId",
                table: "YouTubeCredentials",
                column: "UserId",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server will not drop a table that a foreign key still points to, so dependent
            // tables go first and the tables they point to last. ActivityLogs has no foreign keys
            // either way, so it can go first.
            migrationBuilder.DropTable(
                name: "ActivityLogs");

            // Depends on AspNetRoles, so it is dropped before that table.
            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            // Depends on AspNetUsers, so it is dropped before that table.
            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            // Depends on AspNetUsers, so it is dropped before that table.
            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            // Depends on both AspNetRoles and AspNetUsers, so it must be gone before either is
            // dropped.
            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            // The last dependent of AspNetUsers.
            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            // No foreign keys in or out, so its place in the order is free.
            migrationBuilder.DropTable(
                name: "InstagramCredentials");

            // No foreign keys in or out.
            migrationBuilder.DropTable(
                name: "MushafVideoRequests");

            // No foreign keys in or out.
            migrationBuilder.DropTable(
                name: "OrganizationMembers");

            // No table declares a foreign key to Organizations, so it can be dropped before the
            // tables that hold an OrganizationId.
            migrationBuilder.DropTable(
                name: "Organizations");

            // Dropping Reciters removes its seed rows with it; running Up again inserts them
            // afresh.
            migrationBuilder.DropTable(
                name: "Reciters");

            // No foreign keys in or out.
            migrationBuilder.DropTable(
                name: "SiteItems");

            // No foreign keys in or out.
            migrationBuilder.DropTable(
                name: "SocialProfiles");

            // No foreign keys in or out.
            migrationBuilder.DropTable(
                name: "StylePresets");

            // TextPosts points at BackgroundAssets and WatermarkAssets, so it must be dropped
            // before both.
            migrationBuilder.DropTable(
                name: "TextPosts");

            // No foreign keys in or out.
            migrationBuilder.DropTable(
                name: "TikTokCredentials");

            // Its unique index goes with the table.
            migrationBuilder.DropTable(
                name: "Verses");

            // VideoRequests holds four foreign keys into the three asset tables and is dropped
            // before any of them.
            migrationBuilder.DropTable(
                name: "VideoRequests");

            // VideoTemplates has no foreign keys, so the asset tables it names do not depend on
            // it.
            migrationBuilder.DropTable(
                name: "VideoTemplates");

            // No foreign keys in or out.
            migrationBuilder.DropTable(
                name: "YouTubeCredentials");

            // With AspNetRoleClaims and AspNetUserRoles dropped, nothing references AspNetRoles
            // any more.
            migrationBuilder.DropTable(
                name: "AspNetRoles");

            // AspNetUsers follows its four dependent Identity tables.
            migrationBuilder.DropTable(
                name: "AspNetUsers");

            // BackgroundAssets goes after TextPosts and VideoRequests, both of which referenced
            // it.
            migrationBuilder.DropTable(
                name: "BackgroundAssets");

            // EndScreenAssets goes after VideoRequests, its only referencing table.
            migrationBuilder.DropTable(
                name: "EndScreenAssets");

            // WatermarkAssets goes last, after TextPosts and VideoRequests, which referenced it.
            migrationBuilder.DropTable(
                name: "WatermarkAssets");
        }
    }
}

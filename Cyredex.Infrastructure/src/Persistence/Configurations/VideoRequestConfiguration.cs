/*
 * Configures how VideoRequest rows are stored: the table, database defaults for status,
 * timestamps, text-size, color, title and audio settings, length caps on strings, indexes for
 * owner, organization and share-token lookups, and four optional asset references. Defaults come
 * from the database only when EF Core omits the column on insert, which happens when the property
 * holds its CLR default, such as false, zero or an enum's zero member.
 */
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyredex.Infrastructure.Persistence.Configurations;

public class VideoRequestConfiguration : IEntityTypeConfiguration<VideoRequest>
{
    public void Configure(EntityTypeBuilder<VideoRequest> builder)
    {
        builder.ToTable("VideoRequests");
        builder.HasKey(v => v.Id);

        // Status starts as Pending and both timestamps are filled by SQL Server at insert; this
        // mapping does not change UpdatedAt on later saves.
        builder.Property(v => v.Status).HasDefaultValue(VideoStatus.Pending);
        builder.Property(v => v.CreatedAt).HasDefaultValueSql("GETUTCDATE()");
        builder.Property(v => v.UpdatedAt).HasDefaultValueSql("GETUTCDATE()");

        builder.Property(v => v.AlbanianEdition).HasMaxLength(20);
        // Per-request text sizes (Small/Medium/Large/XLarge/Huge/Jumbo).
        builder.Property(v => v.TextSizePreset).HasMaxLength(16).HasDefaultValue("Medium");
        builder.Property(v => v.ArabicTextSizePreset).HasMaxLength(16).HasDefaultValue("Medium");
        builder.Property(v => v.AlbanianTextSizePreset).HasMaxLength(16).HasDefaultValue("Medium");
        // Per-request visual-theme overrides.
        builder.Property(v => v.VideoStylePreset).HasMaxLength(32).HasDefaultValue("EmeraldGold");
        // Colors are stored as text of up to 16 characters; the defaults use the seven-character
        // #RRGGBB form.
        builder.Property(v => v.ArabicFontColor).HasMaxLength(16).HasDefaultValue("#FFFFFF");
        builder.Property(v => v.FontColor).HasMaxLength(16).HasDefaultValue("#FFFFFF");
        builder.Property(v => v.SocialBarColor).HasMaxLength(16).HasDefaultValue("#FFFFFF");
        builder.Property(v => v.TextBackdrop).HasMaxLength(16).HasDefaultValue("None");
        builder.Property(v => v.AudioSource).HasDefaultValue(AudioSourceType.EveryAyah);
        builder.Property(v => v.UploadedAudioPath).HasMaxLength(500);
        builder.Property(v => v.UploadedReciterName).HasMaxLength(120);
        // Timing and review data are JSON strings in nvarchar(max) columns, so their size is not
        // capped and the database does not parse them.
        builder.Property(v => v.ManualTimingsJson).HasColumnType("nvarchar(max)");
        builder.Property(v => v.ReviewChunksJson).HasColumnType("nvarchar(max)");
        builder.Property(v => v.WatermarkPosition).HasDefaultValue(WatermarkPosition.TopCenter);
        builder.Property(v => v.WordHighlight).HasDefaultValue(false);
        builder.Property(v => v.HighlightColor).HasMaxLength(16).HasDefaultValue("#C9A961");
        builder.Property(v => v.OutputHeight).HasDefaultValue(1280);
        builder.Property(v => v.TitleFontFamily).HasMaxLength(60).HasDefaultValue("Montserrat");
        builder.Property(v => v.TitleSizePreset).HasMaxLength(16).HasDefaultValue("Medium");
        builder.Property(v => v.TitleColor).HasMaxLength(16).HasDefaultValue("#FFFFFF");
        builder.Property(v => v.TitleFrameStyle).HasMaxLength(16).HasDefaultValue("None");
        builder.Property(v => v.YoutubeVideoId).HasMaxLength(50);
        builder.Property(v => v.ShareToken).HasMaxLength(20);
        // The filter keeps rows without a token out of the unique index, so any number of requests
        // can lack a token while each non-null token stays unique.
        builder.HasIndex(v => v.ShareToken).IsUnique().HasFilter("[ShareToken] IS NOT NULL");
        builder.Property(v => v.ErrorMessage).HasMaxLength(2000);
        builder.Property(v => v.OutputFilePath).HasMaxLength(500);
        // 450 characters keep the indexed key within SQL Server's 900-byte limit.
        builder.Property(v => v.UserId).HasMaxLength(450);
        builder.HasIndex(v => v.UserId);
        // Tenant isolation: every job is stamped with an organization.
        builder.HasIndex(v => v.OrganizationId);

        // Background/Watermark cascade would be too aggressive (deleting an
        // asset shouldn't wipe out all videos that used it).
        builder.HasOne(v => v.BackgroundAsset)
            .WithMany()
            .HasForeignKey(v => v.BackgroundAssetId)
            .OnDelete(DeleteBehavior.Restrict);

        // Unlike the background link, the watermark, end-screen and second-background links clear
        // the foreign key when the asset is deleted; Restrict above makes deleting a background
        // asset fail while any request still points to it.
        builder.HasOne(v => v.WatermarkAsset)
            .WithMany()
            .HasForeignKey(v => v.WatermarkAssetId)
            .OnDelete(DeleteBehavior.SetNull);

        builder.HasOne(v => v.EndScreenAsset)
            .WithMany()
            .HasForeignKey(v => v.EndScreenAssetId)
            .OnDelete(DeleteBehavior.SetNull);

        builder.HasOne(v => v.Background2Asset)
            .WithMany()
            .HasForeignKey(v => v.Background2AssetId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}

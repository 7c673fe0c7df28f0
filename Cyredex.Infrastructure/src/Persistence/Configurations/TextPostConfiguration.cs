/*
 * Maps the TextPost entity to the TextPosts table for EF Core. It sets database-side defaults for
 * enum settings, style keys, sizes and timestamps, caps string column lengths, and links two
 * optional assets. The database defaults only apply when EF Core leaves a column out of the
 * INSERT, which it does when the property still holds its CLR default value.
 */
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyredex.Infrastructure.Persistence.Configurations;

public class TextPostConfiguration : IEntityTypeConfiguration<TextPost>
{
    public void Configure(EntityTypeBuilder<TextPost> builder)
    {
        builder.ToTable("TextPosts");
        builder.HasKey(p => p.Id);

        // EF Core treats an enum's zero member as "not set" here, so a post holding that value is
        // inserted with the configured default from the database.
        builder.Property(p => p.Kind).HasDefaultValue(PostKind.SubtitledVideo);
        builder.Property(p => p.Aspect).HasDefaultValue(PostAspect.Vertical9x16);
        builder.Property(p => p.OutputKind).HasDefaultValue(PostOutputKind.Video);
        builder.Property(p => p.SourceType).HasDefaultValue(AudioSourceType.UserUpload);
        builder.Property(p => p.Status).HasDefaultValue(VideoStatus.Pending);
        // Both timestamps are stamped by SQL Server at insert; nothing in this mapping refreshes
        // UpdatedAt on later saves.
        builder.Property(p => p.CreatedAt).HasDefaultValueSql("GETUTCDATE()");
        builder.Property(p => p.UpdatedAt).HasDefaultValueSql("GETUTCDATE()");

        builder.Property(p => p.BodyText).HasMaxLength(2000);
        builder.Property(p => p.Attribution).HasMaxLength(300);
        builder.Property(p => p.Translator).HasMaxLength(200);
        builder.Property(p => p.StyleKey).HasMaxLength(48).HasDefaultValue("Elegant");
        builder.Property(p => p.SubtitleStyleKey).HasMaxLength(48).HasDefaultValue("CleanBottom");
        builder.Property(p => p.TextColor).HasMaxLength(16);
        builder.Property(p => p.TextBackdrop).HasMaxLength(16).HasDefaultValue("Auto");
        builder.Property(p => p.SourceVideoPath).HasMaxLength(500);
        builder.Property(p => p.YoutubeUrl).HasMaxLength(500);
        builder.Property(p => p.OutputFilePath).HasMaxLength(500);
        builder.Property(p => p.ThumbnailPath).HasMaxLength(500);
        builder.Property(p => p.ErrorMessage).HasMaxLength(2000);
        builder.Property(p => p.UserId).HasMaxLength(450);
        builder.Property(p => p.SessionId).HasMaxLength(100);

        builder.Property(p => p.VideoDurationSec).HasDefaultValue(7d);
        builder.Property(p => p.FontScale).HasDefaultValue(1f);
        // With the Vertical9x16 default aspect, a height of 1920 corresponds to a width of 1080.
        builder.Property(p => p.OutputHeight).HasDefaultValue(1920);

        // Deleting an asset sets BackgroundAssetId or WatermarkAssetId to null on the posts that
        // used it, so both foreign keys must be nullable.
        builder.HasOne(p => p.BackgroundAsset)
            .WithMany()
            .HasForeignKey(p => p.BackgroundAssetId)
            .OnDelete(DeleteBehavior.SetNull);

        builder.HasOne(p => p.WatermarkAsset)
            .WithMany()
            .HasForeignKey(p => p.WatermarkAssetId)
            .OnDelete(DeleteBehavior.SetNull);

        builder.HasIndex(p => p.SessionId);
        builder.HasIndex(p => p.UserId);
    }
}

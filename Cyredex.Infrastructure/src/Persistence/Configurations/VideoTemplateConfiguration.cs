/*
 * Maps VideoTemplate to the VideoTemplates table, where each row stores a named set of styling
 * choices per user. All string properties configured here are required and have no database
 * default, so the caller must supply every one of them on insert or the save fails.
 */
using Cyredex.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyredex.Infrastructure.Persistence.Configurations;

public class VideoTemplateConfiguration : IEntityTypeConfiguration<VideoTemplate>
{
    public void Configure(EntityTypeBuilder<VideoTemplate> builder)
    {
        builder.ToTable("VideoTemplates");
        builder.HasKey(t => t.Id);

        builder.Property(t => t.UserId).HasMaxLength(450).IsRequired();
        builder.Property(t => t.Name).HasMaxLength(80).IsRequired();
        builder.Property(t => t.AlbanianEdition).HasMaxLength(30).IsRequired();
        builder.Property(t => t.FontFamily).HasMaxLength(60).IsRequired();
        builder.Property(t => t.VideoStylePreset).HasMaxLength(40).IsRequired();
        builder.Property(t => t.TextSizePreset).HasMaxLength(20).IsRequired();
        builder.Property(t => t.ArabicTextSizePreset).HasMaxLength(20).IsRequired();
        builder.Property(t => t.AlbanianTextSizePreset).HasMaxLength(20).IsRequired();
        // Color columns are capped at 7 characters, which exactly fits a #RRGGBB value such as
        // #FFFFFF; VideoRequest allows 16 characters for the same kind of value.
        builder.Property(t => t.ArabicFontColor).HasMaxLength(7).IsRequired();
        builder.Property(t => t.FontColor).HasMaxLength(7).IsRequired();
        builder.Property(t => t.TextBackdrop).HasMaxLength(30).IsRequired();
        builder.Property(t => t.ReferenceStyle).HasMaxLength(30).IsRequired();
        builder.Property(t => t.SocialBarStyle).HasMaxLength(20).IsRequired();
        builder.Property(t => t.SocialBarTiming).HasMaxLength(20).IsRequired();
        builder.Property(t => t.SocialBarColor).HasMaxLength(7).IsRequired();
        builder.Property(t => t.HighlightColor).HasMaxLength(7).IsRequired();
        builder.Property(t => t.TitleFontFamily).HasMaxLength(60).IsRequired();
        builder.Property(t => t.TitleSizePreset).HasMaxLength(20).IsRequired();
        builder.Property(t => t.TitleColor).HasMaxLength(7).IsRequired();
        builder.Property(t => t.TitleFrameStyle).HasMaxLength(16).IsRequired();
        // WordHighlight and IsDefault default to false and OutputHeight to 1280, the same defaults
        // VideoRequest uses for WordHighlight and OutputHeight.
        builder.Property(t => t.WordHighlight).HasDefaultValue(false);
        builder.Property(t => t.OutputHeight).HasDefaultValue(1280);
        builder.Property(t => t.IsDefault).HasDefaultValue(false);
        // CreatedAt is set by SQL Server at insert.
        builder.Property(t => t.CreatedAt).HasDefaultValueSql("GETUTCDATE()");

        // UserId is indexed but not unique, so one user can keep many templates.
        builder.HasIndex(t => t.UserId);
        // Tenant isolation: templates are per-user AND stamped with the org.
        builder.HasIndex(t => t.OrganizationId);
    }
}

/*
 * Maps Verse to the Verses table with required, length-capped edition and text columns.
 */
using Cyredex.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyredex.Infrastructure.Persistence.Configurations;

public class VerseConfiguration : IEntityTypeConfiguration<Verse>
{
    public void Configure(EntityTypeBuilder<Verse> builder)
    {
        builder.ToTable("Verses");
        builder.HasKey(v => v.Id);

        builder.Property(v => v.Edition).HasMaxLength(50).IsRequired();
        builder.Property(v => v.Text).HasMaxLength(2000).IsRequired();

        // Each surah and ayah pair is stored once per edition; inserting a duplicate triple fails.
        builder.HasIndex(v => new { v.SurahNumber, v.AyahNumber, v.Edition }).IsUnique();
    }
}

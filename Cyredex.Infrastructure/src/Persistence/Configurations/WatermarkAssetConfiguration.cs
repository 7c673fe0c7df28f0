/*
 * Maps the watermark asset entity to the WatermarkAssets table with EF Core's fluent
 * configuration, capping and requiring its name columns and indexing both owner columns.
 */
using Cyredex.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyredex.Infrastructure.Persistence.Configurations;

public class WatermarkAssetConfiguration : IEntityTypeConfiguration<WatermarkAsset>
{
    public void Configure(EntityTypeBuilder<WatermarkAsset> builder)
    {
        builder.ToTable("WatermarkAssets");
        builder.HasKey(w => w.Id);

        builder.Property(w => w.UserId).HasMaxLength(450).IsRequired();
        builder.Property(w => w.FileName).HasMaxLength(260).IsRequired();
        builder.Property(w => w.OriginalFileName).HasMaxLength(260).IsRequired();
        builder.Property(w => w.DisplayName).HasMaxLength(120).IsRequired();

        // The database stamps UTC time when EF omits CreatedAt, as it does while the property
        // holds its default.
        builder.Property(w => w.CreatedAt).HasDefaultValueSql("GETUTCDATE()");

        builder.HasIndex(w => w.UserId);
        // Separate from the UserId index, so each owner filter has its own.
        builder.HasIndex(w => w.OrganizationId);
    }
}

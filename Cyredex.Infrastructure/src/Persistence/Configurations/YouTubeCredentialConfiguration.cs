/*
 * Maps the YouTube credential entity to its table, keeping the encrypted refresh token as
 * unbounded text and allowing one row per user.
 */
using Cyredex.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyredex.Infrastructure.Persistence.Configurations;

public class YouTubeCredentialConfiguration : IEntityTypeConfiguration<YouTubeCredential>
{
    public void Configure(EntityTypeBuilder<YouTubeCredential> builder)
    {
        builder.ToTable("YouTubeCredentials");
        builder.HasKey(c => c.Id);

        builder.Property(c => c.UserId).HasMaxLength(450).IsRequired();
        // nvarchar(max) puts no length cap on the encrypted token.
        builder.Property(c => c.EncryptedRefreshToken).HasColumnType("nvarchar(max)").IsRequired();
        builder.Property(c => c.ChannelId).HasMaxLength(100);
        builder.Property(c => c.ChannelTitle).HasMaxLength(200);
        builder.Property(c => c.ConnectedAt).HasDefaultValueSql("GETUTCDATE()");

        // A second credential insert for the same UserId fails in the database.
        builder.HasIndex(c => c.UserId).IsUnique();
    }
}

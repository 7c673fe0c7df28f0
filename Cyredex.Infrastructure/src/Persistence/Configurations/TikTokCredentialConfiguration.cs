/*
 * Maps TikTokCredential to the TikTokCredentials table, with a required user id and encrypted
 * refresh token plus optional account details.
 */
using Cyredex.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyredex.Infrastructure.Persistence.Configurations;

public class TikTokCredentialConfiguration : IEntityTypeConfiguration<TikTokCredential>
{
    public void Configure(EntityTypeBuilder<TikTokCredential> builder)
    {
        builder.ToTable("TikTokCredentials");
        builder.HasKey(c => c.Id);

        // A length of 450 keeps the key at 900 bytes, within SQL Server's index key limit, which
        // the unique index below needs.
        builder.Property(c => c.UserId).HasMaxLength(450).IsRequired();
        builder.Property(c => c.EncryptedRefreshToken).HasColumnType("nvarchar(max)").IsRequired();
        builder.Property(c => c.OpenId).HasMaxLength(120);
        builder.Property(c => c.Username).HasMaxLength(120);
        builder.Property(c => c.ConnectedAt).HasDefaultValueSql("GETUTCDATE()");

        // One TikTok connection per user.
        builder.HasIndex(c => c.UserId).IsUnique();
    }
}

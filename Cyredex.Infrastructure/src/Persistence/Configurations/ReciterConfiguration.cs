using System.Text.RegularExpressions;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyredex.Infrastructure.Persistence.Configurations;

/// <summary>
/// One row a built-in reciter, so the create forms can offer them; the display name is the code
/// with its words spaced ("MaherMuaiqly" → "Maher Muaiqly").
/// </summary>
public class ReciterConfiguration : IEntityTypeConfiguration<Reciter>
{
    public void Configure(EntityTypeBuilder<Reciter> builder)
    {
        builder.ToTable("Reciters");
        builder.HasKey(r => r.Id);
        builder.Property(r => r.DisplayName).HasMaxLength(120).IsRequired();
        builder.HasIndex(r => r.Code).IsUnique();

        builder.HasData(Enum.GetValues<ReciterId>()
            .Where(code => code != ReciterId.None)
            .Select(code => new Reciter
            {
                Id = (int)code,
                Code = code,
                DisplayName = Regex.Replace(code.ToString(), "(?<=[a-z])(?=[A-Z])", " "),
                IsActive = true
            }));
    }
}

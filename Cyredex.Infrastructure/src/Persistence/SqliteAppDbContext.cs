using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Metadata;
using Cyredex.Domain.Entities;

namespace Cyredex.Infrastructure.Persistence;

/// <summary>
/// SQLite-specific DbContext.
/// Extends AppDbContext and post-processes the model in OnModelCreating to
/// replace SQL Server-only DDL artifacts with SQLite-compatible equivalents.
/// </summary>
public sealed class SqliteAppDbContext : AppDbContext
{
    public SqliteAppDbContext(DbContextOptions<SqliteAppDbContext> options) : base(options) { }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The rewrites below read values set by those configurations, so they must run after the
        // base call.
        base.OnModelCreating(modelBuilder); // applies all Fluent API configurations first

        // Walk every discovered entity type and fix SQL Server-only artifacts
        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            foreach (var prop in entityType.GetProperties())
            {
                // GETUTCDATE() → CURRENT_TIMESTAMP
                var defaultSql = prop.GetDefaultValueSql();
                // Only defaults containing GETUTCDATE are replaced; the whole expression becomes
                // CURRENT_TIMESTAMP, dropping anything around it.
                if (defaultSql != null && defaultSql.Contains("GETUTCDATE", StringComparison.OrdinalIgnoreCase))
                    prop.SetDefaultValueSql("CURRENT_TIMESTAMP");

                // nvarchar(max) → TEXT
                var columnType = prop.GetColumnType();
                // StartsWith also matches column types that merely begin with nvarchar(max).
                if (columnType != null && columnType.StartsWith("nvarchar(max)", StringComparison.OrdinalIgnoreCase))
                    prop.SetColumnType("TEXT");
            }

            // Replace bracket-delimited [col] with SQLite-compatible "col" in index filters
            foreach (var index in entityType.GetIndexes())
            {
                var filter = index.GetFilter();
                if (filter != null)
                    index.SetFilter(filter.Replace("[", "\"").Replace("]", "\""));
            }
        }
    }
}

/// <summary>
/// design-time factory for EF Core CLI (migrations, database update).
/// </summary>
public sealed class SqliteAppDbContextFactory : IDesignTimeDbContextFactory<SqliteAppDbContext>
{
    public SqliteAppDbContext CreateDbContext(string[] args)
    {
        var options = new DbContextOptionsBuilder<SqliteAppDbContext>()
            .UseSqlite("Data Source=design-time.db")
            .Options;
        return new SqliteAppDbContext(options);
    }
}

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>Fabrique d'options pour les outils de conception (migrations EF Core).</summary>
public class DrareToDbContextFactory : IDesignTimeDbContextFactory<DrareToDbContext>
{
    /// <inheritdoc/>
    public DrareToDbContext CreateDbContext(string[] args)
    {
        // Design-time tools only: the relative path resolves against the current working
        // directory, so migrations target a file separate from DrareToPaths.DatabasePath.
        DbContextOptions<DrareToDbContext> options = new DbContextOptionsBuilder<DrareToDbContext>()
            .UseSqlite("Data Source=gestcourse.db")
            .Options;

        return new DrareToDbContext(options);
    }
}

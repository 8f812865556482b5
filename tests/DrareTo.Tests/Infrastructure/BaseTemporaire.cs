using DrareTo.Infrastructure.Persistence;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace DrareTo.Tests.Infrastructure;

/// <summary>
/// Base SQLite dans un dossier temporaire, préparée par <see cref="DatabaseBootstrapper"/> avec la
/// même fabrique de contextes que <c>App.ConfigureServices</c>. Usage :
/// <c>await using var b = await BaseTemporaire.CreerAsync(); new EfXxxRepository(b.Factory)</c>.
/// </summary>
public sealed class BaseTemporaire : IAsyncDisposable
{
    private readonly ServiceProvider _services;

    private BaseTemporaire()
    {
        Dossier = Directory.CreateTempSubdirectory("drareto-").FullName;
        Chemin = Path.Combine(Dossier, "drareto.db");
        Sauvegardes = Path.Combine(Dossier, "backups");
        _services = new ServiceCollection()
            .AddDbContextFactory<DrareToDbContext>(
                o => o.UseSqlite($"Data Source={Chemin}").AddInterceptors(new SqlitePragmaInterceptor()),
                ServiceLifetime.Singleton)
            .BuildServiceProvider();
        Factory = _services.GetRequiredService<IDbContextFactory<DrareToDbContext>>();
    }

    public string Dossier { get; }
    public string Chemin { get; }
    public string Sauvegardes { get; }
    public IDbContextFactory<DrareToDbContext> Factory { get; }

    /// <summary>Un démarrage de l'application sur ce fichier.</summary>
    public DatabaseBootstrapper Bootstrapper() => new(Factory, Chemin, Sauvegardes);

    /// <summary>Le dossier seul, sans fichier de base.</summary>
    public static BaseTemporaire Vide() => new();

    /// <summary>Crée le dossier et migre une base neuve, comme au premier démarrage.</summary>
    public static async Task<BaseTemporaire> CreerAsync()
    {
        var b = Vide();
        await b.Bootstrapper().InitializeAsync();
        return b;
    }

    public async ValueTask DisposeAsync()
    {
        await _services.DisposeAsync();
        SqliteConnection.ClearAllPools();
        Directory.Delete(Dossier, recursive: true);
    }
}

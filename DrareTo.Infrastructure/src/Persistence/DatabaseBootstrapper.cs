using Microsoft.EntityFrameworkCore;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>
/// Prépare la base SQLite au démarrage : sauvegarde du fichier quand des migrations sont en
/// attente, puis migration (un fichier neuf reçoit tout le schéma et les comités régionaux).
/// À la fermeture, <see cref="Checkpoint"/> reverse le journal WAL dans le fichier principal.
/// </summary>
public sealed class DatabaseBootstrapper
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;
    private readonly string _databasePath;
    private readonly string _backupDirectory;

    public DatabaseBootstrapper(IDbContextFactory<DrareToDbContext> factory, string databasePath, string backupDirectory)
    {
        _factory = factory;
        _databasePath = databasePath;
        _backupDirectory = backupDirectory;
    }

    /// <summary>
    /// Sauvegarde (si des migrations sont en attente) puis migre la base. En cas d'échec, lève une
    /// exception dont le message est montré tel quel à l'utilisateur.
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            // Existence is read before the first connection, which creates the file.
            bool existait = File.Exists(_databasePath);
            await using var db = await _factory.CreateDbContextAsync().ConfigureAwait(false);
            var enAttente = await db.Database.GetPendingMigrationsAsync().ConfigureAwait(false);
            if (existait && enAttente.Any())
            {
                // The copy takes the main file only: the WAL journal is folded into it first.
                Checkpoint();
                SqliteBackup.BackupIfExists(_databasePath, _backupDirectory, DateTime.Now);
            }
            await db.Database.MigrateAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(
                $"La base de données « {_databasePath} » n'a pas pu être ouverte ou mise à jour : {ex.Message}", ex);
        }
    }

    /// <summary>Point de contrôle WAL : reporte le journal dans le fichier principal et le vide.</summary>
    public void Checkpoint()
    {
        using var db = _factory.CreateDbContext();
        db.Database.ExecuteSqlRaw("PRAGMA wal_checkpoint(TRUNCATE);");
    }
}

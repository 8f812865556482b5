using System.Globalization;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>
/// Sauvegarde simple et sûre du fichier SQLite avant une mise à jour. Comme l'app est
/// fermée pendant l'update, la copie du fichier est fiable (pas de transaction en cours).
/// </summary>
public static class SqliteBackup
{
    /// <summary>
    /// Copie <paramref name="databasePath"/> vers
    /// <c>{backupDirectory}/drareto-{yyyyMMddHHmmss}.db</c> et retourne le chemin créé,
    /// ou <c>null</c> si la base n'existe pas (première installation).
    /// </summary>
    /// <param name="databasePath">Chemin du fichier SQLite à sauvegarder.</param>
    /// <param name="backupDirectory">Dossier de destination (créé s'il n'existe pas).</param>
    /// <param name="now">Horodatage à utiliser pour le nom du fichier.</param>
    public static string? BackupIfExists(string databasePath, string backupDirectory, DateTime now)
    {
        // Returns null on a first installation, when there is no database yet to copy.
        if (!File.Exists(databasePath))
        {
            return null;
        }

        Directory.CreateDirectory(backupDirectory);
        // Invariant culture keeps the stamp to 14 ASCII digits whatever the user's locale, so file
        // names sort by time.
        string stamp = now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        string destination = Path.Combine(backupDirectory, $"drareto-{stamp}.db");
        // The stamp has one-second resolution, so two backups in the same second share a name and
        // the later one replaces the earlier.
        File.Copy(databasePath, destination, overwrite: true);
        return destination;
    }
}

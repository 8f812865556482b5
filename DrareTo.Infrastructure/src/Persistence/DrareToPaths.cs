namespace DrareTo.Infrastructure.Persistence;

/// <summary>
/// Centralise les chemins de stockage persistant de l'application dans
/// <c>%ProgramData%\R-Cycling</c> (disponible pour tous les utilisateurs indépendamment
/// du répertoire d'installation). Tout accès aux fichiers de données doit passer par ici.
/// </summary>
public static class DrareToPaths
{
    /// <summary>Dossier racine des données persistantes (<c>%ProgramData%\R-Cycling</c>).</summary>
    public static string DataDirectory { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "R-Cycling");

    /// <summary>Fichier SQLite principal (<c>%ProgramData%\R-Cycling\drareto.db</c>).</summary>
    public static string DatabasePath => Path.Combine(DataDirectory, "drareto.db");

    /// <summary>Dossier des journaux d'erreur (<c>%ProgramData%\R-Cycling\logs</c>).</summary>
    public static string LogsDirectory => Path.Combine(DataDirectory, "logs");

    /// <summary>Dossier des sauvegardes automatiques (<c>%ProgramData%\R-Cycling\backups</c>).</summary>
    public static string BackupsDirectory => Path.Combine(DataDirectory, "backups");

    /// <summary>Dossier des exports (nomenclatures, tableaux, images…) (<c>%ProgramData%\R-Cycling\exports</c>).</summary>
    public static string ExportsDirectory => Path.Combine(DataDirectory, "exports");

    /// <summary>Fichier licence (<c>%ProgramData%\R-Cycling\license.key</c>).</summary>
    public static string LicensePath => Path.Combine(DataDirectory, "license.key");

    /// <summary>Crée les dossiers de données s'ils n'existent pas encore (idempotent).</summary>
    public static void EnsureDirectories()
    {
        // CreateDirectory also creates missing parents and does nothing if the folder exists, so
        // calling this at every start is harmless.
        Directory.CreateDirectory(DataDirectory);
        Directory.CreateDirectory(LogsDirectory);
        Directory.CreateDirectory(BackupsDirectory);
        Directory.CreateDirectory(ExportsDirectory);
    }
}

using System.IO;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.App.Hosting;

/// <summary>
/// Mémorise les fenêtres d'astuce masquées par « ne plus afficher au démarrage » :
/// un marqueur dans le dossier de données de l'application (supprimer le fichier pour les revoir).
/// </summary>
public static class AstucesDemarrage
{
    public const string Activation = "accueil-masque.txt";
    public const string ImportAncien = "astuce-import-masque.txt";

    private static string Chemin(string cle) => Path.Combine(DrareToPaths.DataDirectory, cle);

    public static bool EstMasquee(string cle)
    {
        // If the folder cannot be read the tip counts as hidden, so an access error never brings
        // the window up at startup.
        try { return File.Exists(Chemin(cle)); }
        catch (IOException) { return true; }
        catch (UnauthorizedAccessException) { return true; }
    }

    public static void Masquer(string cle, bool masquer)
    {
        try
        {
            if (masquer)
            {
                // The data folder may not exist yet on first use, and writing the marker would
                // fail without it.
                DrareToPaths.EnsureDirectories();
                // Only the file's presence matters; its text is there for a user who opens the
                // folder.
                File.WriteAllText(Chemin(cle),
                    $"Fenêtre masquée le {DateTime.Now:yyyy-MM-dd HH:mm:ss}.{Environment.NewLine}" +
                    $"Supprimez ce fichier pour la revoir au démarrage.{Environment.NewLine}");
            }
            else if (File.Exists(Chemin(cle)))
            {
                File.Delete(Chemin(cle));
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}

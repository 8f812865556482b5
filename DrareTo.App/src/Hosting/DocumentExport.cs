using System.IO;
using System.Diagnostics;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.App.Hosting;

/// <summary>Écrit un PDF dans exports/, l'ouvre avec l'application du système ; ou écrit des
/// fichiers dans un sous-dossier d'export, qui peut ensuite être ouvert.</summary>
public static class DocumentExport
{
    public static string EcrireEtOuvrir(byte[] pdf, string nomFichier)
    {
        string chemin = Path.Combine(DrareToPaths.ExportsDirectory, nomFichier);
        File.WriteAllBytes(chemin, pdf);
        // Shell execution lets the system's default application for the file type open the PDF.
        Process.Start(new ProcessStartInfo(chemin) { UseShellExecute = true });
        return chemin;
    }

    /// <summary>Crée le sous-dossier d'export de la course (et le renvoie, non ouvert).</summary>
    public static string CreerDossier(string nomDossier)
    {
        string dossier = Path.Combine(DrareToPaths.ExportsDirectory, nomDossier);
        // Creating a folder that already exists succeeds, so repeated exports reuse the same
        // folder.
        Directory.CreateDirectory(dossier);
        return dossier;
    }

    public static void EcrireFichier(string dossier, string nomFichier, byte[] contenu)
        => File.WriteAllBytes(Path.Combine(dossier, nomFichier), contenu);

    public static void OuvrirDossier(string dossier)
        => Process.Start(new ProcessStartInfo(dossier) { UseShellExecute = true });

    /// <summary>Nom de fichier sûr/lowercase à partir du libellé d'une course.</summary>
    public static string Slug(string nom)
    {
        // Only letters, digits, spaces, hyphens and underscores are kept; spaces become hyphens
        // and letters are lowercased. "Grand Prix 2!" gives "grand-prix-2".
        string propre = new(nom.Where(c => char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_').Select(c => c == ' ' ? '-' : char.ToLowerInvariant(c)).ToArray());
        // If nothing remains after trimming hyphens, the fallback name "course" is used.
        return string.IsNullOrEmpty(propre.Trim('-')) ? "course" : propre.Trim('-');
    }
}

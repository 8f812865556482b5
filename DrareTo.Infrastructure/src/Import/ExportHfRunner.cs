using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.Infrastructure.Import;

/// <summary>Erreur de l'extraction de l'ancienne base, avec un message destiné à l'arbitre.</summary>
public sealed class ExportHfException : Exception
{
    public ExportHfException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>
/// Lance l'outil <c>ExportHF.exe</c> — moteur de lecture des bases <c>.fic</c> du format
/// historique — depuis l'intérieur de R-Cycling.
///
/// L'outil est recherché successivement :
/// </summary>
/// <remarks>
/// <list type="number">
///   <item>à l'emplacement indiqué dans les réglages (champ « chemin explicite »),</item>
///   <item>dans le dossier <c>Outils\ExportHF</c> à côté de l'application (installation
///         déjà extraite),</item>
///   <item>dans le dossier d'extraction des données du poste,</item>
///   <item>dans un dossier <c>tools\ExportHF</c> d'un dossier parent de l'application,</item>
///   <item>dans <c>Outils\ExportHF.zip</c> joint à l'application : il est alors extrait
///         dans les données du poste au premier usage.</item>
/// </list>
/// L'extraction rend des fichiers JSON (un par table) et un rapport qui recense les fichiers
/// lus et ceux qui ont échoué ; <see cref="TablesHf"/> les charge ensuite.
/// </remarks>
public sealed class ExportHfRunner
{
    /// <summary>Chemin configuré par l'utilisateur dans les réglages, s'il y en a un.</summary>
    public string? CheminConfigure { get; init; }

    /// <summary>Cache extrait de <c>Outils\ExportHF.zip</c> dans les données du poste.</summary>
    private static string DossierExtrait => Path.Combine(DrareToPaths.DataDirectory, "Outils", "ExportHF");

    /// <summary>Chemin résolu de l'outil, le plus prioritaire ; <c>null</c> s'il est introuvable.</summary>
    public string? Chemin => Localiser();

    /// <summary>Vrai si l'outil est exécutable dans cette installation.</summary>
    public bool Disponible => Localiser() is not null || TrouverArchive() is not null;

    /// <summary>
    /// Returns the first candidate that exists on disk. It probes the file system again on every
    /// read of Chemin and Disponible, so nothing is cached between calls.
    /// </summary>
    private string? Localiser()
    {
        foreach (string chemin in Candidats())
        {
            if (!string.IsNullOrWhiteSpace(chemin) && File.Exists(chemin))
            {
                return chemin;
            }
        }
        return null;
    }

    /// <summary>
    /// The yield order is the search priority. The sequence is lazy, so Localiser stops probing at
    /// the first hit and the parent-folder walk runs only when nothing earlier was found.
    /// </summary>
    private IEnumerable<string> Candidats()
    {
        if (!string.IsNullOrWhiteSpace(CheminConfigure))
        {
            yield return CheminConfigure;
        }

        // Juste à côté du .exe principal, ou dans le cache des données du poste : cas où
        // l'outil a déjà été extrait lors d'un essai précédent.
        string base_ = AppContext.BaseDirectory;
        // This candidate and the next cover a tool that is already unpacked: next to the
        // application, or in the per-machine data cache filled by InstallerDepuisArchive.
        yield return Path.Combine(base_, "Outils", "ExportHF", "ExportHF.exe");
        yield return Path.Combine(DossierExtrait, "ExportHF.exe");

        // `tools\ExportHF\ExportHF.exe` dans un dossier parent : on remonte jusqu'à huit niveaux.
        DirectoryInfo? dossier = new DirectoryInfo(base_);
        // The walk starts at the base directory itself, so at most eight folders are tried. It
        // ends early at the drive root, where Parent is null.
        for (int i = 0; i < 8 && dossier is not null; i++)
        {
            yield return Path.Combine(dossier.FullName, "tools", "ExportHF", "ExportHF.exe");
            dossier = dossier.Parent;
        }
    }

    private static string? TrouverArchive()
    {
        string archive = Path.Combine(AppContext.BaseDirectory, "Outils", "ExportHF.zip");
        return File.Exists(archive) ? archive : null;
    }

    /// <summary>
    /// Extrait l'outil joint à l'application, s'il est présent et pas encore installé.
    /// </summary>
    /// <remarks>
    /// L'extraction se fait dans le dossier de données du poste. Un échec d'extraction remonte
    /// comme <see cref="ExportHfException"/> — jamais d'exception brute d'E/S vers l'UI.
    /// </remarks>
    private static string? InstallerDepuisArchive()
    {
        string? archive = TrouverArchive();
        if (archive is null)
        {
            return null;
        }

        string cible = Path.Combine(DossierExtrait, "ExportHF.exe");
        // An existing executable in the cache is reused as is, and the archive is not extracted
        // again.
        if (File.Exists(cible))
        {
            return cible;
        }

        // Extraction goes to a sibling ".tmp" folder and is then moved into place. An interrupted
        // extraction therefore never leaves a partial folder at the cache path, where the check
        // above would accept it.
        string temporaire = DossierExtrait + ".tmp";
        try
        {
            // A leftover ".tmp" from an earlier interrupted run is removed first, because
            // ExtractToDirectory refuses to overwrite files that already exist.
            if (Directory.Exists(temporaire))
            {
                Directory.Delete(temporaire, recursive: true);
            }
            // Directory.Move needs the parent of the destination to exist.
            Directory.CreateDirectory(Path.GetDirectoryName(DossierExtrait)!);
            ZipFile.ExtractToDirectory(archive, temporaire);
            // Directory.Move fails if the destination exists. A cache folder that lacks the
            // executable is removed before the move.
            if (Directory.Exists(DossierExtrait))
            {
                Directory.Delete(DossierExtrait, recursive: true);
            }
            Directory.Move(temporaire, DossierExtrait);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            // I/O, access and corrupt-archive errors are all turned into one message that names
            // the target folder.
            throw new ExportHfException(
                "Impossible d'installer l'outil d'extraction dans « " + DossierExtrait +
                " » : " + ex.Message, ex);
        }

        // L'absence de l'outil après extraction signifie que l'archive ne le contient pas.
        // On retourne null pour laisser ExtraireAsync produire son message d'outil absent.
        return File.Exists(cible) ? cible : null;
    }

    /// <summary>
    /// Extrait la base de <paramref name="dossierSource"/> dans un dossier temporaire.
    /// Retourne le dossier d'extraction ; la purge est à la charge de l'appelant (cf.
    /// <see cref="Supprimer"/>).
    /// </summary>
    public async Task<string> ExtraireAsync(string dossierSource, CancellationToken ct = default)
    {
        // The archive is unpacked only when no candidate path holds the executable.
        string executable = Localiser() ?? InstallerDepuisArchive()
            ?? throw new ExportHfException(
                "L'outil de lecture des anciennes bases est absent de cette installation de "
                + "R-Cycling. Réinstallez l'application depuis editeur-logiciel.example pour le rétablir.");

        if (!Directory.Exists(dossierSource))
        {
            throw new ExportHfException("Dossier de l'ancienne base introuvable : " + dossierSource);
        }

        // Each run gets its own folder under a GUID, so concurrent or repeated imports never share
        // output.
        string sortie = Path.Combine(Path.GetTempPath(), "R-Cycling-import", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(sortie);

        // The working directory is set to the tool's own folder, so files beside the executable
        // resolve relative to it.
        ProcessStartInfo InformationsProcessus = new(executable)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = Path.GetDirectoryName(executable)!
        };
        // L'outil n'est piloté que par sa ligne de commande (--source --out --format --memos) :
        // pas d'écoute stdout/stderr, le code de sortie est la source de vérité.
        InformationsProcessus.ArgumentList.Add("--source");
        // ArgumentList quotes each entry separately, so source and output paths with spaces reach
        // the tool intact.
        InformationsProcessus.ArgumentList.Add(dossierSource);
        InformationsProcessus.ArgumentList.Add("--out");
        InformationsProcessus.ArgumentList.Add(sortie);
        InformationsProcessus.ArgumentList.Add("--format");
        InformationsProcessus.ArgumentList.Add("json");
        // Le texte des mémos accompagne l'extraction.
        InformationsProcessus.ArgumentList.Add("--memos");
        InformationsProcessus.ArgumentList.Add("texte");

        int codeRetour;
        try
        {
            using Process processus = Process.Start(InformationsProcessus)
                ?? throw new ExportHfException("Impossible de démarrer l'outil d'extraction ExportHF.exe.");
            // A cancellation is not caught by the filter below, so it reaches the caller as
            // OperationCanceledException rather than ExportHfException.
            try
            {
                await processus.WaitForExitAsync(ct);
            }
            catch (OperationCanceledException)
            {
                try
                {
                    processus.Kill(entireProcessTree: true);
                    processus.WaitForExit();
                }
                catch (InvalidOperationException) { /* déjà terminé */ }
                catch (System.ComponentModel.Win32Exception) { /* arrêt refusé */ }
                Supprimer(sortie);
                throw;
            }
            codeRetour = processus.ExitCode;
        }
        catch (Exception ex) when (ex is not ExportHfException and not OperationCanceledException)
        {
            Supprimer(sortie);
            throw new ExportHfException("Échec du lancement de l'outil d'extraction : " + ex.Message, ex);
        }

        if (codeRetour != 0)
        {
            // The report lives in the output folder, so it must be read before that folder is
            // deleted.
            string détail = LireRapport(sortie);
            Supprimer(sortie);

            // The tool's exit codes are mapped to messages for the official. Only code 4 and
            // unknown codes carry the list of unreadable files.
            string message = codeRetour switch
            {
                1 => "Extraction impossible : paramètres invalides ou dossier de sortie inaccessible.",
                2 => "Dossier de l'ancienne base introuvable : " + dossierSource,
                3 => "Aucun fichier de données (.fic) dans : " + dossierSource,
                4 => "Extraction incomplète : au moins un fichier de l'ancienne base est illisible."
                     + détail,
                _ => $"Échec de l'extraction de l'ancienne base (code {codeRetour}).{détail}"
            };
            throw new ExportHfException(message);
        }

        return sortie;
    }

    /// <summary>Libère le dossier d'extraction ; ne lève jamais d'exception.</summary>
    public static void Supprimer(string? dossier)
    {
        // Null, blank or already-removed folders are a no-op.
        if (string.IsNullOrWhiteSpace(dossier) || !Directory.Exists(dossier))
        {
            return;
        }

        try
        {
            // A folder still locked or denied is left in place; the error is swallowed, never
            // thrown.
            Directory.Delete(dossier, recursive: true);
        }
        catch (IOException) { /* extraction verrouillée : sans conséquence */ }
        catch (UnauthorizedAccessException) { /* idem */ }
    }

    /// <summary>Noms des fichiers illisibles, relevés dans le rapport de l'extraction.</summary>
    private static string LireRapport(string sortie)
    {
        string rapport = Path.Combine(sortie, "_rapport.json");
        if (!File.Exists(rapport))
        {
            return string.Empty;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(rapport));
            if (!document.RootElement.TryGetProperty("fichiers", out JsonElement fichiers))
            {
                return string.Empty;
            }

            // Lists entries whose "statut" is present and not "OK". Entries without "statut" are
            // ignored, and so are failed entries without a "nom".
            List<string> illisibles = fichiers.EnumerateArray()
                .Where(f => f.TryGetProperty("statut", out JsonElement s) && s.GetString() != "OK")
                .Select(f => f.TryGetProperty("nom", out JsonElement n) ? n.GetString() : null)
                .OfType<string>()
                .ToList();

            // The text starts with a space because it is appended to a sentence. Example: names A
            // and B give " Fichier(s) : A, B.".
            return illisibles.Count == 0 ? string.Empty : " Fichier(s) : " + string.Join(", ", illisibles) + ".";
        }
        catch (JsonException) { return string.Empty; }
        catch (IOException) { return string.Empty; }
    }
}

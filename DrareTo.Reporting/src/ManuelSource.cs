/*
 * Reads a markdown user manual embedded in the assembly and parses it into a ManuelContenu record
 * made of header values and sections. Charger returns a lazily built cached result, so the
 * resource is read and parsed once, on first access. Analyser walks the lines with one index that
 * LireEntete and LireSection advance in turn through ref parameters. Missing header values fall
 * back to defaults, while a manual without any section or a section without a title throws
 * InvalidOperationException.
 */
using System.IO;
using System.Reflection;

namespace DrareTo.Reporting;

/// <summary>
/// Le manuel utilisateur embarque dans l'application, lu depuis la source markdown
/// (<c>DrareTo.Reporting.manuel.md</c>) embarquee dans l'assembly.
/// </summary>
internal sealed record ManuelContenu(
    string Titre,
    string SousTitre,
    string Accroche,
    string IntroTitre,
    string Intro,
    string Auteur,
    string PiedDePage,
    IReadOnlyList<ManuelSection> Sections);

internal static class ManuelSource
{
    private const string Ressource = "DrareTo.Reporting.manuel.md";

    /// <summary>
    /// With the default Lazy mode an exception from the factory is cached too, so a failed read or
    /// parse is rethrown on every later call to Charger.
    /// </summary>
    private static readonly Lazy<ManuelContenu> Cache =
        new(() => Analyser(Lire()));

    /// <summary>Le manuel, lu une fois pour toutes.</summary>
    public static ManuelContenu Charger() => Cache.Value;

    private static string Lire()
    {
        // GetManifestResourceStream yields null when the resource name is not embedded, which is
        // turned into an explicit error here.
        using var flux = typeof(ManuelSource).Assembly.GetManifestResourceStream(Ressource)
            ?? throw new InvalidOperationException(
                $"Source du manuel introuvable ({Ressource}) : verifier l'EmbeddedResource du projet.");
        using var lecteur = new StreamReader(flux);
        return lecteur.ReadToEnd();
    }

    /// <summary>
    /// Lit le markdown du manuel : un en-tete <c>cle: valeur</c> entre les deux premiers
    /// <c>---</c> (une valeur peut s'etendre sur plusieurs lignes indentees), puis des fiches
    /// <c>## Titre</c>. Dans une fiche : des paragraphes separes par des lignes vides, des
    /// puces <c>- </c>, <c>Chemin : </c> et <c>Capture : </c>.
    /// </summary>
    public static ManuelContenu Analyser(string markdown)
    {
        // Normalizing CRLF first lets the split on '\n' work the same for Windows and Unix line
        // endings.
        var lignes = markdown.Replace("\r\n", "\n").Split('\n');
        var i = 0;

        // After this call i is just past the closing "---", or still 0 when the text has no
        // header.
        Dictionary<string, string> entete = LireEntete(lignes, ref i);

        var sections = new List<ManuelSection>();
        // Lines outside any section are skipped; LireSection leaves i on the next "## " line or at
        // the end, so no increment follows it.
        while (i < lignes.Length)
        {
            if (lignes[i].StartsWith("## ", StringComparison.Ordinal))
            {
                sections.Add(LireSection(lignes, ref i));
            }
            else
            {
                i++;
            }
        }

        if (sections.Count == 0)
        {
            throw new InvalidOperationException(
                "Le manuel ne contient aucune fiche « ## ».");
        }

        return new ManuelContenu(
            Valeur(entete, "titre", "R-Cycling"),
            Valeur(entete, "sous-titre", "Manuel utilisateur"),
            Valeur(entete, "accroche", ""),
            Valeur(entete, "intro-titre", ""),
            Valeur(entete, "intro", ""),
            Valeur(entete, "auteur", ""),
            Valeur(entete, "pied-de-page", "R-Cycling — manuel utilisateur"),
            sections);
    }

    private static Dictionary<string, string> LireEntete(string[] lignes, ref int i)
    {
        var entete = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // The header is only recognized when "---" is the very first line.
        if (i >= lignes.Length || lignes[i].Trim() != "---")
        {
            return entete; // pas d'en-tete
        }

        i++;
        string? cle = null;
        var suite = new List<string>();
        // Clore stores the pending key with its collected pieces joined by spaces; a repeated key
        // overwrites the earlier value.
        void Clore()
        {
            if (cle != null)
            {
                entete[cle] = string.Join(" ", suite).Trim();
            }

            cle = null;
            suite.Clear();
        }

        while (i < lignes.Length && lignes[i].Trim() != "---")
        {
            string ligne = lignes[i];
            if (!ligne.TrimStart().StartsWith('#')) // commentaire
            {
                // Only a line indented by two spaces after an open key continues it, so "intro: >"
                // then "  one" and "  two" gives "one two".
                if (cle != null && ligne.StartsWith("  ", StringComparison.Ordinal))
                {
                    suite.Add(ligne.Trim()); // valeur sur plusieurs lignes
                }
                else
                {
                    int sep = ligne.IndexOf(':');
                    // A line with no colon, or starting with one, is ignored.
                    if (sep > 0)
                    {
                        Clore();
                        cle = ligne[..sep].Trim();
                        string apres = ligne[(sep + 1)..].Trim();
                        if (apres != ">")
                        {
                            suite.Add(apres);
                        }
                    }
                }
            }

            i++;
        }

        Clore();
        // If the closing "---" is missing, i ends past the array, no section is read and Analyser
        // throws.
        i++; // passe la ligne « --- » fermante
        return entete;
    }

    private static ManuelSection LireSection(string[] lignes, ref int i)
    {
        string titre = lignes[i][3..].Trim();
        i++;

        // « 1. Titre » : un numero de trois caracteres au plus avant le premier point.
        string chapitre = "";
        int point = titre.IndexOf('.');
        // "12. Tri" gives chapter "12" and title "Tri", while "Version 2.0" keeps its full title
        // because "Version 2" is longer than three characters.
        if (point > 0 && titre[..point].Trim().Length <= 3)
        {
            chapitre = titre[..point].Trim();
            titre = titre[(point + 1)..].Trim();
        }

        var chemin = "";
        var capture = "";
        var paragraphes = new List<string>();
        var puces = new List<string>();
        var courant = new List<string>();

        void CloreParagraphe()
        {
            if (courant.Count > 0)
            {
                paragraphes.Add(string.Join(" ", courant));
            }

            courant.Clear();
        }

        while (i < lignes.Length && !lignes[i].StartsWith("## ", StringComparison.Ordinal))
        {
            string brute = lignes[i];
            string ligne = brute.Trim();

            // A blank line closes the open paragraph but not the bullet list.
            if (ligne.Length == 0)
            {
                CloreParagraphe();
            }
            else if (ligne.StartsWith('#')) // commentaire
            {
                // ignore
            }
            else if (Champ(ligne, "Chemin") is { } c)
            {
                chemin = c;
            }
            else if (Champ(ligne, "Capture") is { } image)
            {
                capture = image;
            }
            else if (ligne.StartsWith("- ", StringComparison.Ordinal))
            {
                CloreParagraphe();
                puces.Add(ligne[2..].Trim());
            }
            else if (puces.Count > 0 && courant.Count == 0 && brute.StartsWith("  ", StringComparison.Ordinal))
            {
                puces[^1] += " " + ligne; // suite de la puce
            }
            else
            {
                courant.Add(ligne);
            }

            i++;
        }

        CloreParagraphe();

        if (titre.Length == 0)
        {
            throw new InvalidOperationException("Une fiche du manuel n'a pas de titre.");
        }

        // A blank capture becomes null, so callers can test for a missing image.
        return new ManuelSection(
            chapitre,
            titre,
            chemin,
            paragraphes,
            string.IsNullOrWhiteSpace(capture) ? null : capture,
            puces);
    }

    /// <summary>La valeur d'un champ « Nom : valeur », ou <c>null</c> si la ligne n'est pas ce champ-la.</summary>
    private static string? Champ(string ligne, string nom)
    {
        if (!ligne.StartsWith(nom, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // "Capture : ecran.png" leaves ": ecran.png" and returns "ecran.png", while "Cheminement:
        // x" leaves "ement: x" and returns null.
        string reste = ligne[nom.Length..].TrimStart();
        return reste.StartsWith(':') ? reste[1..].Trim() : null;
    }

    private static string Valeur(Dictionary<string, string> entete, string cle, string defaut) =>
        entete.TryGetValue(cle, out string? v) && v.Length > 0 ? v : defaut;
}

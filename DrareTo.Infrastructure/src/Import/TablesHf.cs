using System.Text.Json;
using DrareTo.Application.Imports;

namespace DrareTo.Infrastructure.Import;

/// <summary>
/// Une ligne d'une table de l'ancienne base : les valeurs sont celles que
/// <c>ExportHF.exe</c> rend en JSON, ramenées en texte — chaîne telle quelle, nombre sous
/// sa forme JSON, booléen en 0/1, valeur nulle en chaîne vide.
/// </summary>
public sealed class LigneHf
{
    /// <summary>
    /// Keys are already passed through MappageAncienneVersion.Cle when the row is built, so lookups
    /// must use Cle as well.
    /// </summary>
    private readonly Dictionary<string, string> _valeurs;

    internal LigneHf(Dictionary<string, string> valeurs) => _valeurs = valeurs;

    /// <summary>
    /// Valeur de la première rubrique présente parmi <paramref name="rubriques"/> — point
    /// de lecture unique d'une rubrique dont l'ancien nom subsiste sur les bases plus
    /// anciennes. Les noms sont comparés via <see cref="MappageAncienneVersion.Cle"/>.
    /// <c>null</c> si aucune n'est présente.
    /// </summary>
    public string? this[params string[] rubriques]
    {
        get
        {
            // Names are tried in argument order. A column present under an earlier name shadows
            // the later ones, even when its value is empty.
            foreach (string rubrique in rubriques)
            {
                if (_valeurs.TryGetValue(MappageAncienneVersion.Cle(rubrique), out string? valeur))
                {
                    return valeur;
                }
            }
            return null;
        }
    }
}

/// <summary>
/// Tables de l'ancienne base, chargées depuis le dossier d'extraction d'<c>ExportHF.exe</c>
/// (un fichier JSON par table du <c>.fic</c>, clé = nom de la table).
///
/// Aucune écriture sur l'ancienne base : seul son dossier d'extraction temporaire est lu.
/// </summary>
public sealed class TablesHf
{
    private readonly Dictionary<string, List<LigneHf>> _tables;

    private TablesHf(Dictionary<string, List<LigneHf>> tables, IReadOnlyList<string> avertissements)
    {
        _tables = tables;
        Avertissements = avertissements;
    }

    /// <summary>
    /// Faits non bloquants signalés à l'arbitre : tables illisibles, ignorées au chargement.
    /// </summary>
    public IReadOnlyList<string> Avertissements { get; }

    /// <summary>
    /// Charge les JSON d'un dossier d'extraction produit par <c>ExportHF.exe</c>.
    /// Les fichiers qui ne sont pas des tables (rapport, schémas) sont ignorés.
    /// </summary>
    public static TablesHf Charger(string dossierExtraction)
    {
        Dictionary<string, List<LigneHf>> tables = new(StringComparer.Ordinal);
        List<string> avertissements = new();

        foreach (string fichier in Directory.EnumerateFiles(dossierExtraction, "*.json"))
        {
            string nom = Path.GetFileNameWithoutExtension(fichier);
            // Names starting with "_" cover the tool's "_rapport.json". Names ending in "_schema",
            // in any case, are schemas and not tables.
            if (nom.StartsWith('_') || nom.EndsWith("_schema", StringComparison.OrdinalIgnoreCase))
            {
                continue; // rapport de l'outil ou schéma d'une table
            }

            try
            {
                // Two files whose names map to the same Cle overwrite each other. The last one
                // enumerated wins, and the enumeration order is not specified.
                tables[MappageAncienneVersion.Cle(nom)] = LireTable(fichier);
            }
            catch (JsonException ex)
            {
                avertissements.Add($"Table « {nom} » illisible ({ex.Message}) : ignorée.");
            }
            catch (IOException ex)
            {
                avertissements.Add($"Table « {nom} » illisible ({ex.Message}) : ignorée.");
            }
        }

        return new TablesHf(tables, avertissements);
    }

    /// <summary>
    /// Relit un JSON d'<c>ExportHF.exe</c> : un tableau d'objets dont chaque valeur est
    /// ramenée en texte.
    /// </summary>
    private static List<LigneHf> LireTable(string fichier)
    {
        using FileStream flux = File.OpenRead(fichier);
        using JsonDocument document = JsonDocument.Parse(flux);

        List<LigneHf> lignes = new();
        // A root that is not an array yields an empty table, with no warning.
        if (document.RootElement.ValueKind != JsonValueKind.Array)
        {
            return lignes;
        }

        foreach (JsonElement objet in document.RootElement.EnumerateArray())
        {
            // Array items that are not objects are skipped without notice.
            if (objet.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            Dictionary<string, string> valeurs = new(StringComparer.Ordinal);
            foreach (JsonProperty propriete in objet.EnumerateObject())
            {
                string valeur = propriete.Value.ValueKind switch
                {
                    JsonValueKind.String => propriete.Value.GetString() ?? string.Empty,
                    JsonValueKind.Null => string.Empty,
                    // Les booléens sont ramenés en 0/1 pour que le mappage numérique reste unique.
                    JsonValueKind.True => "1",
                    JsonValueKind.False => "0",
                    _ => propriete.Value.ToString() ?? string.Empty
                };
                // Two property names that map to the same Cle overwrite each other, and the later
                // property wins.
                valeurs[MappageAncienneVersion.Cle(propriete.Name)] = valeur;
            }
            lignes.Add(new LigneHf(valeurs));
        }
        return lignes;
    }

    /// <summary>
    /// Lignes d'une table, recherchée sous le premier de ses noms acceptés — les noms de
    /// tables ont varié au fil des versions. Les noms sont comparés via
    /// <see cref="MappageAncienneVersion.Cle"/>. Table absente : liste vide.
    /// </summary>
    public IReadOnlyList<LigneHf> Table(params string[] noms)
    {
        foreach (string nom in noms)
        {
            if (_tables.TryGetValue(MappageAncienneVersion.Cle(nom), out List<LigneHf>? lignes))
            {
                return lignes;
            }
        }
        // A missing table gives an empty list, never null, so callers can iterate without
        // checking.
        return Array.Empty<LigneHf>();
    }

    /// <summary>L'extraction contient-elle la table sous l'un de ces noms ?</summary>
    public bool Contient(params string[] noms) => noms.Any(n => _tables.ContainsKey(MappageAncienneVersion.Cle(n)));

    /// <summary>
    /// Lignes d'une table indexées par la valeur entière de la rubrique ; en cas de doublon,
    /// la dernière ligne l'emporte. Lignes sans valeur entière écartées.
    /// </summary>
    public Dictionary<int, LigneHf> IndexerParEntier(string rubrique, params string[] noms)
    {
        Dictionary<int, LigneHf> index = new();
        foreach (LigneHf ligne in Table(noms))
        {
            // The row lookup takes a single name here, so columns renamed across versions are not
            // retried.
            int? valeur = MappageAncienneVersion.Entier(ligne[rubrique]);
            if (valeur is not null)
            {
                // A repeated key replaces the earlier row: the last row in file order wins.
                index[valeur.Value] = ligne;
            }
        }
        return index;
    }

    /// <summary>Idem <see cref="IndexerParEntier"/> : plusieurs lignes par valeur.</summary>
    public Dictionary<int, List<LigneHf>> GrouperParEntier(string rubrique, params string[] noms)
    {
        Dictionary<int, List<LigneHf>> groupes = new();
        foreach (LigneHf ligne in Table(noms))
        {
            int? valeur = MappageAncienneVersion.Entier(ligne[rubrique]);
            if (valeur is null)
            {
                continue;
            }
            if (!groupes.TryGetValue(valeur.Value, out List<LigneHf>? groupe))
            {
                groupes[valeur.Value] = groupe = new List<LigneHf>();
            }
            groupe.Add(ligne);
        }
        return groupes;
    }
}

/// <summary>
/// Noms de tables de l'ancienne base. Certaines tables portent plusieurs noms selon la
/// version de l'application : ils sont essayés dans l'ordre.
/// </summary>
internal static class TableAncienne
{
    /// <summary>
    /// Each array lists the names to try in order. When several are present in one extraction, the
    /// first name listed is the one used.
    /// </summary>
    public static readonly string[] Courses = { "Courses" };
    public static readonly string[] Engagements = { "Engagement", "Engagements" };
    public static readonly string[] ResultatsEtape = { "Résultats_étape", "Résultats_étapes" };
    public static readonly string[] ResultatCyclocross = { "Résultat_cyclocross", "Résultats_cyclocross" };
    public static readonly string[] TempsParTours = { "Temps_par_tours_cyclocross" };
    public static readonly string[] CategoriesDansCourse =
        { "Categories_dans_une_course", "Catégories_dans_une_course" };
    public static readonly string[] SeriesDansCourse =
        { "Séries_dans_une_course", "Series_dans_une_course" };
    public static readonly string[] CategoriePossible = { "Catégorie_possible", "Categorie_possible" };
    public static readonly string[] SeriePossible = { "Série_possible", "Serie_possible" };
    public static readonly string[] ClubsOrganisateurs = { "Club_organisateurs", "Clubs_organisateurs" };
    public static readonly string[] Communique = { "Communiqué_des_commissaires", "Communique_des_commissaires" };
    public static readonly string[] PenaliteChute = { "penalite_chute", "pénalité_chute" };
    public static readonly string[] Transpondeurs = { "Transpondeurs" };
    public static readonly string[] GrilleDePrix = { "Grille_de_prix" };
    public static readonly string[] PrixFederation = { "Prix_fédération", "Prix_federation" };
}

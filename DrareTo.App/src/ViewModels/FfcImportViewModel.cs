using System.Collections;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Imports;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Aperçu du fichier FFC, avec attribution de catégorie/série comme l’inscription en ligne et montant.
/// </summary>
public partial class FfcImportViewModel : ObservableObject
{
    private readonly IFfcImportService _import;
    private int _courseId;

    /// <summary>
    /// Émis après un déplacement avec le ou les engagés sélectionnés, pour que la sélection soit
    /// restaurée — les déplacements dans l’ObservableCollection effacent sinon la sélection du DataGrid.
    /// </summary>
    public event EventHandler<IReadOnlyList<FfcImportRow>>? SelectionARestaurer;

    public ObservableCollection<FfcImportRow> Lignes { get; } = new();
    public ObservableCollection<string> CategoriesDisponibles { get; } = new();
    public ObservableCollection<string> SeriesDisponibles { get; } = new();

    [ObservableProperty] private FfcImportRow? _selection;
    [ObservableProperty] private int _dossardDepart = 1;
    [ObservableProperty] private string _message = string.Empty;

    public FfcImportViewModel(IFfcImportService import) => _import = import;

    public event EventHandler<bool>? CloseRequested;

    public void Init(int courseId, FfcImportApercu apercu, IEnumerable<string> categories, IEnumerable<string> series)
    {
        _courseId = courseId;
        CategoriesDisponibles.Clear();
        foreach (var c in categories) CategoriesDisponibles.Add(c);
        SeriesDisponibles.Clear();
        foreach (var s in series) SeriesDisponibles.Add(s);

        Lignes.Clear();
        foreach (var e in apercu.Lignes)
        {
            Lignes.Add(new FfcImportRow
            {
                Nom = e.Nom, Prenom = e.Prenom, Club = e.Club, LicenceFfc = e.LicenceFfc, UciId = e.UciId,
                Age = e.Age, CategorieImport = e.CategorieImport, Montant = e.Montant,
                Categorie = CategorieParAge(e.Age, e.Sexe),
                Serie = Defaut(SeriesDisponibles, e.CategorieImport)
            });
        }
        // Each new preview restarts bib numbering at 1.
        DossardDepart = 1;
        Message = $"{Lignes.Count} engagé(s). Vérifiez catégorie/série, ordonnez si besoin, puis importez.";
    }

    /// <summary>Trie les engagés sur une colonne de l'aperçu, sans tenir compte de la casse
    /// (l'ordre obtenu détermine les numéros de dossard).</summary>
    public void Trier(string? sortMemberPath, bool ascendant)
    {
        Func<FfcImportRow, string>? cle = sortMemberPath switch
        {
            nameof(FfcImportRow.Nom) => r => r.Nom,
            nameof(FfcImportRow.Prenom) => r => r.Prenom,
            nameof(FfcImportRow.Club) => r => r.Club,
            nameof(FfcImportRow.LicenceFfc) => r => r.LicenceFfc,
            nameof(FfcImportRow.UciId) => r => r.UciId,
            nameof(FfcImportRow.CategorieImport) => r => r.CategorieImport,
            nameof(FfcImportRow.Categorie) => r => r.Categorie,
            nameof(FfcImportRow.Serie) => r => r.Serie,
            _ => null
        };
        // An unknown column leaves the order untouched.
        if (cle is null) return;

        // OrderBy is stable, so rows with equal keys keep their current relative order and their
        // current bibs.
        var ordonnees = (ascendant
            ? Lignes.OrderBy(cle, StringComparer.CurrentCultureIgnoreCase)
            : Lignes.OrderByDescending(cle, StringComparer.CurrentCultureIgnoreCase)).ToList();
        for (var i = 0; i < ordonnees.Count; i++)
        {
            // Move is used instead of Clear/Add so the same row instances stay bound to the grid.
            // The loop is O(n²), which is acceptable for one preview.
            var actuel = Lignes.IndexOf(ordonnees[i]);
            if (actuel != i) Lignes.Move(actuel, i);
        }
    }

    // ---- déplacement de la sélection (1 ou 5 cases, plusieurs engagés à la fois) → remaniement des dossards ----

    [RelayCommand]
    private void MonterUn(IList? sel) => Deplacer(sel, -1);
    [RelayCommand]
    private void MonterCinq(IList? sel) => Deplacer(sel, -5);
    [RelayCommand]
    private void DescendreUn(IList? sel) => Deplacer(sel, 1);
    [RelayCommand]
    private void DescendreCinq(IList? sel) => Deplacer(sel, 5);

    /// <summary>
    /// Déplace la sélection de <paramref name="delta"/> cases (&lt; 0 = vers le haut). Plusieurs engagés
    /// peuvent être sélectionnés à la fois : ils montent/descendent ENSEMBLE, sans se croiser entre eux ;
    /// ceux bloqués contre le bord (ou derrière un engagé sélectionné déjà au bord) restent en place.
    /// </summary>
    private void Deplacer(IList? sel, int delta)
    {
        if (Lignes.Count == 0 || delta == 0) return;

        var selection = sel?.OfType<FfcImportRow>().ToList() ?? new List<FfcImportRow>();
        // aucune sélection transmise : on retombe sur l’engagé en cours
        if (selection.Count == 0 && Selection is not null) selection.Add(Selection);
        if (selection.Count == 0) return;   // rien à bouger

        // The flags are indexed by position, not by row. They must be swapped with every Move, or
        // later steps would test the wrong rows.
        var selectionnes = new bool[Lignes.Count];
        foreach (var r in selection)
        {
            var idx = Lignes.IndexOf(r);
            // Rows that are no longer in Lignes are ignored.
            if (idx >= 0) selectionnes[idx] = true;
        }

        var pas = Math.Abs(delta);
        var monter = delta < 0;
        // Moving one step at a time, repeated |delta| times, lets rows stop at the edge
        // individually instead of the whole move being refused.
        for (var i = 0; i < pas; i++)
        {
            if (monter)
            {
                for (var p = 1; p < Lignes.Count; p++)
                    if (selectionnes[p] && !selectionnes[p - 1]) { Lignes.Move(p, p - 1); (selectionnes[p - 1], selectionnes[p]) = (true, false); }
            }
            else
            {
                // This is the mirror of the upward pass. Scanning bottom-up lets a block slide
                // down together, and a row next to the bottom edge blocks the selected rows above
                // it.
                for (var p = Lignes.Count - 2; p >= 0; p--)
                    if (selectionnes[p] && !selectionnes[p + 1]) { Lignes.Move(p, p + 1); (selectionnes[p + 1], selectionnes[p]) = (true, false); }
            }
        }

        // The moved rows are collected in their new visual order, so the view can reselect them
        // after the Move calls cleared its selection.
        var engages = new List<FfcImportRow>();
        for (var p = 0; p < Lignes.Count; p++) if (selectionnes[p]) engages.Add(Lignes[p]);
        SelectionARestaurer?.Invoke(this, engages);
    }

    [RelayCommand]
    private async Task Importer()
    {
        // Rows are sent in their displayed order, and that order sets the bib numbers from
        // DossardDepart onward.
        var engages = Lignes.Select(r => new FfcEngageImport(r.Nom, r.Prenom, r.Club, r.LicenceFfc, r.UciId, r.Categorie, r.Serie, r.Montant)).ToList();
        var res = await _import.ImporterAsync(_courseId, engages, DossardDepart);
        // On a conflict the window stays open, so staff can change DossardDepart and retry.
        if (res.DossardsEnConflit.Count > 0)
        {
            Message = $"Import refusé : dossard(s) déjà attribué(s) dans la course : {string.Join(", ", res.DossardsEnConflit)}. Modifiez le numéro de départ.";
            return;
        }
        Message = $"{res.Importes} engagé(s) importé(s), {res.Ignores} ignoré(s).";
        if (res.MontantsCompletes > 0) Message += $" Montant complété pour {res.MontantsCompletes} engagé(s) déjà présent(s).";
        // Closing with true happens only after a conflict-free import.
        CloseRequested?.Invoke(this, true);
    }

    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, false);

    // --- attribution cat/série ---

    /// <summary>âge → bande de catégorie (U7, U9…, Seniors).</summary>
    private static string BandeAge(int? age) => age switch
    {
        >= 5 and <= 6 => "U7",
        >= 7 and <= 8 => "U9",
        >= 9 and <= 10 => "U11",
        >= 11 and <= 12 => "U13",
        >= 13 and <= 14 => "U15",
        >= 15 and <= 16 => "U17",
        >= 17 and <= 18 => "U19",
        >= 19 and <= 22 => "U23",
        _ => "Seniors"
    };

    private static string Simplifier(string s)
    {
        var sb = new System.Text.StringBuilder();
        // Only lowercase letters and digits are kept, so spacing and punctuation do not affect
        // comparisons. For example, "U11-G" becomes "u11g".
        foreach (var c in (s ?? string.Empty).ToLowerInvariant()) if (char.IsLetterOrDigit(c)) sb.Append(c);
        return sb.ToString();
    }

    private string CategorieParAge(int? age, string sexe)
    {
        // profil genre → féminin si le champ sexe l'indique
        var femme = !string.IsNullOrEmpty(sexe) && (sexe.StartsWith("F", StringComparison.OrdinalIgnoreCase) || sexe.StartsWith("D", StringComparison.OrdinalIgnoreCase));
        var bande = BandeAge(age);
        // candidates de la bande : celles contenant la bande (sinon "-" si disponible)
        var bandeN = Simplifier(bande);
        // The match compares simplified text. For example, "U11 Femmes" becomes "u11femmes", which
        // contains "u11".
        var candidates = CategoriesDisponibles.Where(c => Simplifier(c).Contains(bandeN)).ToList();
        // When no category matches the band, "-" is returned if it is offered.
        if (candidates.Count == 0)
            return CategoriesDisponibles.Contains("-") ? "-" : null!;
        // dans la bande : le genre d'abord
        return candidates.FirstOrDefault(c => EstFeminine(c) == femme) ?? candidates[0];
    }

    /// <summary>Vrai si l’intitulé de la catégorie désigne les femmes (« femme », « dame »).</summary>
    internal static bool EstFeminine(string c)
    {
        // The check is a substring test, so "Dames U15" and "U15 femmes" both count as feminine.
        var cl = c.ToLowerInvariant();
        return cl.Contains("femme") || cl.Contains("dame");
    }

    /// <summary>Série choisie par défaut : celle portant le même intitulé (U11G → U11G), sinon "-", sinon null.</summary>
    private static string Defaut(IReadOnlyList<string> valeurs, string importe)
    {
        // "U11 G" simplifies to "u11g", so it selects the series "U11G".
        var cible = Simplifier(importe);
        // Without the length check, an empty import category would match any value that simplifies
        // to nothing, such as "-".
        var trouve = cible.Length > 0
            ? valeurs.FirstOrDefault(v => Simplifier(v) == cible)
            : null;
        return trouve ?? (valeurs.Contains("-") ? "-" : null!);
    }
}

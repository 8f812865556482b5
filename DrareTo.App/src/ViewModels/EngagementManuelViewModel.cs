/*
 * View model for a dialog that creates or edits one race entry and the licence holder linked to
 * it, with autocompletion on licence holders. `Init` loads the choice lists and fills the form for
 * either mode. `Valider` checks the input, finds or creates the licence holder, then adds or
 * updates the entry. After a save it closes in edit mode, or resets the form for the next rider in
 * create mode. Property-change hooks regroup the licence and UCI digits and refresh suggestions.
 * The shared `_remplissage` flag stops those searches while the code itself is filling fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.Application.Licencies;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>Dialogue « Engagement manuel » — s'appuie sur l'autocomplétion de licences.</summary>
public partial class EngagementManuelViewModel : ObservableObject
{
    private readonly IEngagementRepository _engagements;
    private readonly ILicencieRepository _licencies;
    private readonly ICourseRepository _courses;
    private readonly ISynchroLicencies _synchro;

    /// <summary>
    /// `_engagementId` at 0 means create mode (`Titre`, `EstNouveau`, `Valider`). `_licencieId` is
    /// the holder already linked to the edited entry, 0 when none, and is the last fallback in
    /// `ResoudreLicencieAsync`.
    /// </summary>
    private int _courseId, _engagementId, _licencieId;
    /// <summary>
    /// Set after the first successful save; it drives the close button label and the argument
    /// passed with `CloseRequested`.
    /// </summary>
    private bool _auMoinsUnEnregistre;

    public ObservableCollection<string> Clubs { get; } = new();
    public ObservableCollection<string> CategoriesDisponibles { get; } = new();
    public ObservableCollection<string> SeriesDisponibles { get; } = new();
    /// <summary>
    /// Filled by `RafraichirSuggestionsAsync`, cleared whenever the form is refilled or a
    /// suggestion is chosen.
    /// </summary>
    public ObservableCollection<Licencie> Suggestions { get; } = new();

    [ObservableProperty]
    private Licencie? _suggestionSelectionnee;

    // ---- Saisie ----
    [ObservableProperty] private int _dossard;
    [ObservableProperty] private string _nom = string.Empty;
    [ObservableProperty] private string _prenom = string.Empty;
    [ObservableProperty] private string? _numeroLicence;
    [ObservableProperty] private string? _uciId;
    [ObservableProperty] private int? _anneeNaissance;
    [ObservableProperty] private string? _club;
    [ObservableProperty] private string? _categorie;
    [ObservableProperty] private string? _serie;
    [ObservableProperty] private string? _transpondeur;
    [ObservableProperty] private bool _paye;
    [ObservableProperty] private bool _internet;
    [ObservableProperty] private string _message = string.Empty;

    public EngagementManuelViewModel(
        IEngagementRepository engagements,
        ILicencieRepository licencies,
        ICourseRepository courses,
        ISynchroLicencies synchro)
    {
        _engagements = engagements;
        _licencies = licencies;
        _courses = courses;
        _synchro = synchro;
    }

    /// <summary>Demande de fermeture (true = au moins un enregistrement).</summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>Un engagement a été enregistré — la fenêtre peut se réinitialiser pour le suivant.</summary>
    public event EventHandler? PretPourSuivant;

    public bool AEnregistre => _auMoinsUnEnregistre;
    public string LibelleFermeture => _auMoinsUnEnregistre ? "Fermer" : "Annuler";

    /// <summary>Mode création (nouveau coureur à la volée) ou modification.</summary>
    public string Titre => _engagementId == 0 ? "Nouvel engagement" : "Modifier l'engagement";

    /// <summary>
    /// Must run before the dialog is used. `_remplissage` stays true while fields are assigned, so
    /// setting `Nom`, `Prenom` or `UciId` here launches no search; the number reformatting hooks
    /// still run.
    /// </summary>
    public void Init(int courseId, Engagement? existing, int dossardDefaut,
        IEnumerable<string> clubs, IEnumerable<string> categories, IEnumerable<string> series)
    {
        _courseId = courseId;
        _auMoinsUnEnregistre = false;
        _remplissage = true;
        Clubs.Clear();
        foreach (var c in clubs) Clubs.Add(c);
        CategoriesDisponibles.Clear();
        foreach (var c in categories) CategoriesDisponibles.Add(c);
        SeriesDisponibles.Clear();
        foreach (var s in series) SeriesDisponibles.Add(s);
        Suggestions.Clear();

        if (existing is null)
        {
            _engagementId = 0;
            _licencieId = 0;
            Dossard = dossardDefaut;
            NumeroLicence = null; UciId = null; AnneeNaissance = null;
            Nom = string.Empty; Prenom = string.Empty; Club = null;
            Transpondeur = null; Paye = false; Internet = false;
            // Example: categories ["Cadet", "-"] give "-"; ["Cadet", "Junior"] give "Cadet"; an
            // empty list gives null, which `Valider` then rejects.
            Categorie = CategoriesDisponibles.Contains("-") ? "-" : CategoriesDisponibles.FirstOrDefault();
            Serie = SeriesDisponibles.Contains("-") ? "-" : SeriesDisponibles.FirstOrDefault();
        }
        else
        {
            _engagementId = existing.Id;
            _licencieId = existing.LicencieId;
            Dossard = existing.Dossard;
            // Un numéro temporaire (auto-généré) n'est pas présenté comme une vraie licence.
            var ffc = existing.Licencie?.NumeroLicence;
            NumeroLicence = ffc is not null && ffc.StartsWith("TMP-", StringComparison.Ordinal) ? null : ffc;
            UciId = existing.Licencie?.UciId;
            // Only the year is kept; `Valider` rebuilds the date as 1 January of that year.
            AnneeNaissance = existing.Licencie?.DateNaissance?.Year;
            Nom = existing.Licencie?.Nom ?? string.Empty;
            Prenom = existing.Licencie?.Prenom ?? string.Empty;
            Club = existing.Licencie?.Club?.Nom;
            Categorie = existing.Categorie;
            Serie = existing.Serie;
            Transpondeur = existing.NumeroTranspondeur;
            Paye = existing.Paye;
            Internet = existing.Internet;
        }
        Message = string.Empty;
        _remplissage = false;
        // These computed properties depend on plain fields, so nothing raises their change
        // notification unless done by hand.
        OnPropertyChanged(nameof(Titre));
        OnPropertyChanged(nameof(LibelleFermeture));
        OnPropertyChanged(nameof(ASuggestions));
    }

    /// <summary>
    /// Checks run in order and the first failure sets `Message` and returns, so nothing is written
    /// until dossard, name, category, series and dossard uniqueness all pass.
    /// </summary>
    [RelayCommand]
    private async Task Valider()
    {
        if (Dossard <= 0) { Message = "Dossard invalide."; return; }
        if (string.IsNullOrWhiteSpace(Nom)) { Message = "Le nom du coureur est obligatoire."; return; }
        if (string.IsNullOrWhiteSpace(Categorie)) { Message = "La catégorie est obligatoire."; return; }
        if (string.IsNullOrWhiteSpace(Serie)) { Message = "La série est obligatoire."; return; }

        // In edit mode the entry's own id is passed; in create mode null is passed.
        if (await _engagements.DossardExistsAsync(_courseId, Dossard,
                _engagementId == 0 ? null : _engagementId))
        {
            Message = $"Le dossard {Dossard} est déjà attribué."; return;
        }

        int? clubId = null;
        if (!string.IsNullOrWhiteSpace(Club))
        {
            // A blank club leaves `clubId` null, and `ResoudreLicencieAsync` writes that null,
            // clearing the holder's club.
            var club = await _courses.EnsureClubAsync(Club.Trim(), null);
            clubId = club.Id;
        }
        // Example: year 1987 becomes 1987-01-01; an empty year gives null.
        var naissance = AnneeNaissance is int a ? new DateOnly(a, 1, 1) : (DateOnly?)null;
        // Example: the displayed "12 34 567 8901" becomes "12345678901"; blank input becomes null.
        var ffcChiffres = ChiffresSeuls(NumeroLicence);
        var uciChiffres = ChiffresSeuls(UciId);

        var licencieId = await ResoudreLicencieAsync(ffcChiffres, uciChiffres, naissance, clubId);

        var nouveau = _engagementId == 0;
        // Captured before `PreparerSuivantAsync` changes `Dossard`, so the message and the
        // next-number rule use the saved value.
        var dossardEnregistre = Dossard;
        if (nouveau)
        {
            await _engagements.AddAsync(new Engagement
            {
                CourseId = _courseId,
                LicencieId = licencieId,
                Dossard = Dossard,
                NumeroTranspondeur = Vide(Transpondeur),
                Categorie = Vide(Categorie),
                Serie = Vide(Serie),
                Paye = Paye,
                Internet = Internet,
            });
        }
        else
        {
            // If the entry is gone, the licence holder has already been created or updated by this
            // point.
            var e = await _engagements.GetAsync(_engagementId);
            if (e is null) { Message = "Engagement introuvable."; return; }
            e.Licencie = null; // la FK suit
            e.LicencieId = licencieId;
            e.Dossard = Dossard;
            e.NumeroTranspondeur = Vide(Transpondeur);
            e.Categorie = Vide(Categorie);
            e.Serie = Vide(Serie);
            e.Paye = Paye;
            e.Internet = Internet;
            await _engagements.UpdateAsync(e);
        }
        // Not awaited: its result and any exception are not observed here, and the save counts as
        // done either way.
        _ = _synchro.EnvoyerSiPossibleAsync();
        _auMoinsUnEnregistre = true;
        // Edit mode closes with true; create mode stays open for list entry.
        if (!nouveau)
        {
            CloseRequested?.Invoke(this, true);
            return;
        }
        // Saisie en liste : on prépare le coureur suivant sans fermer.
        await PreparerSuivantAsync(dossardEnregistre);
    }

    /// <summary>Réinitialise la saisie pour un nouveau coureur, en restant dans la liste.</summary>
    private async Task PreparerSuivantAsync(int dossardEnregistre)
    {
        // `_engagementId` stays 0, so the dialog remains in create mode. The club is cleared too,
        // unlike the category and series which return to their defaults.
        _remplissage = true;
        _licencieId = 0;
        NumeroLicence = null;
        UciId = null;
        AnneeNaissance = null;
        Nom = string.Empty;
        Prenom = string.Empty;
        Club = null;
        Transpondeur = null;
        Paye = false;
        Internet = false;
        Categorie = CategoriesDisponibles.Contains("-") ? "-" : CategoriesDisponibles.FirstOrDefault();
        Serie = SeriesDisponibles.Contains("-") ? "-" : SeriesDisponibles.FirstOrDefault();
        Suggestions.Clear();

        // Dossard suivant : toujours au-delà de celui qui vient d'être engagé.
        var suivant = await _engagements.NextDossardAsync(_courseId);
        // Example: dossard 12 just saved, `NextDossardAsync` returns 10, giving 13; if it returns
        // 15, 15 is kept.
        Dossard = suivant > dossardEnregistre ? suivant : dossardEnregistre + 1;
        _remplissage = false;
        OnPropertyChanged(nameof(ASuggestions));
        OnPropertyChanged(nameof(LibelleFermeture));

        Message = $"Dossard {dossardEnregistre} engagé. Au suivant.";
        PretPourSuivant?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Retrouve la licence du coureur courant (UCI ID, puis licence, puis repli sur celle déjà liée),
    /// et la met à jour avec ce qui a été corrigé.
    /// </summary>
    private async Task<int> ResoudreLicencieAsync(string? ffc, string? uci, DateOnly? naissance, int? clubId)
    {
        // Lookup order is UCI digits, then licence digits, then the holder already linked. In edit
        // mode, typing another rider's number therefore relinks the entry to that rider.
        Licencie? lic = null;
        if (uci is not null) lic = await _licencies.GetByUciIdAsync(uci);
        if (lic is null && ffc is not null) lic = await _licencies.GetByNumeroAsync(ffc);
        if (lic is null && _licencieId > 0) lic = await _licencies.GetAsync(_licencieId);

        if (lic is null)
        {
            var nouveau = new Licencie
            {
                // Sans licence FFC, un numéro temporaire unique fait office de clé.
                NumeroLicence = ffc ?? $"TMP-{Guid.NewGuid():N}"[..12],
                UciId = uci,
                Nom = Nom.Trim().ToUpperInvariant(),
                Prenom = CasseNoms.Prenom(Prenom),
                DateNaissance = naissance,
                ClubId = clubId,
                ASynchroniser = uci is not null,
            };
            var ajoute = await _licencies.AddAsync(nouveau);
            return ajoute.Id;
        }

        // Name, first name, birth date and club are overwritten with the form values, even when
        // empty. The two numbers are replaced only when given, so a blank field keeps the stored
        // number.
        lic.Nom = Nom.Trim().ToUpperInvariant();
        lic.Prenom = CasseNoms.Prenom(Prenom);
        lic.DateNaissance = naissance;
        lic.ClubId = clubId;
        // Flagged when either the entered or the stored UCI ID exists.
        lic.ASynchroniser = (uci ?? lic.UciId) is not null;
        if (uci is not null) lic.UciId = uci;
        if (ffc is not null) lic.NumeroLicence = ffc;
        await _licencies.UpdateAsync(lic);
        return lic.Id;
    }

    /// <summary>
    /// Passes whether anything was saved, so the caller can tell a plain cancel from a session that
    /// stored entries.
    /// </summary>
    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, _auMoinsUnEnregistre);

    /// <summary>
    /// Reformate la saisie au fur et à mesure : tout le texte est traité pour ne garder que
    /// les chiffres, puis coupé aux bons groupes.
    /// </summary>
    private static string FormaterGroupes(string? value, int[] groupes)
    {
        // Example with groups [2, 2, 3, 4]: "12-34567 89012" keeps "123456789012", is cut to 11
        // digits and gives "12 34 567 8901"; "12345" gives "12 34 5"; null gives an empty string.
        var chiffres = new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
        var max = groupes.Sum();
        if (chiffres.Length > max)
            chiffres = chiffres[..max];
        var morceaux = new List<string>();
        var i = 0;
        foreach (var g in groupes)
        {
            // Stopping when the digits run out avoids empty groups and trailing spaces.
            if (i >= chiffres.Length) break;
            morceaux.Add(chiffres.Substring(i, Math.Min(g, chiffres.Length - i)));
            i += g;
        }
        return string.Join(' ', morceaux);
    }

    private bool _remplissage;

    /// <summary>Sélectionner une suggestion remplit tout le formulaire.</summary>
    partial void OnSuggestionSelectionneeChanged(Licencie? value)
    {
        // Not awaited. A null value, set back by `ChoisirSuggestionAsync`, is ignored.
        if (value is not null) _ = ChoisirSuggestionAsync(value);
    }

    partial void OnNumeroLicenceChanged(string? value)
    {
        // Regroupe les chiffres de la licence FFC par 2, 2, 3 et 4.
        var f = FormaterGroupes(value, [2, 2, 3, 4]);
        // Assigning the regrouped text runs this hook again, and that second pass finds `f` equal
        // and stops. A null value comes back as an empty string, which `ChiffresSeuls` later turns
        // into null.
        if (f != value) NumeroLicence = f;
    }

    partial void OnUciIdChanged(string? value)
    {
        // Regroupe les chiffres de l'UCI ID par 3, 3, 3 et 2.
        var f = FormaterGroupes(value, [3, 3, 3, 2]);
        // When the text had to be regrouped, the search waits for the re-entrant call. The
        // regrouped value is then searched once, as digits only.
        if (f != value) { UciId = f; return; }
        if (!_remplissage) _ = RafraichirSuggestionsAsync(new string((value ?? string.Empty).Where(char.IsDigit).ToArray()));
    }
    /// <summary>
    /// Name and first name search with the raw typed text; licence number changes start no search.
    /// </summary>
    partial void OnNomChanged(string value) { if (!_remplissage) _ = RafraichirSuggestionsAsync(value); }
    partial void OnPrenomChanged(string value) { if (!_remplissage) _ = RafraichirSuggestionsAsync(value); }

    /// <summary>
    /// Fewer than 2 characters after trimming empties the list without querying.
    /// </summary>
    private async Task RafraichirSuggestionsAsync(string? terme)
    {
        var t = (terme ?? string.Empty).Trim();
        if (t.Length < 2)
        {
            Suggestions.Clear();
            OnPropertyChanged(nameof(ASuggestions));
            return;
        }
        var resultats = await _licencies.SearchAsync(t, 8);
        Suggestions.Clear();
        foreach (var l in resultats) Suggestions.Add(l);
        OnPropertyChanged(nameof(ASuggestions));
    }

    /// <summary>
    /// Collection changes do not notify this property, so every place that changes `Suggestions`
    /// raises it by hand.
    /// </summary>
    public bool ASuggestions => Suggestions.Count > 0;

    /// <summary>Mode création : à l'enregistrement, un coureur absent est ajouté à la volée.</summary>
    public bool EstNouveau => _engagementId == 0;

    /// <summary>
    /// `_remplissage` keeps the field assignments below from launching new searches that would
    /// refill the list being closed. The club is replaced only when the holder has one; otherwise
    /// the typed club stays.
    /// </summary>
    private async Task ChoisirSuggestionAsync(Licencie l)
    {
        _remplissage = true;
        Nom = l.Nom ?? string.Empty;
        Prenom = l.Prenom ?? string.Empty;
        NumeroLicence = l.NumeroLicence is { } nl && !nl.StartsWith("TMP-", StringComparison.Ordinal) ? nl : null;
        UciId = l.UciId;
        AnneeNaissance = l.DateNaissance?.Year;
        if (l.Club?.Nom is { } c) Club = c;

        // Préremplit la catégorie / série du coureur depuis son dernier engagement.
        var dernier = await _engagements.GetDernierParLicencieAsync(l.Id);
        // Category comes from the last entry, else from the holder. Series comes only from the
        // last entry, and each is applied only if it is in the offered list.
        if ((dernier?.Categorie ?? l.Categorie) is { } cat && CategoriesDisponibles.Contains(cat)) Categorie = cat;
        if (dernier?.Serie is { } serie && SeriesDisponibles.Contains(serie)) Serie = serie;
        _remplissage = false;

        Suggestions.Clear();
        SuggestionSelectionnee = null; // pour permettre de resélectionner la même
        OnPropertyChanged(nameof(ASuggestions));
    }

    /// <summary>
    /// Ne conserve que les chiffres : espaces, tirets et autres séparateurs saisis ou collés sont ignorés.
    /// </summary>
    private static string? ChiffresSeuls(string? s)
    {
        // Example: "  " and "--" both give null, "123 456" gives "123456".
        if (string.IsNullOrWhiteSpace(s)) return null;
        var r = new string(s.Where(char.IsDigit).ToArray());
        return r.Length == 0 ? null : r;
    }

    /// <summary>
    /// Blank or whitespace becomes null; any other text is trimmed.
    /// </summary>
    private static string? Vide(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}

/*
 * Drives the editing screen for one race: general details, layout data, categories and series,
 * header image and officials. LoadAsync must run first. It fills the club, prize-grid,
 * reference-category, reference-series and regional-committee lists, then loads either defaults or
 * the stored course. The shared field _id decides how each save path behaves. While it is 0, the
 * header image, officials, categories/series and Valider paths check the name and the free-version
 * limit, then create the whole course through SaveAsync(BuildCourseAsync()). Once _id is set, they
 * call narrower repository saves. After each change to categories or series, the lists of items
 * still available are rebuilt from the reference lists, minus the entries already present.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.App.Models;
using DrareTo.Application.Comites;
using DrareTo.Application.Courses;
using DrareTo.Application.Licensing;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.App.ViewModels;

/// <summary>Gestion de l'épreuve (article 22) : informations générales + arbitres.</summary>
public partial class CourseEditViewModel : ObservableObject
{
    /// <summary>
    /// This literal label is compared in the deletion guards and in the sort keys, which place
    /// entries with this label first in both groups.
    /// </summary>
    private const string DefautLibelle = "-"; // article 22-3 : « - » = cat. et série non précisées

    private readonly ICourseRepository _repo;
    private readonly IReferenceRepository _references;
    private readonly IComiteRegionalRepository _comites;
    private readonly ILicenseService _license;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// A value of 0 means no stored course yet; the first successful SaveAsync replaces it with the
    /// id returned by the repository.
    /// </summary>
    private int _id;

    public CourseEditViewModel(ICourseRepository repo, IReferenceRepository references,
        IComiteRegionalRepository comites, ILicenseService license, IDialogService dialogs)
    {
        _repo = repo;
        _references = references;
        _comites = comites;
        _license = license;
        _dialogs = dialogs;
        // The official rows are built once, here; LoadAsync fills the matching rows in place
        // rather than replacing the collection.
        Officiels = BuildOfficielRows();
    }

    /// <summary>
    /// Valider raises this with true after saving; Annuler raises it with false without saving.
    /// </summary>
    public event EventHandler<bool>? CloseRequested; // true = validé

    /// <summary>
    /// This value is not generated as observable, so LoadAsync raises its change notification
    /// itself once an existing course is loaded.
    /// </summary>
    public string Titre => _id == 0 ? "Gestion de l'épreuve — nouvelle" : "Gestion de l'épreuve";

    // ---- Informations générales ----
    [ObservableProperty] private string _codeEpreuve;
    [ObservableProperty] private string _nom = string.Empty;
    [ObservableProperty] private DateTime _date = DateTime.Today;
    [ObservableProperty] private TypeCourse _type;
    [ObservableProperty] private FormatCourse _format;
    /// <summary>
    /// Starts at 1 for a new course; LoadAsync overwrites it with the stored value.
    /// </summary>
    [ObservableProperty] private int _nombreDeToursClm = 1;
    [ObservableProperty] private string? _organisateurNom;
    [ObservableProperty] private string? _codeClub;

    // ---- Mise en forme (article 22-2, grille FFC) ----
    [ObservableProperty] private double _distanceKm;
    [ObservableProperty] private double _distanceTourKm;
    [ObservableProperty] private int _nombreDeTours;
    [ObservableProperty] private int _delaiPourcentage;
    [ObservableProperty] private string? _lieu;
    [ObservableProperty] private bool _classementEquipe;
    [ObservableProperty] private bool _auxPoints;
    [ObservableProperty] private bool _auxTemps;
    [ObservableProperty] private GrilleDePrixFfc? _grilleSelectionnee;

    public ObservableCollection<string> ClubsNoms { get; } = new();
    public ObservableCollection<GrilleDePrixFfc> Grilles { get; } = new();

    // ---- Catégories et séries (article 22, annexes 8.2 §1 / 8.3 §1) ----
    public ObservableCollection<CategorieCourse> Categories { get; } = new();
    public ObservableCollection<SerieCourse> Series { get; } = new();
    public ObservableCollection<CategoriePossible> CategoriesDisponibles { get; } = new();
    public ObservableCollection<SeriePossible> SeriesDisponibles { get; } = new();

    /// <summary>
    /// These lists stay empty until LoadAsync has run; until then every label gets int.MaxValue as
    /// its order and no category or series is offered for adding.
    /// </summary>
    private List<CategoriePossible> _toutesCategories = [];
    private List<SeriePossible> _toutesSeries = [];

    [ObservableProperty] private CategorieCourse? _categorieSelectionnee;
    [ObservableProperty] private SerieCourse? _serieSelectionnee;
    [ObservableProperty] private CategoriePossible? _categorieAAjouter;
    [ObservableProperty] private SeriePossible? _serieAAjouter;

    // ---- Image d'entête — optionnelle ----
    [ObservableProperty] private byte[]? _enteteImage;
    /// <summary>
    /// Rebuilt from the bytes on each read; OnEnteteImageChanged raises the change for this
    /// property and for ABonneEntete.
    /// </summary>
    public ImageSource? EnteteApercu => ToImage(EnteteImage);
    public bool ABonneEntete => EnteteImage is { Length: > 0 };

    /// <summary>
    /// A fixed list of choices for each official's qualification.
    /// </summary>
    public IReadOnlyList<string> Qualifications { get; } = ["UCI International", "CNE", "National", "Régional", "Arbitre club", "Autre"];

    public ObservableCollection<OfficielRow> Officiels { get; }

    // ---- Raccourcis booléens ----
    public bool EstEnLigne { get => Format == FormatCourse.EnLigne; set { if (value) Format = FormatCourse.EnLigne; } }
    public bool EstContreLaMontre { get => Format == FormatCourse.ContreLaMontre; set { if (value) Format = FormatCourse.ContreLaMontre; } }
    public bool EstRoute { get => Type == TypeCourse.Route; set { if (value) Type = TypeCourse.Route; } }
    public bool EstVtt { get => Type == TypeCourse.VTT; set { if (value) Type = TypeCourse.VTT; } }
    public bool EstCyclo { get => Type == TypeCourse.CycloCross; set { if (value) Type = TypeCourse.CycloCross; } }

    [ObservableProperty] private string _message = string.Empty;

    public ObservableCollection<string> ComitesNoms { get; } = new();

    public async Task LoadAsync(int? courseId)
    {
        // Grids are loaded before the course so that GrilleSelectionnee can be matched to one of
        // these instances by id.
        foreach (var c in await _repo.GetClubsAsync()) ClubsNoms.Add(c.Nom);
        await ChargerGrillesAsync();

        // Référentiels catégories/séries (annexes 8.2 §1 et 8.3 §1).
        _toutesCategories = (await _references.GetCategoriesAsync())
            .Where(c => c.EstActif).OrderBy(c => c.Ordre ?? int.MaxValue).ThenBy(c => c.Nom).ToList();
        _toutesSeries = (await _references.GetSeriesAsync())
            .Where(s => s.EstActif).OrderBy(s => s.Ordre ?? int.MaxValue).ThenBy(s => s.Nom).ToList();

        ComitesNoms.Clear();
        foreach (var c in await _comites.GetAllAsync()) ComitesNoms.Add(c.Nom);

        // A new course gets the "-" defaults and the available lists, but nothing is stored until
        // a save path runs.
        if (courseId is null)
        {
            _id = 0;
            EnteteImage = null; // nouvelle épreuve : pas d'image tant qu'elle n'est pas sauvegardée
            EnsureDefauts();
            RecalculerDisponibles();
            return;
        }

        var course = await _repo.GetAsync(courseId.Value);
        // If the repository finds no course for this id, _id stays 0 and the method returns before
        // any defaults or available lists are set.
        if (course is null) { _id = 0; return; }
        _id = course.Id;
        Nom = course.Nom;
        CodeEpreuve = course.CodeEpreuve;
        // The stored DateOnly becomes midnight for the date picker; BuildCourseAsync converts it
        // back with DateOnly.FromDateTime.
        Date = course.Date.ToDateTime(TimeOnly.MinValue);
        Type = course.Type;
        Format = course.Format;
        NombreDeToursClm = course.NombreDeToursClm;
        OrganisateurNom = course.ClubOrganisateur?.Nom;
        CodeClub = course.ClubOrganisateur?.CodeFFC;
        DistanceKm = course.DistanceKm;
        DistanceTourKm = course.DistanceTourKm;
        NombreDeTours = course.NombreDeTours;
        DelaiPourcentage = course.DelaiPourcentage;
        Lieu = course.Lieu;
        ClassementEquipe = course.ClassementEquipe;
        // A stored count of 0 is shown as 3. For example, 0 gives 3 and 5 stays 5.
        NombreCoureursEquipe = course.ClassementEquipeNbCoureurs == 0 ? 3 : course.ClassementEquipeNbCoureurs;
        AuxPoints = course.ClassementEquipeParPoints;
        AuxTemps = course.ClassementEquipeParTemps;
        // The match is by id because Grilles holds instances loaded separately from the course.
        GrilleSelectionnee = Grilles.FirstOrDefault(g => g.Id == course.GrilleDePrixId);
        EnteteImage = course.EnteteImage;

        // Catégories et séries de l'épreuve (dans cet ordre)
        foreach (var cat in course.Categories) Categories.Add(cat);
        foreach (var serie in course.Series) Series.Add(serie);
        // The "-" entries are inserted before sorting so that TrierGroupes moves them to the top.
        EnsureDefauts();
        TrierGroupes();
        RecalculerDisponibles();

        // Officials are matched to the fixed rows by role. A stored role without a row is skipped,
        // and rows with no stored official keep their blank fields.
        foreach (var off in course.Officiels)
        {
            var row = Officiels.FirstOrDefault(r => r.Role == off.Role);
            if (row is null) continue;
            row.NomPrenom = off.NomPrenom;
            row.ComiteRegional = off.ComiteRegional;
            row.Qualification = off.Qualification;
        }

        OnPropertyChanged(nameof(Titre));
    }

    private async Task ChargerGrillesAsync()
    {
        // The selection is remembered by id because Grilles.Clear drops the old instances.
        var selectedId = GrilleSelectionnee?.Id;
        Grilles.Clear();
        foreach (var g in await _references.GetGrillesAsync()) Grilles.Add(g);
        // Resélection par identifiant (les instances sont rechargées depuis la base).
        if (selectedId is not null)
            GrilleSelectionnee = Grilles.FirstOrDefault(g => g.Id == selectedId);
    }

    [RelayCommand]
    private async Task AjouterEntete()
    {
        var chemin = _dialogs.ChoisirImage();
        // A null path means the file dialog was cancelled.
        if (chemin is null) return;
        try
        {
            // If the read fails, EnteteImage keeps its previous value, the exception text is shown
            // and nothing is persisted.
            EnteteImage = File.ReadAllBytes(chemin);
        }
        catch (Exception ex)  {
            Message = "Image illisible : " + ex.Message;
            return;
        }
        await PersisterEnteteAsync();
    }

    [RelayCommand]
    private async Task SupprimerEntete()
    {
        EnteteImage = null;
        await PersisterEnteteAsync();
    }

    [RelayCommand]
    private async Task EnregistrerOfficiels()
    {
        // A new course is created in full, officials included. An existing course only has its
        // officials replaced through SaveOfficielsAsync.
        if (_id == 0)
        {
            // Nouvelle épreuve : il faut d'abord l'enregistrer (onglet Informations).
            if (string.IsNullOrWhiteSpace(Nom))
            {
                Message = "Renseignez le nom de l'épreuve (onglet Informations) pour enregistrer les arbitres.";
                return;
            }
            if (await LimiteVersionLibreAtteinteAsync()) return;
            _id = await _repo.SaveAsync(await BuildCourseAsync()); // crée l'épreuve avec ses catégories/séries et ses arbitres
        }
        else
        {
            // Every row is sent, even an empty one; Vide turns blank fields into null.
            var officiels = Officiels.Select(r => new Officiel
            {
                Role = r.Role,
                NomPrenom = Vide(r.NomPrenom),
                ComiteRegional = Vide(r.ComiteRegional),
                Qualification = Vide(r.Qualification)
            }).ToList();

            await _repo.SaveOfficielsAsync(_id, officiels);
        }
        Message = "Arbitres enregistrés.";
    }

    /// <summary>Persiste l'image d'entête sur l'épreuve (la crée au besoin si elle n'existe pas encore).</summary>
    private async Task PersisterEnteteAsync()
    {
        // Same creation rule as the other save paths: the name must be present and the
        // free-version limit must not be reached.
        if (_id == 0)
        {
            if (string.IsNullOrWhiteSpace(Nom))
            {
                Message = "Renseignez le nom de l'épreuve (onglet Informations) pour enregistrer l'image.";
                return;
            }
            if (await LimiteVersionLibreAtteinteAsync()) return;
            _id = await _repo.SaveAsync(await BuildCourseAsync()); // crée l'épreuve (avec son image actuelle)
        }
        else
        {
            await _repo.SaveEnteteAsync(_id, EnteteImage);
        }

        // The message is chosen from the image state after the save, so one method serves both
        // adding and removing the image.
        Message = EnteteImage is { Length: > 0 } ? "Image d'entête enregistrée." : "Image d'entête supprimée.";
    }

    // ---------------- Catégories et séries ----------------

    [RelayCommand]
    private async Task AjouterCategorie()
    {
        // The item comes from CategoriesDisponibles, which already leaves out names present in
        // Categories, so this cannot add a label twice.
        if (CategorieAAjouter is null) return;
        Categories.Add(new CategorieCourse { Libelle = CategorieAAjouter.Nom });
        CategorieAAjouter = null;
        RecalculerDisponibles();
        await PersisterGroupesAsync();
    }

    [RelayCommand]
    private async Task SupprimerCategorie()
    {
        if (CategorieSelectionnee is null) return;
        // The "-" entry is protected here; any other selected category is removed and the change
        // is persisted at once.
        if (CategorieSelectionnee.Libelle == DefautLibelle)
        {
            Message = "La catégorie « - » est obligatoire et ne peut pas être supprimée.";
            return;
        }
        Categories.Remove(CategorieSelectionnee);
        RecalculerDisponibles();
        await PersisterGroupesAsync();
    }

    [RelayCommand]
    private async Task AjouterSerie()
    {
        if (SerieAAjouter is null) return;
        Series.Add(new SerieCourse { Libelle = SerieAAjouter.Nom });
        SerieAAjouter = null;
        RecalculerDisponibles();
        await PersisterGroupesAsync();
    }

    [RelayCommand]
    private async Task SupprimerSerie()
    {
        if (SerieSelectionnee is null) return;
        // Same guard as for categories: the "-" series cannot be removed.
        if (SerieSelectionnee.Libelle == DefautLibelle)
        {
            Message = "La série « - » est obligatoire et ne peut pas être supprimée.";
            return;
        }
        Series.Remove(SerieSelectionnee);
        RecalculerDisponibles();
        await PersisterGroupesAsync();
    }

    /// <summary>Garantit la présence de la valeur par défaut « - » dans les deux groupes (article 22-3).</summary>
    private void EnsureDefauts()
    {
        // Insert(0) puts the default at the top even before any sort.
        if (!Categories.Any(c => c.Libelle == DefautLibelle)) Categories.Insert(0, new CategorieCourse { Libelle = DefautLibelle });
        if (!Series.Any(s => s.Libelle == DefautLibelle)) Series.Insert(0, new SerieCourse { Libelle = DefautLibelle });
    }

    /// <summary>Les catégories/séries du référentiel non encore utilisées pour cette épreuve.</summary>
    private void RecalculerDisponibles()
    {
        // The comparison ignores case, and a null label counts as an empty string. For example, a
        // present "Juniors" hides the reference entry "JUNIORS".
        var catsPresentes = new HashSet<string>(Categories.Select(c => c.Libelle ?? string.Empty), StringComparer.OrdinalIgnoreCase);
        CategoriesDisponibles.Clear();
        foreach (var c in _toutesCategories.Where(c => !catsPresentes.Contains(c.Nom))) CategoriesDisponibles.Add(c);

        var seriesPresentes = new HashSet<string>(Series.Select(s => s.Libelle ?? string.Empty), StringComparer.OrdinalIgnoreCase);
        SeriesDisponibles.Clear();
        foreach (var s in _toutesSeries.Where(s => !seriesPresentes.Contains(s.Nom))) SeriesDisponibles.Add(s);
    }

    [RelayCommand]
    private async Task Valider()
    {
        // Valider saves everything through SaveAsync, whether or not _id is already set.
        if (string.IsNullOrWhiteSpace(Nom)) { Message = "Le nom de l'épreuve est obligatoire."; return; }

        // This check only blocks when _id is 0, so editing an existing course is never refused
        // here.
        if (await LimiteVersionLibreAtteinteAsync()) return;

        _id = await _repo.SaveAsync(await BuildCourseAsync());
        CloseRequested?.Invoke(this, true);
    }

    /// <summary>Limite de la version libre, vérifiée avant toute création d'épreuve.</summary>
    private async Task<bool> LimiteVersionLibreAtteinteAsync()
    {
        // Creation is blocked when the course is new, its own code does not unlock the limit, and
        // at least 3 stored courses have codes that do not unlock it. For example, 3 such courses
        // block creation and 2 allow it.
        if (_id == 0 && !_license.Debride(CodeEpreuve)
            && (await _repo.GetAllAsync()).Count(c => !_license.Debride(c.CodeEpreuve)) >= 3)
        {
            Message = "Version libre limitée à 3 courses "
                      + "— installez une licence (ou utilisez un code d'épreuve AURA « 41… »).";
            return true;
        }
        return false;
    }

    private async Task<Course> BuildCourseAsync()
    {
        int? clubId = null;
        // A blank organiser name means no club. Otherwise EnsureClubAsync receives the trimmed
        // name and code, and its returned Id is used.
        if (!string.IsNullOrWhiteSpace(OrganisateurNom))
        {
            var club = await _repo.EnsureClubAsync(OrganisateurNom.Trim(), CodeClub?.Trim());
            clubId = club.Id;
        }

        // Id carries _id, which is 0 for a course that has not been stored yet.
        var course = new Course
        {
            Id = _id,
            Nom = Nom.Trim(),
            CodeEpreuve = Vide(CodeEpreuve),
            Date = DateOnly.FromDateTime(Date),
            Type = Type,
            Format = Format,
            NombreDeToursClm = NombreDeToursClm,
            ClubOrganisateurId = clubId,
            GrilleDePrixId = GrilleSelectionnee?.Id,
            // Image d'entête
            EnteteImage = EnteteImage,
            // Profil de la course
            DistanceKm = DistanceKm,
            DistanceTourKm = DistanceTourKm,
            NombreDeTours = NombreDeTours,
            DelaiPourcentage = DelaiPourcentage,
            Lieu = Vide(Lieu),
            ClassementEquipe = ClassementEquipe,
            ClassementEquipeNbCoureurs = NombreCoureursEquipe,
            ClassementEquipeParPoints = AuxPoints,
            ClassementEquipeParTemps = AuxTemps
        };
        // Entries with blank labels are dropped; the remaining entity instances are added to the
        // new Course as they are.
        foreach (var cat in Categories.Where(c => !string.IsNullOrWhiteSpace(c.Libelle))) course.Categories.Add(cat);
        foreach (var serie in Series.Where(s => !string.IsNullOrWhiteSpace(s.Libelle))) course.Series.Add(serie);
        // One Officiel is built per fixed row, with blank fields stored as null.
        foreach (var r in Officiels)
            course.Officiels.Add(new Officiel
            {
                Role = r.Role,
                NomPrenom = Vide(r.NomPrenom),
                ComiteRegional = Vide(r.ComiteRegional),
                Qualification = Vide(r.Qualification)
            });
        return course;
    }

    /// <summary>
    /// Persiste catégories et séries immédiatement. Sur nouvelle épreuve, l'épreuve est d'abord créée.
    /// </summary>
    private async Task PersisterGroupesAsync()
    {
        Course? frais;
        // A new course is created and then read back. An existing course gets its groups saved by
        // SaveCategoriesSeriesAsync, which returns the refreshed course.
        if (_id == 0)
        {
            if (string.IsNullOrWhiteSpace(Nom))
            {
                Message = "Renseignez le nom de l'épreuve (onglet Informations) pour enregistrer les catégories/séries.";
                return;
            }
            if (await LimiteVersionLibreAtteinteAsync()) return;
            _id = await _repo.SaveAsync(await BuildCourseAsync());
            frais = await _repo.GetAsync(_id);
        }
        else
        {
            frais = await _repo.SaveCategoriesSeriesAsync(
                _id,
                Categories.ToList(),
                Series.ToList());
        }
        // If no course comes back, the collections keep their edited state and no message is
        // shown.
        if (frais is null) return;
        RechargerGroupes(frais);
        Message = "Catégories et séries enregistrées.";
    }

    /// <summary>Rafraîchit les collections avec l'état persisté (« - » en tête, puis ordre du référentiel).</summary>
    private void RechargerGroupes(Course frais)
    {
        Categories.Clear();
        // The sort puts "-" first, then follows the reference Ordre, then the label. For example,
        // "-", B (Ordre 2), A (Ordre 1) and Z (not in the reference list) become "-", A, B, Z.
        foreach (var c in frais.Categories.OrderBy(x => x.Libelle == DefautLibelle ? 0 : 1).ThenBy(x => OrdreCategorie(x.Libelle)).ThenBy(x => x.Libelle)) Categories.Add(c);
        Series.Clear();
        foreach (var s in frais.Series.OrderBy(x => x.Libelle == DefautLibelle ? 0 : 1).ThenBy(x => OrdreSerie(x.Libelle)).ThenBy(x => x.Libelle)) Series.Add(s);
        RecalculerDisponibles();
    }

    /// <summary>
    /// The name is matched ignoring case. A label missing from the reference list gets
    /// int.MaxValue, so it sorts after every known one.
    /// </summary>
    private int OrdreCategorie(string? libelle)
        => _toutesCategories.FirstOrDefault(c => string.Equals(c.Nom, libelle, StringComparison.OrdinalIgnoreCase))?.Ordre ?? int.MaxValue;

    private int OrdreSerie(string? libelle)
        => _toutesSeries.FirstOrDefault(s => string.Equals(s.Nom, libelle, StringComparison.OrdinalIgnoreCase))?.Ordre ?? int.MaxValue;

    /// <summary>Applique l'ordre du référentiel aux collections visibles.</summary>
    private void TrierGroupes()
    {
        // Uses the same three sort keys as RechargerGroupes, but on the in-memory collections,
        // which are rebuilt so that bound views follow the new order.
        var categories = Categories.OrderBy(c => c.Libelle == DefautLibelle ? 0 : 1).ThenBy(c => OrdreCategorie(c.Libelle)).ThenBy(c => c.Libelle).ToList();
        Categories.Clear();
        foreach (var c in categories) Categories.Add(c);
        var series = Series.OrderBy(s => s.Libelle == DefautLibelle ? 0 : 1).ThenBy(s => OrdreSerie(s.Libelle)).ThenBy(s => s.Libelle).ToList();
        Series.Clear();
        foreach (var s in series) Series.Add(s);
    }

    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, false);

    /// <summary>
    /// Turns blank text into null and otherwise trims it. For example, "  " gives null and " Lyon "
    /// gives "Lyon".
    /// </summary>
    private static string? Vide(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>Image en octets → ImageSource (décodage mémoire, cache en RAM ; null si absente).</summary>
    private static ImageSource? ToImage(byte[]? bytes)
    {
        // An empty array is treated like null, so no preview is shown.
        if (bytes is null || bytes.Length == 0) return null;
        var bmp = new BitmapImage();
        using var ms = new MemoryStream(bytes);
        bmp.BeginInit();
        // OnLoad reads the whole stream during EndInit, which allows the using declaration to
        // dispose the MemoryStream afterwards.
        bmp.CacheOption = BitmapCacheOption.OnLoad;
        bmp.StreamSource = ms;
        bmp.EndInit();
        // After Freeze the bitmap cannot be modified and can be used from other threads.
        bmp.Freeze();
        return bmp;
    }

    /// <summary>
    /// Ten rows, one per role, in display order; LoadAsync and both save paths rely on this fixed
    /// set.
    /// </summary>
    private static ObservableCollection<OfficielRow> BuildOfficielRows() =>
    [
        new(RoleOfficiel.President, "Président"),
        new(RoleOfficiel.Titulaire1, "Titulaire 1"),
        new(RoleOfficiel.Titulaire2, "Titulaire 2"),
        new(RoleOfficiel.JugeArrivee, "Juge à l'arrivée"),
        new(RoleOfficiel.CommissaireMoto1, "Commissaire moto 1"),
        new(RoleOfficiel.CommissaireMoto2, "Commissaire moto 2"),
        new(RoleOfficiel.CommissaireMoto3, "Commissaire moto 3"),
        new(RoleOfficiel.Chronometreur1, "Chronométreur 1"),
        new(RoleOfficiel.Chronometreur2, "Chronométreur 2"),
        new(RoleOfficiel.InspecteurAntidopage, "Inspecteur anti dopage")
    ];

    // ---------------- Profil / classement (article 22) ----------------

    [ObservableProperty] private int _nombreCoureursEquipe = 3;

    /// <summary>
    /// These handlers tell bindings that the computed radio-button shortcuts have changed.
    /// </summary>
    partial void OnTypeChanged(TypeCourse value) { OnPropertyChanged(nameof(EstRoute)); OnPropertyChanged(nameof(EstVtt)); OnPropertyChanged(nameof(EstCyclo)); }
    partial void OnFormatChanged(FormatCourse value) { OnPropertyChanged(nameof(EstEnLigne)); OnPropertyChanged(nameof(EstContreLaMontre)); }
    // Classement par équipe : aux points et au temps s'excluent mutuellement.
    partial void OnAuxPointsChanged(bool value) { if (value) AuxTemps = false; }
    /// <summary>
    /// Setting one option to true clears the other. Clearing the other calls its handler with
    /// false, which changes nothing, so the handlers do not loop.
    /// </summary>
    partial void OnAuxTempsChanged(bool value) { if (value) AuxPoints = false; }
    /// <summary>
    /// The preview and the presence flag are derived from EnteteImage, so they must be refreshed
    /// whenever it changes.
    /// </summary>
    partial void OnEnteteImageChanged(byte[]? value) { OnPropertyChanged(nameof(EnteteApercu)); OnPropertyChanged(nameof(ABonneEntete)); }
}

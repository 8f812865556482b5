/*
 * Drives the entries screen for one race at a time: LoadAsync fills the race list, and every
 * change of the selected race writes it to the shared session and rebuilds the entry list and the
 * race's category and series labels. Commands add, edit, delete, reorder, import and assign
 * transponders through the repositories and dialogs, then usually call ChargerEngagementsAsync
 * again and report the outcome in Message. A load counter lets only the latest reload fill the
 * list when several overlap. Adding by hand, by licence or by import first asks the licence
 * service whether the current entry count allows it.
 */
using System.Collections;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.Application.Reporting;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;
using DrareTo.Application.Imports;
using DrareTo.Application.Licensing;
using System.IO;
using System.Windows;

namespace DrareTo.App.ViewModels;

public partial class EngagementsViewModel : ObservableObject, IAsyncLoad
{
    private readonly IEngagementRepository _engagements;
    private readonly ICourseRepository _courses;
    private readonly IClubOrganisateurRepository _clubsRepo;
    private readonly IFfcImportService _import;
    private readonly IEtiquettesTranspondeursReport _etiquettes;
    private readonly ILicenseService _license;
    private readonly IDialogService _dialogs;
    private readonly AppSession _session;

    public ObservableCollection<Course> Courses { get; } = [];
    public ObservableCollection<Engagement> Engagements { get; } = [];

    [ObservableProperty] private Course? _courseSelectionnee;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection))]
    private Engagement? _selectedEngagement;
    [ObservableProperty] private string _message = string.Empty;
    private IReadOnlyList<string> _categoriesCourse = [];
    private IReadOnlyList<string> _seriesCourse = [];
    /// <summary>
    /// Reload counter: each reload takes the incremented value as its token and stops after an
    /// await if another reload has started since. For example, two quick selection changes give
    /// tokens 1 and 2, and the first reload returns without adding anything because 1 != 2.
    /// </summary>
    private int _chargement;

    public EngagementsViewModel(
        IEngagementRepository engagements,
        ICourseRepository courses,
        IClubOrganisateurRepository clubsRepo,
        IFfcImportService import,
        IEtiquettesTranspondeursReport etiquettes,
        ILicenseService license,
        IDialogService dialogs,
        AppSession session)
    {
        _engagements = engagements;
        _courses = courses;
        _clubsRepo = clubsRepo;
        _import = import;
        _etiquettes = etiquettes;
        _license = license;
        _dialogs = dialogs;
        _session = session;
    }

    /// <summary>Version libre limitée à 10 engagés (hors épreuves AURA) — message si plafond atteint.</summary>
    private bool PeutAjouterEngage()
    {
        // The count is that of the in-memory list, so it reflects the last completed reload for
        // the selected race, and the race code may be null when no race is selected.
        if (_license.AutoriseEngage(Engagements.Count, CourseSelectionnee?.CodeEpreuve))
            return true;

        Message = "Version libre limitée à 10" +
                  " engagés " + "— installez une licence (ou utilisez une épreuve AURA).";
        return false;
    }

    public event EventHandler? CloseRequested;
    public bool HasSelection => SelectedEngagement is not null;

    partial void OnCourseSelectionneeChanged(Course? value)
    {
        // A null selection leaves the session's previous race in place, but the reload below still
        // runs and empties the list.
        if (value is not null)
        {
            _session.ActiveCourseId = value.Id;
            _session.ActiveCourseNom = value.Nom;
        }
        // The task is discarded, so the setter returns before the entries arrive; the load token
        // sorts out overlapping reloads.
        _ = ChargerEngagementsAsync();
    }

    public async Task LoadAsync()
    {
        var courses = await _courses.GetAllAsync();
        Courses.Clear();
        foreach (var c in courses) Courses.Add(c);
        // Prefers the race remembered in the session, falls back to the first one, and gives null
        // for an empty list. If the value actually changes, the change hook has already started a
        // reload; the call below bumps the token so only this one fills the list.
        CourseSelectionnee = Courses.FirstOrDefault(c => c.Id == _session.ActiveCourseId) ?? Courses.FirstOrDefault();
        await ChargerEngagementsAsync();
    }

    private async Task ChargerEngagementsAsync()
    {
        var jeton = ++_chargement;
        // The list and labels are cleared before the null check, so with no race selected the
        // screen shows nothing rather than the previous race's entries.
        Engagements.Clear();
        _categoriesCourse = [];
        _seriesCourse = [];
        if (CourseSelectionnee is null) return;

        var course = await _courses.GetAsync(CourseSelectionnee.Id);
        // Checked after each await because the selection can change while the repository call is
        // pending.
        if (jeton != _chargement) return;
        if (course is not null)
        {
            // These labels are the choices passed to the edit and import dialogs; a race that is
            // not found leaves them empty but still loads its entries.
            _categoriesCourse = course.Categories.Select(c => c.Libelle).ToList();
            _seriesCourse = course.Series.Select(s => s.Libelle).ToList();
        }

        var liste = await _engagements.GetByCourseAsync(CourseSelectionnee.Id);
        if (jeton != _chargement) return;
        foreach (var e in liste) Engagements.Add(e);
    }

    /// <summary>Tri par colonne (état en mémoire).</summary>
    public void Trier(string? sortMemberPath, bool ascendant)
    {
        // Maps the grid column's binding path to a key; any other path returns without reordering.
        Func<Engagement, object?>? cle = sortMemberPath switch
        {
            "Dossard" => e => e.Dossard,
            "Licencie.Nom" => e => e.Licencie?.Nom,
            "Licencie.Club.Nom" => e => e.Licencie?.Club?.Nom,
            "Categorie" => e => e.Categorie,
            "Serie" => e => e.Serie,
            "NumeroTranspondeur" => e => e.NumeroTranspondeur,
            "Paye" => e => e.Paye,
            "Internet" => e => e.Internet,
            _ => null
        };
        if (cle is null) return;

        // OrderBy is stable, so rows whose keys the comparer treats as equal keep their current
        // relative order.
        var ordonne = (ascendant ? Engagements.OrderBy(cle, ComparateurGenerique)
                                 : Engagements.OrderByDescending(cle, ComparateurGenerique)).ToList();
        // Reorders in place with Move instead of clearing, so the same items stay in the
        // collection. Example: [C,A,B] ascending gives [A,B,C]; index 0 moves A from 1 to 0 giving
        // [A,C,B], index 1 moves B from 2 to 1, and index 2 is already correct.
        for (var index = 0; index < ordonne.Count; index++)
        {
            var actuel = Engagements.IndexOf(ordonne[index]);
            if (actuel != index) Engagements.Move(actuel, index);
        }
    }

    /// <summary>
    /// A negative delta moves the selection up in the order, a positive one down, by one or five
    /// places.
    /// </summary>
    [RelayCommand] private Task MonterUn(IList? sel) => DeplacerAsync(sel, -1);
    [RelayCommand] private Task MonterCinq(IList? sel) => DeplacerAsync(sel, -5);
    [RelayCommand] private Task DescendreUn(IList? sel) => DeplacerAsync(sel, 1);
    [RelayCommand] private Task DescendreCinq(IList? sel) => DeplacerAsync(sel, 5);

    private async Task DeplacerAsync(IList? sel, int delta)
    {
        if (CourseSelectionnee is null) return;
        // Takes the grid's multi-selection when given, otherwise the single selected entry.
        var choisis = sel?.OfType<Engagement>().ToList() ?? [];
        if (choisis.Count == 0 && SelectedEngagement is not null) choisis.Add(SelectedEngagement);
        if (choisis.Count == 0) return;

        var ids = choisis.Select(e => e.Id).ToList();
        // The repository returns the dossards the moved entries hold after the move, which is how
        // they are found again once the list is rebuilt.
        var dossards = await _engagements.DeplacerAsync(CourseSelectionnee.Id, ids, delta);
        await ChargerEngagementsAsync();

        // Restaure la sélection (les mêmes engagés, à leur nouvelle position).
        var set = new HashSet<int>(dossards);
        // Matching is by dossard because the reload refills the collection from the repository.
        var aRestaurer = Engagements.Where(e => set.Contains(e.Dossard)).ToList();
        // Lets the view reselect every moved row; SelectedEngagement only holds the first one.
        SelectionARestaurer?.Invoke(this, aRestaurer);
        SelectedEngagement = aRestaurer.FirstOrDefault();
    }

    public event EventHandler<IReadOnlyList<Engagement>>? SelectionARestaurer;

    /// <summary>Catalogue BDD + répertoire sync + clubs déjà en saisie.</summary>
    private async Task<IReadOnlyList<string>> ClubsProposesAsync()
    {
        // Merges stored clubs, clubs of the entries on screen and organiser clubs. Blank names are
        // dropped, names are trimmed, and duplicates are removed ignoring case, keeping the first
        // spelling seen: " Vélo Club " and "vélo club" give one "Vélo Club".
        var clubsBdd = await _courses.GetClubsAsync();
        var catalogue = clubsBdd.Select(c => c.Nom)
            .Concat(Engagements.Select(e => e.Licencie?.Club?.Nom));
        var orgs = await _clubsRepo.GetAsync();
        return catalogue
            .Concat(orgs.Select(c => c.Nom))
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Select(n => n!.Trim())
            .Distinct(StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(n => n, StringComparer.CurrentCulture)
            .ToList();
    }

    [RelayCommand]
    private async Task NouveauManuel()
    {
        if (CourseSelectionnee is null) { Message = "Sélectionnez d'abord une course."; return; }
        if (!PeutAjouterEngage()) return;
        // The next dossard is fetched before the dialog opens and offered as its default.
        var dossard = await _engagements.NextDossardAsync(CourseSelectionnee.Id);
        // The reload method is handed to the dialog, which can call it itself; after a confirmed
        // dialog the list is reloaded here as well.
        if (_dialogs.EditerEngagementManuel(CourseSelectionnee.Id, null, dossard,
                await ClubsProposesAsync(), _categoriesCourse, _seriesCourse, ChargerEngagementsAsync))
        {
            await ChargerEngagementsAsync();
            Message = "Engagement créé.";
        }
    }

    [RelayCommand]
    private async Task NouveauParLicence()
    {
        if (CourseSelectionnee is null) { Message = "Sélectionnez d'abord une course."; return; }
        if (!PeutAjouterEngage()) return;
        var dossard = await _engagements.NextDossardAsync(CourseSelectionnee.Id);
        if (_dialogs.EngagerParLicence(CourseSelectionnee.Id, dossard))
        {
            await ChargerEngagementsAsync();
            Message = "Engagement créé.";
        }
    }

    /// <summary>Double-clic sur la cellule « Internet » : bascule le témoin et persiste immédiatement.</summary>
    public async Task BasculerInternetAsync(Engagement engagement)
    {
        // The flag is flipped first and flipped back if the update throws, so the object on screen
        // matches what is stored.
        engagement.Internet = !engagement.Internet;
        try
        {
            await _engagements.UpdateAsync(engagement);
        }
        catch (Exception ex)
        {
            engagement.Internet = !engagement.Internet; // annulation de la bascule
            Message = "Modification impossible : " + ex.Message;
            return;
        }

        SelectedEngagement = engagement;
        Message = engagement.Internet
            ? $"Dossard {engagement.Dossard} : inscrit par Internet."
            : $"Dossard {engagement.Dossard} : non inscrit par Internet.";
    }

    [RelayCommand]
    private async Task Modifier()
    {
        if (SelectedEngagement is null) { Message = "Sélectionnez un engagement."; return; }
        if (CourseSelectionnee is null) return;
        // Captured before the dialog so the edited entry can be found again after the reload; if
        // the dialog changes the dossard, no row matches and the selection becomes null.
        var dossard = SelectedEngagement.Dossard;
        if (_dialogs.EditerEngagementManuel(CourseSelectionnee.Id, SelectedEngagement, dossard,
                await ClubsProposesAsync(), _categoriesCourse, _seriesCourse, null))
        {
            await ChargerEngagementsAsync();
            SelectedEngagement = Engagements.FirstOrDefault(e => e.Dossard == dossard);
            Message = "Engagement modifié.";
        }
    }

    [RelayCommand]
    private async Task SupprimerUn()
    {
        if (SelectedEngagement is null) { Message = "Sélectionnez un engagement."; return; }
        var confirmer = MessageBox.Show(
            $"Supprimer l'engagement dossard {SelectedEngagement.Dossard} ?",
            "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (confirmer != MessageBoxResult.Yes) return;

        // Deletes by Id and then reloads, so the list and the next dossard follow the stored
        // state.
        await _engagements.DeleteAsync(SelectedEngagement.Id);
        await ChargerEngagementsAsync();
        Message = "Engagement supprimé.";
    }

    [RelayCommand]
    private async Task SupprimerTous()
    {
        if (CourseSelectionnee is null) return;
        // Stops before the confirmation so an empty race never shows a "delete 0 entries" prompt.
        if (Engagements.Count == 0) { Message = "Aucun engagement à supprimer."; return; }
        var confirmer = MessageBox.Show(
            $"Supprimer les {Engagements.Count} engagements de cette course ?",
            "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (confirmer != MessageBoxResult.Yes) return;

        // The message uses the count returned by the repository, not the count shown in the
        // confirmation.
        var nb = await _engagements.DeleteAllByCourseAsync(CourseSelectionnee.Id);
        await ChargerEngagementsAsync();
        Message = $"{nb} engagement(s) supprimé(s).";
    }

    [RelayCommand]
    private void Transpondeurs()
    {
        if (CourseSelectionnee is null) { Message = "Sélectionnez d'abord une course."; return; }
        if (Engagements.Count == 0) { Message = "Aucun engagé."; return; }

        // Labels go out in dossard order; an entry with no licensee gets empty names, and the club
        // and transponder number may stay null.
        var etiquettes = Engagements
            .OrderBy(e => e.Dossard)
            .Select(e => new EtiquetteTranspondeur(
                e.Dossard,
                e.Licencie?.Nom ?? "", e.Licencie?.Prenom ?? "",
                e.Licencie?.Club?.Nom,
                e.NumeroTranspondeur))
            .ToList();

        // The report is built in memory and shown in a preview, with the file name given as the
        // default for saving.
        var doc = _etiquettes.Generer(CourseSelectionnee.Nom, etiquettes);
        _dialogs.AfficherApercu("Étiquettes transpondeurs", doc, "etiquettes-transpondeurs.pdf");
    }

    [RelayCommand] private void Fermer() => CloseRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private async Task GererTranspondeurs()
    {
        await _dialogs.GererTranspondeursAsync();
    }

    [RelayCommand]
    private async Task AttribuerTranspondeurs()
    {
        if (CourseSelectionnee is null) { Message = "Sélectionnez d'abord une course."; return; }

        var confirme = MessageBox.Show(
            "Attribuer automatiquement les transpondeurs ?\n\nChaque engagé reçoit la puce dont le n° rapide est égal à son dossard " +
            "(dossard 12 → n° rapide 12).\nLes transpondeurs actuellement attribués seront remplacés.",
            "Attribution automatique", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (confirme != MessageBoxResult.Yes) return;

        // A result of zero means no entry needed a change, which gets its own message.
        var nb = await _engagements.AttribuerTranspondeursAutoAsync(CourseSelectionnee.Id);
        await ChargerEngagementsAsync();
        Message = nb > 0 ? $"{nb} engagé(s) mis à jour." : "Attribution déjà à jour (aucun changement).";
    }

    [RelayCommand]
    private async Task Importer()
    {
        if (CourseSelectionnee is null) { Message = "Sélectionnez d'abord une course."; return; }
        // The licence check uses the entries already on screen, not the number of rows in the
        // file.
        if (!_license.AutoriseEngage(Engagements.Count, CourseSelectionnee.CodeEpreuve))
        {
            Message = "Version libre limitée à 10" +
                      " engagés " + "— l'import FFC nécessite une licence (ou une épreuve AURA).";
            return;
        }

        var fichier = _dialogs.ChoisirFichierExcel();
        if (fichier is null) return;

        try
        {
            FfcImportApercu apercu;
            // The file is only read for analysis and is closed before any dialog opens; nothing is
            // imported until the dialog confirms.
            await using (var stream = File.OpenRead(fichier))
            {
                apercu = await _import.AnalyserAsync(stream, CourseSelectionnee.Id);
            }

            // A mismatch between the file's race number and the race's own number needs an
            // explicit Yes to continue.
            if (apercu.NumeroCourseDifferent)
            {
                var confirme = MessageBox.Show(
                    $"Le numéro d'épreuve du fichier ({apercu.NumeroCourseFichier}) ne correspond pas " +
                    $"à celui de la course ({apercu.NumeroCourseCourse}).\n\nImporter quand même ?",
                    "Numéro d'épreuve différent", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (confirme != MessageBoxResult.Yes) { Message = "Import annulé (numéro d'épreuve différent)."; return; }
            }

            if (apercu.Lignes.Count == 0) { Message = "Aucun engagé trouvé dans le fichier."; return; }

            // The dialog performs the import itself; it gets the race's labels so imported rows
            // can be mapped to them.
            if (_dialogs.ImporterFfc(CourseSelectionnee.Id, apercu, _categoriesCourse, _seriesCourse))
            {
                await ChargerEngagementsAsync();
                Message = "Import terminé.";
            }
        }
        catch (Exception ex)
        {
            Message = "Échec de l'import : " + ex.Message;
        }
    }

    /// <summary>
    /// Nulls sort before any value when ascending, strings compare ignoring case in the current
    /// culture, and other IComparable values use CompareTo. Values that are not comparable count as
    /// equal, so the stable sort keeps their order; for example, null against 5 gives -1.
    /// </summary>
    private static readonly IComparer<object?> ComparateurGenerique =
        Comparer<object?>.Create((object? a, object? b) =>
        {
            if (a is null && b is null) return 0;
            if (a is null) return -1;
            if (b is null) return 1;
            if (a is string sa && b is string sb)
                return StringComparer.CurrentCultureIgnoreCase.Compare(sa, sb);
            return a is IComparable ca ? ca.CompareTo(b) : 0;
        });
}

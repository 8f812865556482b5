/*
 * Drives the manual finish-entry screen for the race open in the session. Each load reads that
 * race's entries and stage results and splits the entries that started into four lists: riders
 * still to place, placed riders, abandons and out-of-race riders. Every edit command writes
 * through the results repository, rebuilds the lists with LoadAsync and usually tells the session,
 * so other screens can reload. The results dictionary is rebuilt on each load and is read by the
 * edit, out-of-time, time-shift, winner-time and export paths. Placing a rider goes through a
 * dialog that receives this object as its sink.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.Application.Classements;
using DrareTo.Application.Courses;
using DrareTo.Application.Depart;
using DrareTo.Application.Engagements;
using DrareTo.Application.Licensing;
using DrareTo.Application.Reporting;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Saisie manuelle de l'arrivée : les partants sont classés les uns après
/// les autres, dans l'ordre d'arrivée, en saisissant le dossard
/// du coureur qui vient de terminer et son temps.
/// </summary>
public partial class SaisieArriveeViewModel : ObservableObject, IAsyncLoad, IClassementSink
{
    /// <summary>
    /// Used to format times with the escaped "hh\:mm\:ss" pattern.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    private readonly IEngagementRepository _engagements;
    private readonly IResultatEtapeRepository _resultats;
    private readonly ICourseRepository _courses;
    private readonly IClassementXlsxExport _xlsx;
    private readonly ILicenseService _license;
    private readonly IDialogService _dialogs;
    private readonly AppSession _session;
    /// <summary>
    /// Results of the active race keyed by engagement id, cleared and refilled by each LoadAsync.
    /// If two results share an engagement id, the later one read wins.
    /// </summary>
    private readonly Dictionary<int, ResultatEtape> _resultatParEngagement = [];
    /// <summary>Set while this screen notifies its own edit, which it has already reloaded.</summary>
    private bool _notificationPropre;

    /// <summary>
    /// Rebuilt from scratch by LoadAsync, so items are new objects after every reload and any
    /// selection must be looked up again by engagement id.
    /// </summary>
    public ObservableCollection<ArriveePartant> Partants { get; } = [];
    public ObservableCollection<ArriveeClasse> Classement { get; } = [];
    public ObservableCollection<ArriveeHors> Abandons { get; } = [];
    public ObservableCollection<ArriveeHors> HorsCourse { get; } = [];

    /// <summary>Coureurs classés sélectionnés dans la liste (sélection multiple).</summary>
    public IReadOnlyList<ArriveeClasse> ClassesSelectionnees { get; set; } = Array.Empty<ArriveeClasse>();

    /// <summary>
    /// The generated selection properties are bound to the four lists. ModifierClasse,
    /// DeplacerClasseAsync and the export read the placed-rider selection.
    /// </summary>
    [ObservableProperty] private ArriveePartant? _partantSelectionne;
    [ObservableProperty] private ArriveeClasse? _classeSelectionne;
    [ObservableProperty] private ArriveeHors? _abandonSelectionne;
    [ObservableProperty] private ArriveeHors? _horsCourseSelectionne;
    [ObservableProperty] private string _message = string.Empty;

    public SaisieArriveeViewModel(IEngagementRepository engagements,
                                  IResultatEtapeRepository resultats,
                                  ILicenseService license,
                                  IDialogService dialogs,
                                  AppSession session,
                                  ICourseRepository courses,
                                  IClassementXlsxExport xlsx)
    {
        _engagements = engagements;
        _resultats = resultats;
        _courses = courses;
        _xlsx = xlsx;
        _license = license;
        _dialogs = dialogs;
        _session = session;
        // Another screen changing results for the open race triggers a reload. Changes to other
        // races, and the edit of a classed rider notified by this screen, are ignored. The
        // returned task is discarded, so the handler does not wait for the reload.
        _session.ResultatsModifies += courseId =>
        {
            if (courseId == _session.ActiveCourseId && !_notificationPropre)
                _ = LoadAsync();
        };
    }

    /// <summary>
    /// These titles depend on collection counts that are not observed, so RafraichirTitres raises
    /// their change notifications after each load.
    /// </summary>
    public string TitrePartants => $"Partants ({Partants.Count} restant(s) à classer)";
    public string TitreClassement => $"{Classement.Count} coureur(s) classé(s)";
    public string TitreAbandons => Abandons.Count > 0 ? $"Abandons ({Abandons.Count})" : "Abandons";
    public string TitreHorsCourse => HorsCourse.Count > 0 ? $"Hors-course ({HorsCourse.Count})" : "Hors-course";

    /// <summary>
    /// Everything is cleared before the race check, so with no race open the screen shows four
    /// empty lists rather than stale data.
    /// </summary>
    public async Task LoadAsync()
    {
        Partants.Clear();
        Classement.Clear();
        Abandons.Clear();
        HorsCourse.Clear();
        _resultatParEngagement.Clear();
        // An id of zero or less means no race is open.
        if (_session.ActiveCourseId <= 0)
        {
            RafraichirTitres();
            return;
        }

        var engages = await _engagements.GetByCourseAsync(_session.ActiveCourseId);
        var resultats = await _resultats.GetByCourseAsync(_session.ActiveCourseId);
        // Indexing by engagement id lets each entry find its result in one lookup.
        foreach (var r in resultats)
            _resultatParEngagement[r.EngagementId] = r;

        var classesInit = new List<ResultatEtape>();
        foreach (var e in engages)
        {
            // Non-starters appear in none of the four lists. Only the Excel export shows them.
            if (e.Statut == StatutCoureur.NonPartant) continue;
            // Name is "Nom Prenom", trimmed, so a missing licence holder gives an empty string
            // rather than a lone space.
            var nom = $"{e.Licencie?.Nom} {e.Licencie?.Prenom}".Trim();
            var club = e.Licencie?.Club?.Nom ?? string.Empty;
            // An entry with no result at all is still waiting to be placed.
            if (!_resultatParEngagement.TryGetValue(e.Id, out var r))
            {
                Partants.Add(new ArriveePartant(e.Id, e.Dossard, nom, club));
                continue;
            }
            switch (r.Statut)
            {
                case StatutCoureur.Abandon:
                    Abandons.Add(new ArriveeHors(e.Id, e.Dossard, nom, club));
                    break;
                case StatutCoureur.HorsCourse:
                    HorsCourse.Add(new ArriveeHors(e.Id, e.Dossard, nom, club));
                    break;
                // Classe, HorsDelais and any other result status fall into the placed list.
                default:
                    classesInit.Add(r);
                    break;
            }
        }

        // Tri : nombre de tours de retard, puis rang scratch.
        var classes = classesInit
            .OrderBy(r => r.ToursDeRetard)
            .ThenBy(r => r.RangScratch ?? int.MaxValue)
            .ToList();

        // Temps de référence : premier classé sans tour de retard ayant un temps.
        var meilleur = classes.FirstOrDefault(r => r.ToursDeRetard == 0 && r.Temps is not null)?.Temps
            ?? classes.FirstOrDefault()?.Temps ?? TimeSpan.Zero;
        // The displayed place is the position in the sorted list, not the stored scratch rank. A
        // gap in stored ranks therefore does not show.
        for (var i = 0; i < classes.Count; i++)
        {
            var r = classes[i];
            var horsDelais = r.Statut == StatutCoureur.HorsDelais;
            // A placed rider without a time shows 00:00:00 and is compared as zero.
            var temps = r.Temps ?? TimeSpan.Zero;
            // Lapped riders show their lap deficit and out-of-time riders show a label instead of
            // a gap. The first row, and any time not slower than the reference, shows no gap. For
            // example, 01:02:30 against 01:00:00 shows "+02:30". A gap of an hour or more keeps its
            // full hours before the minutes.
            var ecart = r.ToursDeRetard > 0 ? $"à {r.ToursDeRetard} tour(s)"
                : horsDelais ? "Hors délais"
                : i == 0 || temps <= meilleur ? string.Empty
                : "+" + HeurePrecise.FormaterEcartEnHeures(temps - meilleur, "mm\\:ss");
            // The tuple fields are read again by export, edit and move commands.
            Classement.Add(new ArriveeClasse(
                r.EngagementId, i + 1,
                r.Engagement.Dossard,
                $"{r.Engagement.Licencie?.Nom} {r.Engagement.Licencie?.Prenom}".Trim(),
                r.Engagement.Licencie?.Club?.Nom ?? string.Empty,
                temps.ToString("hh\\:mm\\:ss", Inv),
                ecart,
                horsDelais,
                r.ToursDeRetard));
        }

        RafraichirTitres();
    }

    /// <summary>
    /// Raises change notifications for all four titles because the counts behind them changed.
    /// </summary>
    private void RafraichirTitres()
    {
        OnPropertyChanged(nameof(TitrePartants));
        OnPropertyChanged(nameof(TitreClassement));
        OnPropertyChanged(nameof(TitreAbandons));
        OnPropertyChanged(nameof(TitreHorsCourse));
    }

    // ---------- Export Excel (ordre de la liste, toutes colonnes) ----------
    /// <summary>
    /// Les coureurs classés dans l'ordre de la liste, puis les non-classés
    /// (abandons, hors-course, non-partants) en fin de fichier.
    /// </summary>
    [RelayCommand]
    private async Task ExporterExcelAsync()
    {
        // With no race open the command stops at once and only sets a message.
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course.";
            return;
        }

        var course = await _courses.GetAsync(_session.ActiveCourseId);
        if (course is null)
        {
            Message = "Course introuvable.";
            return;
        }

        // Entries are fetched again to get licence details for every column. ToDictionary throws
        // if two entries share an id.
        var engagements = (await _engagements.GetByCourseAsync(course.Id)).ToDictionary(e => e.Id);
        var lignes = new List<LigneClassementXlsx>(Classement.Count);

        // Placed rows come from the list as displayed, so the file keeps its order. An out-of-time
        // rider gets the status code instead of a place number.
        foreach (var c in Classement)
            lignes.Add(Ligne(c.HorsDelais ? MoteurClassement.CodeStatut(StatutCoureur.HorsDelais) : c.Place.ToString(),
                             c.Dossard, engagements.GetValueOrDefault(c.EngagementId), c.Club,
                             c.Temps, c.Ecart, c.ToursDeRetard));

        // Abandons, hors-course et non-partants, triés par statut puis dossard.
        var horsListe = engagements.Values
            .Select(e => (engage: e, statut: e.Statut == StatutCoureur.NonPartant
                ? StatutCoureur.NonPartant
                : _resultatParEngagement.TryGetValue(e.Id, out var r) ? r.Statut : default(StatutCoureur)))
            .Where(x => x.statut is StatutCoureur.Abandon or StatutCoureur.HorsCourse or StatutCoureur.NonPartant)
            .OrderBy(x => MoteurClassement.OrdreStatut(x.statut))
            .ThenBy(x => x.engage.Dossard);
        // Rows for riders who are not placed carry an empty time and gap and zero laps behind. A
        // non-starter entry status takes precedence over any stored result.
        foreach (var (engage, statut) in horsListe)
            lignes.Add(Ligne(MoteurClassement.CodeStatut(statut), engage.Dossard, engage,
                             engage.Licencie?.Club?.Nom ?? string.Empty, string.Empty, string.Empty, 0));

        // Checked before the save dialog, so nothing is asked when there is nothing to write.
        if (lignes.Count == 0)
        {
            Message = "Aucun coureur à exporter.";
            return;
        }

        // The suggested name joins the race-name slug and the race date as yyyyMMdd.
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "Classeur Excel (*.xlsx)|*.xlsx",
            DefaultExt = ".xlsx",
            AddExtension = true,
            FileName = $"classement-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}",
        };
        // Cancelling the dialog returns without changing the message.
        if (dialog.ShowDialog() != true) return;

        // Failures while building the header or writing the file are reported in Message instead
        // of propagating.
        try
        {
            var entete = new EnTeteClassement(course.Nom, course.Lieu, course.Date,
                course.CodeEpreuve, LibelleDiscipline(course.Type), course.ClubOrganisateur?.Nom);
            _xlsx.Ecrire(dialog.FileName, entete, lignes);
        }
        catch (Exception ex)
        {
            Message = $"Export impossible : {ex.Message}";
            return;
        }

        Message = $"{lignes.Count} ligne(s) exportée(s) : {dialog.FileName}";
    }

    /// <summary>
    /// A null engagement gives empty name fields and null licence, UCI, category and series values.
    /// The club and time come from the caller.
    /// </summary>
    private static LigneClassementXlsx Ligne(string rang, int dossard, Engagement? engage, string club,
                                             string temps, string ecart, int toursDeRetard)
        => new(Rang: rang,
               Dossard: dossard,
               Nom: engage?.Licencie?.Nom ?? string.Empty,
               Prenom: engage?.Licencie?.Prenom ?? string.Empty,
               Club: club,
               UciId: engage?.Licencie?.UciId,
               NumeroLicence: engage?.Licencie?.NumeroLicence,
               Categorie: engage?.Categorie,
               Serie: engage?.Serie,
               Temps: temps,
               Ecart: ecart,
               ToursDeRetard: toursDeRetard);

    /// <summary>
    /// Any race type without a label here is written as its enum name.
    /// </summary>
    private static string LibelleDiscipline(TypeCourse type) => type switch
    {
        TypeCourse.Route => "Route",
        TypeCourse.CycloCross => "Cyclo-cross",
        TypeCourse.VTT => "VTT",
        _ => type.ToString(),
    };

    /// <summary>
    /// Opens the cyclo-cross screen through the dialog service.
    /// </summary>
    [RelayCommand]
    private Task AllerCycloCross() => _dialogs.OuvrirCycloCrossAsync();

    [RelayCommand]
    private Task AllerTranspondeurs()
    {
        // The transponder screen requires a valid licence. Otherwise the session is asked to start
        // activation and a completed task is returned.
        if (!_license.Etat.EstValide)
        {
            Message = "Module « transpondeurs » réservé aux licences — activez votre licence.";
            _session.DemanderActivation();
            return Task.CompletedTask;
        }
        return _dialogs.OuvrirTranspondeursArriveeAsync();
    }

    /// <summary>
    /// Passes the selected starter's bib, or null when none is selected.
    /// </summary>
    [RelayCommand]
    private Task Classer() => ClasserDossardAsync(PartantSelectionne?.Dossard);

    /// <summary>
    /// Opens the time-entry dialog and returns at once. The suggested time is the last placed
    /// rider's displayed time, or 00:00:00 for the first rider.
    /// </summary>
    public Task ClasserDossardAsync(int? dossard, bool focusDossard = false)
    {
        if (_session.ActiveCourseId <= 0) return Task.CompletedTask;
        if (Partants.Count == 0)
        {
            Message = "Plus aucun partant à classer.";
            return Task.CompletedTask;
        }

        var temps = Classement.Count > 0 ? Classement[^1].Temps : "00:00:00";
        _dialogs.SaisirArriveeTemps(this, dossard, temps, focusDossard);
        return Task.CompletedTask;
    }

    /// <summary>Place attribuée au prochain coureur classé.</summary>
    public int PlaceSuivante => Classement.Count + 1;

    /// <summary>Coureurs encore à classer : dossard → (nom, club).</summary>
    public IReadOnlyDictionary<int, (string Coureur, string Club)> PartantsParDossard
        => Partants.ToDictionary(p => p.Dossard, p => (p.Nom, p.Club));

    /// <summary>Temps du vainqueur (meilleur temps classé sans tour de retard).</summary>
    public TimeSpan? TempsVainqueur
    {
        // Reads the results dictionary, not the displayed list. It takes the minimum time among
        // placed or out-of-time riders with no lap deficit, and returns null when there is none.
        get
        {
            var temps = _resultatParEngagement.Values
                .Where(r => r.Statut is StatutCoureur.Classe or StatutCoureur.HorsDelais
                            && r.ToursDeRetard == 0 && r.Temps.HasValue)
                .Select(r => r.Temps!.Value).ToList();
            return temps.Count > 0 ? temps.Min() : null;
        }
    }

    /// <summary>
    /// Classe un coureur à la place voulue : les suivants sont décalés d'un cran.
    /// Une place inférieure à 1 met le coureur en tête ; une place au-delà de la
    /// fin du classement l'y met en dernier.
    /// </summary>
    public async Task<bool> ClasserAsync(int dossard, TimeSpan temps, int place, int toursDeRetard)
    {
        // A bib that is not among the remaining starters returns false and writes nothing.
        var partant = Partants.FirstOrDefault(p => p.Dossard == dossard);
        if (partant is null) return false;

        var ordre = Classement.Select(c => c.EngagementId).ToList();
        // The requested place becomes an insert index. Place 3 gives index 2, place 0 gives 0, and
        // place 9 with four riders placed gives 4, the end.
        var index = Math.Clamp(place - 1, 0, ordre.Count);
        ordre.Insert(index, partant.EngagementId);

        // The upsert comes first, so the new result exists before the order that includes it is
        // renumbered.
        await _resultats.UpsertAsync(_session.ActiveCourseId, partant.EngagementId,
            StatutCoureur.Classe, temps, place, toursDeRetard);
        await _resultats.RenumeroterAsync(_session.ActiveCourseId, ordre);
        // LoadAsync sorts by laps behind first, so a lapped rider inserted high in the order still
        // displays after riders on the lead lap.
        await LoadAsync();
        Message = $"Classé : {partant.Nom} (dossard {dossard}).";
        return true;
    }

    // ---------- Déplacement dans le classement ----------
    [RelayCommand]
    private Task MonterClasse() => DeplacerClasseAsync((i, _) => i - 1);

    /// <summary>
    /// Each move passes a function from the current index and the list count to the target index.
    /// </summary>
    [RelayCommand]
    private Task DescendreClasse() => DeplacerClasseAsync((i, _) => i + 1);

    [RelayCommand]
    private Task DebutClasse() => DeplacerClasseAsync((_, _) => 0);

    [RelayCommand]
    private Task FinClasse() => DeplacerClasseAsync((_, n) => n - 1);

    /// <summary>
    /// The target is clamped to the list. For example, moving the first rider up gives -1, clamped
    /// to 0, which equals the index, so nothing is written.
    /// </summary>
    private async Task DeplacerClasseAsync(Func<int, int, int> cible)
    {
        if (ClasseSelectionne is null) return;
        var ordre = Classement.Select(c => c.EngagementId).ToList();
        var index = ordre.IndexOf(ClasseSelectionne.EngagementId);
        if (index < 0) return;

        var nouvelIndex = Math.Clamp(cible(index, ordre.Count), 0, ordre.Count - 1);
        if (index == nouvelIndex) return;

        // Remove then insert keeps every other rider's relative order.
        var id = ordre[index];
        ordre.RemoveAt(index);
        ordre.Insert(nouvelIndex, id);

        await _resultats.RenumeroterAsync(_session.ActiveCourseId, ordre);
        await LoadAsync();
        // The reload replaced all items, so the moved rider is selected again by engagement id.
        ClasseSelectionne = Classement.FirstOrDefault(c => c.EngagementId == id);
    }

    // ---------- Abandon / hors-course depuis la colonne partants ----------
    [RelayCommand]
    private Task Abandon() => StatutPartantAsync(StatutCoureur.Abandon);

    [RelayCommand]
    private Task HorsCourseDepuisPartant() => StatutPartantAsync(StatutCoureur.HorsCourse);

    /// <summary>
    /// Stores the status with no time, no rank and zero laps. This moves a waiting rider out of the
    /// starters on reload.
    /// </summary>
    private async Task StatutPartantAsync(StatutCoureur statut)
    {
        if (PartantSelectionne is null)
        {
            Message = "Sélectionnez un partant.";
            return;
        }
        await _resultats.UpsertAsync(_session.ActiveCourseId, PartantSelectionne.EngagementId, statut, null, null, 0);
        await LoadAsync();
        // The flag stays false here, so if the session raises its event for this race, this
        // screen's own handler reloads once more.
        _session.NotifierResultats(_session.ActiveCourseId);
    }

    /// <summary>Tous les partants restants passent en abandon.</summary>
    [RelayCommand]
    private async Task AbandonTous()
    {
        // Does nothing when no starter is left, without asking.
        if (Partants.Count == 0) return;

        var reponse = MessageBox.Show(
            $"Déclarer abandon pour les {Partants.Count} partant(s) restant(s) ?",
            "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (reponse != MessageBoxResult.Yes) return;

        // Iterates a snapshot, and the lists are rebuilt only by the reload after the loop.
        foreach (var p in Partants.ToList())
            await _resultats.UpsertAsync(_session.ActiveCourseId, p.EngagementId, StatutCoureur.Abandon, null, null, 0);

        await LoadAsync();
        _session.NotifierResultats(_session.ActiveCourseId);
    }

    // ---------- Modifier le temps / le retard d'un coureur classé ----------
    [RelayCommand]
    private async Task ModifierClasse()
    {
        // Kept in a local because the reload below replaces the selected object.
        var classe = ClasseSelectionne;
        if (classe is null)
        {
            Message = "Sélectionnez un coureur classé.";
            return;
        }
        if (!_resultatParEngagement.TryGetValue(classe.EngagementId, out var resultat))
            return;

        // The dialog returns null when cancelled. Otherwise it returns the new time and laps
        // behind.
        var nouveau = _dialogs.EditerResultat(
            $"Dossard {classe.Dossard} · {classe.Nom}", resultat.Temps, resultat.ToursDeRetard);
        if (nouveau is not var (temps, tours))
            return;
        // Nothing is written when neither value changed.
        if (temps == resultat.Temps && tours == resultat.ToursDeRetard)
            return;

        // Status, scratch rank and number of laps are passed back unchanged, so only time and lap
        // deficit change.
        await _resultats.UpsertAsync(_session.ActiveCourseId, classe.EngagementId,
            resultat.Statut, temps, resultat.RangScratch, tours, resultat.NombreDeTours);
        await LoadAsync();
        _notificationPropre = true;
        _session.NotifierResultats(_session.ActiveCourseId);
        _notificationPropre = false;
        // The message reads the time from the reloaded row, or "—" if the rider is no longer in
        // the list.
        ClasseSelectionne = Classement.FirstOrDefault(c => c.EngagementId == classe.EngagementId);
        var retard = tours > 0 ? $", {tours} tour(s) de retard" : ", même tour que le vainqueur";
        Message = $"Dossard {classe.Dossard} modifié : {ClasseSelectionne?.Temps ?? "—"}{retard}.";
    }

    // ---------- Retirer du classement (repasse dans la liste des partants) ----------
    [RelayCommand]
    private async Task SupprimerClasse()
    {
        // A multi-selection takes priority. Otherwise the single selected rider is used.
        var cibles = ClassesSelectionnees.Count > 0
            ? ClassesSelectionnees.ToList()
            : ClasseSelectionne is { } unique ? [unique] : [];
        if (cibles.Count == 0)
        {
            Message = "Sélectionnez un coureur classé.";
            return;
        }

        // Une seule confirmation pour tout le paquet : on le retire d'un coup.
        if (cibles.Count > 1)
        {
            // The listed bibs are ordered by place.
            var reponse = MessageBox.Show(
                $"Retirer les {cibles.Count} coureurs sélectionnés du classement ?\n\n"
                + string.Join(", ", cibles.OrderBy(c => c.Place).Select(c => c.Dossard))
                + "\n\nIls repasseront dans la liste des partants.",
                "Supprimer du classement", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (reponse != MessageBoxResult.Yes) return;
        }

        // Deleting a rider's result sends them back to the starters on reload.
        foreach (var cible in cibles)
            await _resultats.DeleteAsync(_session.ActiveCourseId, cible.EngagementId);

        // The selected objects no longer exist after the reload, so the multi-selection is reset.
        ClassesSelectionnees = Array.Empty<ArriveeClasse>();
        await LoadAsync();
        _session.NotifierResultats(_session.ActiveCourseId);
        Message = cibles.Count == 1
            ? $"Dossard {cibles[0].Dossard} retiré du classement."
            : $"{cibles.Count} coureurs retirés du classement.";
    }

    [RelayCommand]
    private async Task HorsCourseClasse()
    {
        if (ClasseSelectionne is null)
        {
            Message = "Sélectionnez un coureur classé.";
            return;
        }
        // Clears time and rank and sets laps to zero.
        await _resultats.UpsertAsync(_session.ActiveCourseId, ClasseSelectionne.EngagementId, StatutCoureur.HorsCourse, null, null, 0);
        await LoadAsync();
        _session.NotifierResultats(_session.ActiveCourseId);
    }

    [RelayCommand]
    private async Task AbandonClasse()
    {
        if (ClasseSelectionne is null)
        {
            Message = "Sélectionnez un coureur classé.";
            return;
        }
        // Same as above, with the abandon status.
        await _resultats.UpsertAsync(_session.ActiveCourseId, ClasseSelectionne.EngagementId, StatutCoureur.Abandon, null, null, 0);
        await LoadAsync();
        _session.NotifierResultats(_session.ActiveCourseId);
    }

    [RelayCommand]
    private async Task HorsDelais()
    {
        if (ClasseSelectionne is null)
        {
            Message = "Sélectionnez un coureur classé.";
            return;
        }
        // Keeps the stored time, rank and laps when a result is cached. Otherwise time and rank
        // are null and laps zero.
        var ancien = _resultatParEngagement.TryGetValue(ClasseSelectionne.EngagementId, out var r);
        await _resultats.UpsertAsync(_session.ActiveCourseId, ClasseSelectionne.EngagementId,
            StatutCoureur.HorsDelais,
            ancien ? r!.Temps : null, ancien ? r!.RangScratch : null, ancien ? r!.ToursDeRetard : 0);
        await LoadAsync();
    }

    /// <summary>
    /// Ajoute ou retranche un même temps (saisi en hh:mm:ss) à tous les coureurs classés.
    /// </summary>
    [RelayCommand]
    private async Task DecalerTousLesTempsAsync()
    {
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course.";
            return;
        }

        // Same status filter as TempsVainqueur, but riders with a lap deficit are included.
        var temps = _resultatParEngagement.Values
            .Where(r => r.Statut is StatutCoureur.Classe or StatutCoureur.HorsDelais && r.Temps.HasValue)
            .Select(r => r.Temps!.Value).ToList();
        if (temps.Count == 0)
        {
            Message = "Aucun temps à décaler.";
            return;
        }

        var secondes = _dialogs.EditerDecalage(0, "Décaler tous les temps",
            "Temps à ajouter ou à retrancher (hh:mm:ss)");
        // Null means the dialog was cancelled, and zero would change nothing.
        if (secondes is null or 0) return;

        var delta = TimeSpan.FromSeconds(secondes.Value);
        var plusRapide = temps.Min();
        // Only the fastest time can become the most negative. For example, a best time of 00:00:20
        // shifted by -30 seconds gives -10 seconds and is refused.
        if (plusRapide + delta < TimeSpan.Zero)
        {
            Message = $"Décalage refusé : le meilleur temps ({plusRapide:hh\\:mm\\:ss}) deviendrait négatif.";
            return;
        }

        // The repository returns how many times it changed, and that count is reported.
        var modifies = await _resultats.DecalerTempsAsync(_session.ActiveCourseId, delta);
        await LoadAsync();
        _session.NotifierResultats(_session.ActiveCourseId);
        Message = $"{modifies} temps décalés de {DepartViewModel.FormatDecalage(secondes.Value)}.";
    }

    /// <summary>Efface un abandon : le coureur repasse dans les partants à classer.</summary>
    [RelayCommand]
    private Task EnleverAbandon() => RetirerAsync(AbandonSelectionne);

    /// <summary>Efface un hors-course : le coureur repasse dans les partants à classer.</summary>
    [RelayCommand]
    private Task EnleverHorsCourse() => RetirerAsync(HorsCourseSelectionne);

    /// <summary>
    /// Deleting the result puts the rider back among the starters on reload. With no selection it
    /// does nothing.
    /// </summary>
    private async Task RetirerAsync(ArriveeHors? hors)
    {
        if (hors is null) return;
        await _resultats.DeleteAsync(_session.ActiveCourseId, hors.EngagementId);
        await LoadAsync();
        _session.NotifierResultats(_session.ActiveCourseId);
    }
}

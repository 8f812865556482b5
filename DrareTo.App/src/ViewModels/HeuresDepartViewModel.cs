/*
 * Loads the active course's entries into Lignes, computes start times from the four time
 * parameters through HeuresDepart.Attribuer, and lets the user reorder riders so that time slots
 * stay in place while riders change slots. Every time change goes through Enregistrer, which
 * queues a save of the whole entry-to-time map behind the previous save. Printing turns the rows
 * into an abbreviated report and shows a preview. The Pendule export needs a time on every row and
 * writes an xlsx file picked in a save dialog. LoadAsync must run first, and _chargement keeps its
 * own property writes from triggering a recalculation.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using DrareTo.App.Hosting;
using DrareTo.Application;
using DrareTo.Application.Classements;
using DrareTo.Application.Courses;
using DrareTo.Application.Depart;
using DrareTo.Application.Engagements;
using DrareTo.Application.Reporting;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Heures de départ : répartir le premier départ, l'intervalle et les derniers coureurs
/// rappelés, puis imprimer la liste de départ individuelle ou l'exporter pour Pendule.
/// L'heure est stockée sur l'engagement.
/// </summary>
public partial class HeuresDepartViewModel : ObservableObject
{
    /// <summary>
    /// List order is start order: index i is the i-th time slot, and reordering commands rely on
    /// this by reassigning times by position.
    /// </summary>
    public ObservableCollection<LigneDepart> Lignes { get; } = new();
    private readonly IEngagementRepository _engagements;
    private readonly ICourseRepository _courses;
    private readonly IListeEngagesReport _liste;
    private readonly IReferenceRepository _references;
    private readonly IPenduleXlsxExport _pendule;
    private readonly IDialogService _dialogs;
    private readonly AppSession _session;
    /// <summary>
    /// True only while LoadAsync sets PremierDepart, so OnPremierDepartChanged returns early
    /// instead of overwriting and saving the freshly loaded times.
    /// </summary>
    private bool _chargement;
    // Écritures des heures de départ, sérialisées : chaque déplacement enchaîne l'enregistrement
    // à la suite du précédent, sinon deux écritures concurrentes sur la même connexion EF Core
    // peuvent se chevaucher.
    private Task _ecritures = Task.CompletedTask;
    /// <summary>
    /// Guards the read and reassignment of _ecritures, so two callers cannot both chain onto the
    /// same previous task and drop a link.
    /// </summary>
    private readonly object _verrouEcritures = new();

    public HeuresDepartViewModel(
        IEngagementRepository engagements, ICourseRepository courses,
        IListeEngagesReport liste, IReferenceRepository references, IPenduleXlsxExport pendule,
        IDialogService dialogs, AppSession session)
    { _engagements = engagements; _courses = courses; _references = references;
        _pendule = pendule; _liste = liste; _dialogs = dialogs; _session = session; }

    [ObservableProperty] private LigneDepart? _selection;
    [ObservableProperty] private string _courseNom = string.Empty;
    [ObservableProperty] private string _message = string.Empty;

    [ObservableProperty] private string _premierDepart = "09:00:00";
    [ObservableProperty] private string _intervalle = "00:01:00";
    [ObservableProperty] private int _nombreDerniers;
    [ObservableProperty] private string _ecartDerniers = "00:02:00";

    /// <summary>
    /// Each parameter edit recalculates and saves at once, as soon as the typed text parses.
    /// </summary>
    partial void OnPremierDepartChanged(string value) => Recalculer();
    partial void OnIntervalleChanged(string value) => Recalculer();
    partial void OnNombreDerniersChanged(int value) => Recalculer();
    partial void OnEcartDerniersChanged(string value) => Recalculer();

    public async Task LoadAsync()
    {
        // The name is shown and old rows are cleared even when no course is open, so a previous
        // course's riders never linger.
        CourseNom = _session.ActiveCourseNom;
        Lignes.Clear();
        if (_session.ActiveCourseId <= 0)
        {
            return;
        }
        var engages = await _engagements.GetByCourseAsync(_session.ActiveCourseId);
        // Rows without a time sort last via TimeSpan.MaxValue, and ties go by bib; e.g. bib 5 at
        // 09:01, bib 2 untimed, bib 8 at 09:00 gives 8, 5, 2.
        foreach (var g in engages.OrderBy(e => e.HeureDepart ?? TimeSpan.MaxValue).ThenBy(e => e.Dossard))
        {
            Lignes.Add(new LigneDepart
            {
                EngagementId = g.Id, Dossard = g.Dossard,
                Nom = g.Licencie?.Nom ?? string.Empty, Prenom = g.Licencie?.Prenom ?? string.Empty,
                Club = g.Licencie?.Club?.Nom ?? string.Empty, Categorie = g.Categorie, Serie = g.Serie,
                HeureDepart = g.HeureDepart
            });
        }
        // Le premier départ reflète les heures existantes ; le recalcul est suspendu.
        _chargement = true;
        // Because of the sort, this is the earliest timed row; if no row has a time, PremierDepart
        // keeps its current value.
        var premier = Lignes.FirstOrDefault(l => l.HeureDepart != null);
        if (premier?.HeureDepart is { } d)
        {
            PremierDepart = d.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
        }
        _chargement = false;
        Message = $"{Lignes.Count} coureur(s).";
    }

    // Recalcul immédiat dès qu'une valeur est saisie.
    private void Recalculer()
    {
        if (_chargement || Lignes.Count == 0)
        {
            return;
        }
        // An unparseable first start or a zero or negative interval leaves existing times
        // untouched, so half-typed input such as "09:0" does nothing.
        if (!TryTemps(PremierDepart, out var premier))
        {
            return;
        }
        if (!TryTemps(Intervalle, out var intervalle) || intervalle <= TimeSpan.Zero)
        {
            return;
        }
        // L'écart des derniers n'est lu qu'au recalcul : vide ou invalide -> 0.
        TryTemps(EcartDerniers, out var ecart);
        Appliquer(premier, intervalle, ecart);
    }

    private void Appliquer(TimeSpan premier, TimeSpan intervalle, TimeSpan ecart)
    {
        // Attribuer yields one time per row in the current order, and row i gets heures[i]; the
        // message then quotes the first and last slots.
        var heures = HeuresDepart.Attribuer(Lignes.Count, premier, intervalle, NombreDerniers, ecart);
        for (var i = 0; i < Lignes.Count; i++)
        {
            Lignes[i].HeureDepart = heures[i];
        }
        Message = $"{Lignes.Count} départ(s) de {heures[0]:hh\\:mm\\:ss} à {heures[^1]:hh\\:mm\\:ss}.";
        Enregistrer();
    }

    [RelayCommand] private async Task ImprimerAsync()
    {
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course.";
            return;
        }
        if (Lignes.Count == 0)
        {
            Message = "Aucun coureur à imprimer.";
            return;
        }
        try
        {
            var course = await _courses.GetAsync(_session.ActiveCourseId);
            if (course is null)
            {
                Message = "Course introuvable.";
                return;
            }
            var categories = await _references.GetCategoriesAsync();
            var series = await _references.GetSeriesAsync();
            // Maps stored category and series values to their short labels for the report columns.
            var abrev = AbreviationsReference.Construire(categories, series);
            var lignes = Lignes.Select(l => new EngageLigne(
                l.Dossard, l.Nom, l.Prenom, l.Club, abrev.Categorie(l.Categorie), abrev.Serie(l.Serie),
                l.HeureAffichee)).ToList();
            var entete = new EnTeteClassement(
                course.Nom, course.Lieu, course.Date, course.CodeEpreuve,
                LibelleDiscipline(course.Type), course.ClubOrganisateur?.Nom);
            // Any failure in loading references or generating the document ends up in Message
            // rather than propagating.
            var doc = _liste.Generer(entete, lignes, course.EnteteImage, "HEURES DE DÉPART");
            _dialogs.AfficherApercu(
                "Heures de départ",
                doc,
                $"heures-depart-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
            Message = $"{lignes.Count} départ(s) à imprimer.";
        }
        catch (Exception e)
        { Message = "Échec de l'édition : " + e.Message; }
    }

    [RelayCommand] private async Task ExporterPenduleAsync()
    {
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course.";
            return;
        }
        if (Lignes.Count == 0)
        {
            Message = "Aucun coureur à exporter.";
            return;
        }
        // Chaque coureur doit avoir une heure avant l'export.
        var manquants = Lignes.Where(l => l.HeureDepart is null).Select(l => l.Dossard).ToList();
        // The message lists at most ten bibs and adds an ellipsis beyond that; e.g. twelve untimed
        // riders show the first ten bibs followed by "…".
        if (manquants.Count > 0)
        {
            Message = $"Export impossible : {manquants.Count} coureur(s) sans heure de départ " +
                      $"(dossard(s) {string.Join(", ", manquants.Take(10))}" +
                      $"{(manquants.Count > 10 ? "…" : "")}). Renseignez le premier départ et l'intervalle.";
            return;
        }
        var course = await _courses.GetAsync(_session.ActiveCourseId);
        if (course is null)
        {
            Message = "Course introuvable.";
            return;
        }
        var dialog = new SaveFileDialog
        {
            Title = "Exporter pour Pendule départ",
            Filter = "Classeur Excel (*.xlsx)|*.xlsx",
            DefaultExt = ".xlsx",
            AddExtension = true,
            FileName = $"pendule-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}"
        };
        // Cancelling or closing the dialog returns false or null, and the export is dropped
        // without a message.
        if (dialog.ShowDialog() != true)
        {
            return;
        }
        // Relies on the missing-time check above for the non-null Value; a blank club is written
        // as null.
        var departs = Lignes.Select(l => new DepartPendule(
            l.HeureDepart!.Value, l.Dossard, l.NomComplet,
            string.IsNullOrWhiteSpace(l.Club) ? null : l.Club)).ToList();
        try
        {
            _pendule.Ecrire(dialog.FileName, departs);
        }
        catch (Exception e)
        {
            Message = "Export impossible : " + e.Message;
            return;
        }
        Message = $"{departs.Count} départ(s) exporté(s) pour Pendule : {dialog.FileName}";
    }

    /// <summary>
    /// Unlisted enum values fall back to the enum member name.
    /// </summary>
    private static string LibelleDiscipline(TypeCourse type) => type switch
    {
        TypeCourse.Route => "Route",
        TypeCourse.CycloCross => "Cyclo-cross",
        TypeCourse.VTT => "VTT",
        _ => type.ToString()
    };

    /// <summary>
    /// Clears every time in memory and saves null for each entry; the parameters are not touched,
    /// so no recalculation follows.
    /// </summary>
    [RelayCommand] private void Raz()
    {
        foreach (var l in Lignes)
        {
            l.HeureDepart = null;
        }
        Message = "Heures de départ effacées.";
        Enregistrer();
    }

    /// <summary>
    /// Monter and Descendre swap with the neighbour, while ToutEnHaut and ToutEnBas shift everyone
    /// in between.
    /// </summary>
    [RelayCommand] private void Monter() => Deplacer(-1);
    [RelayCommand] private void Descendre() => Deplacer(+1);
    [RelayCommand] private void ToutEnHaut() => DeplacerVers(0);
    [RelayCommand] private void ToutEnBas() => DeplacerVers(Lignes.Count - 1);

    // Panel FFC "départ sur le premier dossard" = liste inversée : les coureurs gardent les
    // heures, ce sont les dossards qui permutent. Réciprocité garantie (inverser deux fois
    // revient à l'ordre initial).
    [RelayCommand]
    private void Inverser()
    {
        if (Lignes.Count < 2)
        {
            return;
        }
        // Times are captured by position before reversing and reassigned by position, so slots
        // keep their times and riders trade them; e.g. A 09:00, B 09:01, C 09:02 becomes C 09:00,
        // B 09:01, A 09:02.
        var heures = Lignes.Select(l => l.HeureDepart).ToList();
        // ToList materialises the reversed sequence before Clear; a deferred Reverse would
        // otherwise enumerate an already emptied collection.
        var inverse = Lignes.Reverse().ToList();
        Lignes.Clear();
        foreach (var l in inverse)
        {
            Lignes.Add(l);
        }
        for (var i = 0; i < Lignes.Count; i++)
        {
            Lignes[i].HeureDepart = heures[i];
        }
        Message = $"Ordre inversé : le dossard {Lignes[0].Dossard} part désormais le premier.";
        Enregistrer();
    }

    private void Enregistrer()
    {
        if (_session.ActiveCourseId <= 0)
        {
            return;
        }
        // A snapshot is taken now, so the queued write saves the state at this moment and is
        // unaffected by later moves; duplicate EngagementId values would make ToDictionary throw.
        var heures = Lignes.ToDictionary(l => l.EngagementId, l => l.HeureDepart);
        // Captured so that a course switch before the queued write runs still saves to the
        // original course.
        var courseId = _session.ActiveCourseId;
        // Unwrap makes _ecritures the inner save task rather than the outer delegate task that
        // completes at its first await, so the next write really waits for this save to finish.
        lock (_verrouEcritures)
        {
            // Sérialisé : chaque déplacement enchaîne après l'écriture précédente (plusieurs
            // déplacements enregistrent en rafale).
            _ecritures = _ecritures.ContinueWith(
                    async _ =>
                    {
                        // Errors are caught inside the chain and sent to the UI thread, because
                        // this code runs on the thread pool after ConfigureAwait(false).
                        try
                        { await _engagements.EnregistrerHeuresDepartAsync(courseId, heures).ConfigureAwait(false); }
                        catch (Exception e)
                        { RunOnUi(() => Message = "Enregistrement impossible : " + e.Message); }
                    },
                    TaskScheduler.Default)
                .Unwrap();
        }
    }

    private static void RunOnUi(Action action)
    {
        // With no WPF application the action runs inline; on the UI thread it runs directly;
        // otherwise it is queued with BeginInvoke.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(action);
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Times are swapped by index before the row moves, so the rider lands in the target slot with
    /// its time; e.g. A 09:00, B 09:01, then Descendre on A gives B 09:00, A 09:01.
    /// </summary>
    private void Deplacer(int sens)
    {
        if (Selection is not { } ligne)
        {
            Message = "Sélectionnez un coureur.";
            return;
        }
        var index = Lignes.IndexOf(ligne);
        var cible = index + sens;
        // IndexOf returns -1 when the selection is no longer in the list, and moves past either
        // end are ignored.
        if (index < 0 || cible < 0 || cible >= Lignes.Count)
        {
            return;
        }
        // Le coureur prend la place (et l'heure) visée, l'autre hérite de l'heure libérée.
        EchangerHeures(index, cible);
        Lignes.Move(index, cible);
        Selection = ligne;
        Message = $"Dossard {ligne.Dossard} : départ à {ligne.HeureAffichee}.";
        Enregistrer();
    }

    // Monter/descendre directement en tête ou en queue : le coureur prend l'heure de départ
    // de la place visée et tout le monde glisse d'un rang.
    private void DeplacerVers(int cible)
    {
        if (Selection is not { } ligne)
        {
            Message = "Sélectionnez un coureur.";
            return;
        }
        var index = Lignes.IndexOf(ligne);
        if (index < 0 || cible < 0 || cible >= Lignes.Count || index == cible)
        {
            return;
        }
        // After the move, reassigning the captured times by position makes everyone in between
        // shift one rank; e.g. A 09:00, B 09:01, C 09:02, then ToutEnHaut on C gives C 09:00, A
        // 09:01, B 09:02.
        var heures = Lignes.Select(l => l.HeureDepart).ToList();
        Lignes.Move(index, cible);
        for (var i = 0; i < Lignes.Count; i++)
        {
            Lignes[i].HeureDepart = heures[i];
        }
        Selection = ligne;
        Message = $"Dossard {ligne.Dossard} : départ à {ligne.HeureAffichee}.";
        Enregistrer();
    }

    private void EchangerHeures(int a, int b)
    {
        (Lignes[a].HeureDepart, Lignes[b].HeureDepart) = (Lignes[b].HeureDepart, Lignes[a].HeureDepart);
    }

    /// <summary>
    /// The first matching format wins and hours stop at 23; "9:05:00" matches h:mm:ss, "05:30"
    /// parses as mm:ss, meaning five minutes thirty, and null becomes empty and fails.
    /// </summary>
    private static bool TryTemps(string texte, out TimeSpan valeur) =>
        TimeSpan.TryParseExact(texte?.Trim() ?? string.Empty, ["hh\\:mm\\:ss", "h\\:mm\\:ss", "mm\\:ss"],
            CultureInfo.InvariantCulture, out valeur);
}

/*
 * Runs individual time-trial finish entry for the session's active course: it keeps a list of
 * riders still to be placed and one tab per lap (intermediates first, the finish last), and takes
 * each passage from keyboard entry or from a chrono tag pulse. LoadAsync rebuilds both collections
 * from the repositories. Every write command (passage, status declaration, start-time edit,
 * cancellation) persists first and then calls LoadAsync, so what is shown always comes from stored
 * data. A passage on the last lap stores a Classe result whose time is passage minus start, and
 * then all ranks are renumbered by time. Chrono pulses are marshalled to the UI thread, queued,
 * and copied into the time field only when that field is empty.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using DrareTo.Application.Classements;
using DrareTo.Application.Courses;
using DrareTo.Application.Depart;
using DrareTo.Application.Engagements;
using DrareTo.Application.Parametres;
using DrareTo.Application.Passages;
using DrareTo.Application.Reporting;
using DrareTo.App.Hosting;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using DrareTo.Timing.Chrono;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Arrivées CLM — classement individuel d'un contre-la-montre. La liste des coureurs
/// « restant à classer » reste visible ; la saisie se fait au clavier (dossard, numéro de
/// passage, heure) ou par impulsion du chrono.
/// </summary>
public partial class ArriveeClmViewModel : ObservableObject, IPassageClmSink, IAsyncLoad
{
    private readonly ICourseRepository _courses;
    private readonly IEngagementRepository _engagements;
    private readonly IPassageRepository _passages;
    private readonly IResultatEtapeRepository _resultats;
    private readonly IChronoTag _chrono;
    private readonly AppSession _session;
    private readonly IClassementXlsxExport _xlsx;
    private readonly IParametresRepository _parametres;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Lap number of the tab last shown. It survives the clearing of Onglets in LoadAsync, so the
    /// same tab is selected again after a reload. Before any selection it is 0, which matches no
    /// tab, so the finish tab is used.
    /// </summary>
    private int _tourAffiche;
    /// <summary>
    /// Always at least 1. The last lap is the finish, and each lower lap becomes an intermediate
    /// tab.
    /// </summary>
    public int NombreDeTours { get; private set; } = 1;

    /// <summary>Restant à classer : engagés sans résultat (non sortis), ordre des heures de départ puis des dossards.</summary>
    public ObservableCollection<ClmEnCourse> EnCourse { get; } = new();

    /// <summary>
    /// Row selected in the list of riders still to be placed; status declarations and the
    /// start-time edit act on it.
    /// </summary>
    [ObservableProperty] private ClmEnCourse? _selection;
    [ObservableProperty] private string _titreEnCourse = "Restant à classer";

    /// <summary>Onglet affiché (arrivée ou intermédiaire), retrouvé au rechargement.</summary>
    [ObservableProperty] private OngletTour? _ongletSelectionne;

    /// <summary>Un coureur ré-apparaît dans les onglets de ses tours faits : chaque onglet
    /// porte le rang propre à ce tour.</summary>
    public ObservableCollection<OngletTour> Onglets { get; } = new();

    /// <summary>
    /// Each change runs OnDossardSaisiChanged, which fills the rider label and proposes the next
    /// lap number.
    /// </summary>
    [ObservableProperty] private string _dossardSaisi = string.Empty;
    [ObservableProperty] private string _numeroPassage = "1";
    /// <summary>
    /// Goes through the input mask on every change. Pulses wait in _impulsions until this field is
    /// blank.
    /// </summary>
    [ObservableProperty] private string _heurePassage = string.Empty;
    [ObservableProperty] private string _courseNom = string.Empty;
    [ObservableProperty] private string _coureurSaisi = string.Empty;
    /// <summary>
    /// Copied from the parameters on each load. If it is off while a chrono is connected, the load
    /// disconnects it.
    /// </summary>
    [ObservableProperty] private bool _chronoTagActif = true;
    /// <summary>Impulsions reçues pendant que la zone d'heure contient un texte : la première
    /// patiente ici, la suivante s'affiche dès qu'on efface.</summary>
    private readonly System.Collections.Generic.Queue<ImpulsionTag> _impulsions = new();
    /// <summary>
    /// Mirror of the queue length for binding; only AfficherProchaineImpulsion and the disconnect
    /// branch update it.
    /// </summary>
    [ObservableProperty] private int _impulsionsEnAttente;
    [ObservableProperty] private bool _aDesImpulsionsEnAttente;

    /// <summary>
    /// Host passed to ConnecterAsync together with the chrono's default port.
    /// </summary>
    [ObservableProperty] private string _adresseChrono = "192.168.0.20";
    [ObservableProperty] private string _etatChrono = "Chrono non connecté";
    [ObservableProperty] private string _texteBoutonChrono = "Connecter chrono";
    [ObservableProperty] private bool _chronoConnecte;
    [ObservableProperty] private string _message = string.Empty;

    /// <summary>Demande de placer le curseur dans la saisie du dossard (code-behind).</summary>
    public event EventHandler? FocusDossardDemande;

    /// <summary>
    /// The chrono events are subscribed here once. Their handlers go through RunOnUi, so the queue
    /// and the bound properties are only touched on the dispatcher thread when an application is
    /// running.
    /// </summary>
    public ArriveeClmViewModel(ICourseRepository courses, IEngagementRepository engagements, IPassageRepository passages,
        IResultatEtapeRepository resultats, IChronoTag chrono, AppSession session, IClassementXlsxExport xlsx,
        IParametresRepository parametres, IDialogService dialogs)
    {
        _parametres = parametres;
        _xlsx = xlsx;
        _dialogs = dialogs;
        _courses = courses;
        _engagements = engagements;
        _passages = passages;
        _resultats = resultats;
        _chrono = chrono;
        _session = session;

        _chrono.ImpulsionRecue += (_, impulsion) => RunOnUi(() => Empiler(impulsion));
        // The chrono's state text is shown both in the chrono status and in the general message
        // bar.
        _chrono.EtatChange += (_, etat) => RunOnUi(() =>
        {
            EtatChrono = etat;
            Message = etat;
        });
    }

    /// <summary>Impulsion du tag : on l'empile, puis elle s'affiche dans la zone d'heure dès qu'elle est libre.</summary>
    private void Empiler(ImpulsionTag impulsion)
    {
        // Enqueuing always comes first; the next call then either shows this pulse at once or
        // leaves it waiting. For example, if the field holds 10:02:03.450 and two pulses arrive,
        // both wait with a count of 2, and clearing the field brings up the first one.
        _impulsions.Enqueue(impulsion);
        Message = $"Chrono — entrée {impulsion.Entree} à {HeurePrecise.Formater(impulsion.Heure)}.";
        AfficherProchaineImpulsion();
    }

    /// <summary>Passe à l'impulsion suivante dès que la zone d'heure est vide. Une saisie au
    /// clavier qui contient déjà du texte n'est jamais effacée.</summary>
    private void AfficherProchaineImpulsion()
    {
        // Whitespace counts as empty. A pulse is dequeued only when it can be shown, so no pulse
        // is lost while the judge is typing.
        if (string.IsNullOrWhiteSpace(HeurePassage) && _impulsions.TryDequeue(out var impulsion))
            HeurePassage = HeurePrecise.Formater(impulsion.Heure);
        // The counters are refreshed even when nothing was dequeued, so they also follow the
        // pulses that are waiting.
        ImpulsionsEnAttente = _impulsions.Count;
        ADesImpulsionsEnAttente = ImpulsionsEnAttente > 0;
    }
    [RelayCommand]
    private async Task ConnecterChronoAsync()
    {
        // The button toggles. When connected, it disconnects and drops the waiting pulses; they
        // are not kept for the next connection.
        if (ChronoConnecte)
        {
            await _chrono.DeconnecterAsync();
            _impulsions.Clear();
            ImpulsionsEnAttente = 0;
            ADesImpulsionsEnAttente = false;
            ChronoConnecte = false;
            EtatChrono = "Chrono non connecté";
            TexteBoutonChrono = "Connecter chrono";
            return;
        }

        // The interim state is shown before the await. The chrono's EtatChange handler may
        // overwrite it while connecting.
        EtatChrono = "Connexion…";
        // The second argument (ChronoTag.PortParDefaut) is passed with the address to ConnecterAsync;
        // the result decides both the button text and the state.
        ChronoConnecte = await _chrono.ConnecterAsync(AdresseChrono, ChronoTag.PortParDefaut);
        TexteBoutonChrono = ChronoConnecte ? "Déconnecter" : "Connecter chrono";
        // On failure, the state is forced back to the idle text whatever EtatChange reported last.
        if (!ChronoConnecte)
            EtatChrono = "Chrono non connecté";
    }

    /// <summary>
    /// Runs the action inline when there is no application or when the caller is already on the
    /// dispatcher thread. Otherwise BeginInvoke queues it, and the caller returns without waiting.
    /// </summary>
    private static void RunOnUi(Action action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is not null && !dispatcher.CheckAccess())
            dispatcher.BeginInvoke(action);
        else
            action();
    }

    public async Task LoadAsync()
    {
        CourseNom = _session.ActiveCourseNom;
        var parametres = await _parametres.GetAsync();
        ChronoTagActif = parametres.ChronoTagActif;
        if (!ChronoTagActif && ChronoConnecte)
            await ConnecterChronoAsync();

        // Both collections are cleared before the course check, so with no active course the
        // screen stays empty.
        EnCourse.Clear();
        Onglets.Clear();
        if (_session.ActiveCourseId <= 0)
            return;

        var course = await _courses.GetAsync(_session.ActiveCourseId);
        // A missing course or a lap count of 0 or less gives a single lap, and the tabs then show
        // only the finish.
        NombreDeTours = Math.Max(1, course?.NombreDeToursClm ?? 1);
        var distances = course is null ? DistancesClm.Aucune : DistancesClm.Construire(course);
        var engages = await _engagements.GetByCourseAsync(_session.ActiveCourseId);
        var passages = await _passages.GetByCourseAsync(_session.ActiveCourseId);
        var resultatsBruts = await _resultats.GetByCourseAsync(_session.ActiveCourseId);
        // Counts every passage per engagement, on any lap and manual or not. The count becomes the
        // laps done: two stored passages give PassagesFaits = 2.
        var cumuls = passages.Where(p => p.EngagementId is not null)
            .GroupBy(p => p.EngagementId!.Value)
            .ToDictionary(g => g.Key, g => g.Count());
        // Classés (au temps) ; les autres statuts sont hors classement.
        var classes = resultatsBruts.Where(r => r.Statut == StatutCoureur.Classe).ToList();
        // The default status means no result yet, so those rows are left out. Out-of-ranking rows
        // are sorted by status order, then by bib.
        var horsClassement = resultatsBruts.Where(r => r.Statut != StatutCoureur.Classe && r.Statut != default)
            .OrderBy(r => MoteurClassement.OrdreStatut(r.Statut)).ThenBy(r => r.Engagement.Dossard).ToList();
        // Any engagement that has a classed or an out-of-ranking result leaves the list of riders
        // still to be placed.
        var sortisEngagements = classes.Select(r => r.EngagementId)
            .Concat(horsClassement.Select(r => r.EngagementId)).ToHashSet();
        // Riders without a start time sort after all the others, because a missing start counts as
        // TimeSpan.MaxValue.
        foreach (var e in engages.Where(e => !sortisEngagements.Contains(e.Id)).OrderBy(e => e.HeureDepart ?? TimeSpan.MaxValue).ThenBy(e => e.Dossard))
        {
            EnCourse.Add(new ClmEnCourse(
                e.Id,
                e.Dossard,
                $"{e.Licencie?.Nom} {e.Licencie?.Prenom}".Trim(),
                e.Licencie?.Club?.Nom ?? string.Empty,
                e.HeureDepart,
                cumuls.TryGetValue(e.Id, out var n) ? n : 0,
                NombreDeTours));
        }

        TitreEnCourse = $"Restant à classer ({EnCourse.Count})";

        // Engagement lookup by id for the intermediate tabs; ToDictionary throws if an id appears
        // twice.
        var parEngagement = engages.ToDictionary(e => e.Id);

        // Onglets : intermédiaires puis arrivée ; chaque coureur ressurgit dans l'onglet de
        // chaque tour pointé. À l'arrivée, les CLASSÉS puis les hors classement.
        for (var tour = 1; tour <= NombreDeTours; tour++)
        {
            // The lap equal to NombreDeTours becomes the finish tab, with the "back in the race"
            // label; lower laps become "Inter n".
            var onglet = new OngletTour
            {
                Tour = tour,
                Titre = tour == NombreDeTours ? "Arrivée" : $"Inter {tour}",
                EstArrivee = tour == NombreDeTours,
                LibelleAnnulation = tour == NombreDeTours ? "Remettre en course ↩" : "Annuler le pointage ↩",
            };
            if (tour == NombreDeTours)
            {
                // Rows are ordered by the stored scratch rank, with a missing rank placed last and
                // ties broken by time.
                var classesArrivee = classes.OrderBy(r => r.RangScratch ?? int.MaxValue)
                    .ThenBy(r => r.Temps).ToList();
                // The gap is measured from the best time. Every Classe result must carry a Temps
                // here. With a best time of 24:40 and a time of 25:10, the gap is 30 s.
                var premier = classesArrivee.Count > 0 ? classesArrivee.Min(r => r.Temps!.Value) : TimeSpan.Zero;
                foreach (var r in classesArrivee)
                    onglet.Lignes.Add(new ClmClasse(r.RangScratch.GetValueOrDefault().ToString(CultureInfo.InvariantCulture),
                        r.Engagement.Dossard, $"{r.Engagement.Licencie?.Nom} {r.Engagement.Licencie?.Prenom}".Trim(),
                        r.Engagement.Licencie?.Club?.Nom ?? string.Empty, Duree(r.Temps!.Value),
                        HeurePrecise.FormaterEcart(r.Temps.Value - premier),
                        VitesseMoyenne.Formater(VitesseMoyenne.KmH(distances.Totale(r.Engagement.Categorie, r.Engagement.Serie), r.Temps.Value))));
                // Out-of-ranking rows show the status code in the rank column, and their time, gap
                // and speed columns are empty.
                foreach (var r in horsClassement)
                    onglet.Lignes.Add(new ClmClasse(MoteurClassement.CodeStatut(r.Statut), r.Engagement.Dossard,
                        $"{r.Engagement.Licencie?.Nom} {r.Engagement.Licencie?.Prenom}".Trim(),
                        r.Engagement.Licencie?.Club?.Nom ?? string.Empty, string.Empty, "", ""));
            }
            else
            {
                // Only manual passages of this lap with a known engagement are used; each time is
                // the passage minus that rider's start. Riders who were already classed or
                // declared still appear here.
                var passes = passages.Where(p => p.NumeroTour == tour && p.Manuel && p.EngagementId is not null)
                    .Select(p => (p, Eng: parEngagement.GetValueOrDefault(p.EngagementId!.Value)))
                    .Where(x => x.Eng is not null)
                    .Select(x => (Eng: x.Eng!, Temps: x.p.TempsPassage - x.Eng!.HeureDepart!.Value))
                    .OrderBy(x => x.Temps)
                    .ToList();
                // The rank is the position in time order, from 1, computed for display only and
                // never stored. The gap is measured from passes[0], the fastest of the lap.
                for (var i = 0; i < passes.Count; i++)
                {
                    var (eng, temps) = passes[i];
                    onglet.Lignes.Add(new ClmClasse((i + 1).ToString(CultureInfo.InvariantCulture),
                        eng.Dossard, $"{eng.Licencie?.Nom} {eng.Licencie?.Prenom}".Trim(),
                        eng.Licencie?.Club?.Nom ?? string.Empty, Duree(temps), HeurePrecise.FormaterEcart(temps - passes[0].Temps),
                        VitesseMoyenne.Formater(VitesseMoyenne.KmH(distances.AuTour(tour, eng.Categorie, eng.Serie), temps))));
                }
            }
            Onglets.Add(onglet);
        }
        // Onglet retrouvé du choix : un clic sur « Arrivées » au menu laisse l'onglet affiché.
        OngletSelectionne = Onglets.FirstOrDefault(o => o.Tour == _tourAffiche) ?? Onglets.LastOrDefault();
        // Keeps the remembered lap in line with the tab actually chosen, or 0 when there is no
        // tab.
        _tourAffiche = OngletSelectionne?.Tour ?? 0;

        Message = $"{EnCourse.Count} en course · {classes.Count} classé(s)" +
                  (horsClassement.Count > 0 ? $" · {horsClassement.Count} hors classement" : string.Empty) +
                  $" · {NombreDeTours} tour(s).";
    }

    /// <summary>Dossard saisi → nom, club et progression du coureur (pour saisie sans erreur).</summary>
    partial void OnDossardSaisiChanged(string value)
    {
        // Only riders still to be placed are found. An unparsable, unknown or already classed bib
        // clears the label and sets the lap back to 1.
        if (!int.TryParse(value?.Trim(), out var dossard) || Trouver(dossard) is not { } c)
        {
            CoureurSaisi = string.Empty;
            NumeroPassage = "1";
            return;
        }
        // The trim removes the leading or trailing separator when the name or the club is empty.
        CoureurSaisi = $"{c.NomComplet} · {c.Club}".Trim(' ', '·');
        // Proposes the lap after the last one done, capped at the finish. With 3 laps, 2 passages
        // give 3, and 3 passages still give 3.
        NumeroPassage = Math.Min(c.PassagesFaits + 1, NombreDeTours).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Heure saisie à la main : remise au format par le masque de saisie.</summary>
    partial void OnHeurePassageChanged(string value)
    {
        // Writing the masked text back runs this handler again, and that second pass finds the
        // text unchanged. A cleared field pulls in the next waiting pulse.
        var masquee = HeurePrecise.Masquer(value);
        if (masquee != value)
            HeurePassage = masquee;
        else if (string.IsNullOrWhiteSpace(value) && _impulsions.Count > 0)
            AfficherProchaineImpulsion();
    }

    /// <summary>
    /// Mémorise le tour de l'onglet affiché.
    /// </summary>
    partial void OnOngletSelectionneChanged(OngletTour? value) { if (value is not null) _tourAffiche = value.Tour; }

    [RelayCommand]
    private async Task ModifierHeureDepartAsync()
    {
        // Cancelling the dialog returns null. The focus still goes back to the bib entry.
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        if (Selection is not { } coureur)
        {
            Message = "Sélectionnez un coureur restant à classer.";
            return;
        }
        var heure = _dialogs.EditerHeureDepart($"Dossard {coureur.Dossard} · {coureur.NomComplet}".Trim(' ', '·'), coureur.HeureDepart);
        if (heure is null) { FocusDossardDemande?.Invoke(this, EventArgs.Empty); return; }
        // The write happens only when the time changed. The row captured before the reload still
        // holds the old time, which the message quotes.
        if (heure != coureur.HeureDepart)
        {
            await _engagements.EnregistrerHeuresDepartAsync(_session.ActiveCourseId, new Dictionary<int, TimeSpan?> { [coureur.EngagementId] = heure });
            await LoadAsync();
            Message = $"Dossard {coureur.Dossard} : départ à {heure.Value:hh\\:mm\\:ss}" +
                      (coureur.HeureDepart is null ? "." : $" (au lieu de {coureur.HeureAffichee}).");
        }
        FocusDossardDemande?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private Task AbandonAsync() => DeclarerAsync(StatutCoureur.Abandon, "abandon");

    [RelayCommand]
    private Task HorsCourseAsync() => DeclarerAsync(StatutCoureur.HorsCourse, "hors course");

    [RelayCommand]
    private Task HorsDelaiAsync() => DeclarerAsync(StatutCoureur.HorsDelais, "hors délai");

    /// <summary>Annuler le pointage du tour d'un coureur sélectionné DANS son onglet (les
    /// temps enregistrés deviennent modifiables : on pointe à nouveau ce tour).</summary>
    [RelayCommand]
    private async Task AnnulerPointageAsync(OngletTour? onglet)
    {
        if (onglet is null) return;
        // Each tab keeps its own selection, so the cancellation acts on the row chosen in that
        // grid.
        var ligne = onglet.Selection;
        if (ligne is null)
        {
            Message = $"Sélectionnez une ligne de l'onglet {onglet.Titre}.";
            return;
        }
        var engages = await _engagements.GetByCourseAsync(_session.ActiveCourseId);
        // The bib is looked up among all the course's engagements, because a classed rider is no
        // longer in EnCourse.
        if (engages.FirstOrDefault(e => e.Dossard == ligne.Dossard) is not { } engage)
        {
            Message = $"Dossard {ligne.Dossard} introuvable.";
            return;
        }
        // The result is always deleted, so even cancelling an intermediate lap takes a classed
        // rider back into EnCourse. The passage deletion starts at the tab's lap, and the number
        // of passages removed is reported.
        await _resultats.DeleteAsync(_session.ActiveCourseId, engage.Id);
        var effaces = await _passages.SupprimerPassagesDepuisTourAsync(_session.ActiveCourseId, engage.Id, onglet.Tour);
        // Other views are notified before the reload.
        _session.NotifierResultats(_session.ActiveCourseId);
        await LoadAsync();
        Message = onglet.Tour == NombreDeTours
            ? $"Dossard {ligne.Dossard} remis en course."
            : $"Dossard {ligne.Dossard} : pointage annulé à partir de {onglet.Titre} ({effaces} passage(s)).";
    }

    /// <summary>Déclare le coureur Abandon / Hors course / Hors délai (sans temps).</summary>
    private async Task DeclarerAsync(StatutCoureur statut, string libelle)
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        if (Selection is not { } coureur)
        {
            Message = "Sélectionnez un coureur restant à classer.";
            return;
        }
        // A status with no time and zero values. On reload the rider leaves EnCourse and appears
        // among the out-of-ranking rows of the finish tab. No renumbering is done, because only
        // timed results are ranked.
        await _resultats.UpsertAsync(_session.ActiveCourseId, coureur.EngagementId, statut, null, null, 0, 0);
        _session.NotifierResultats(_session.ActiveCourseId);
        await LoadAsync();
        Message = $"Dossard {coureur.Dossard} déclaré {libelle}.";
    }

    [RelayCommand]
    private async Task ValiderPassageAsync()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        // Checks run in order: course, bib, a positive lap number, then the time in the
        // HH:MM:SS.CCC form. The first failure stops here with its message.
        if (!int.TryParse(DossardSaisi?.Trim(), out var dossard)) { Message = "Dossard invalide."; return; }
        if (!int.TryParse(NumeroPassage?.Trim(), out var numero) || numero <= 0) { Message = "Numéro de passage invalide."; return; }
        if (!HeurePrecise.TryAnalyser(HeurePassage, out var heure)) { Message = "Heure de passage invalide (HH:MM:SS.CCC)."; return; }

        var (ok, message) = await EnregistrerPassageAsync(dossard, numero, heure);
        Message = message;
        // On a refusal, bib, lap and time stay as typed so the judge can correct them.
        if (!ok)
            return; // saisie conservée telle quelle (heure, numéro) : le juge corrige, rien n'est perdu

        // Clearing the bib sets the lap back to 1 through its handler. Clearing the time may
        // already pull the next pulse in; the explicit call that follows also refreshes the
        // counters.
        DossardSaisi = string.Empty;
        HeurePassage = string.Empty;
        CoureurSaisi = string.Empty;
        // Impulsion suivante dès l'enregistrement réussi : le poste reste fluide.
        AfficherProchaineImpulsion();
        FocusDossardDemande?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Coureur restant à classer identifié par son dossard (null s'il n'est pas dans la liste).</summary>
    public ClmEnCourse? Trouver(int dossard) => EnCourse.FirstOrDefault(c => c.Dossard == dossard);

    /// <summary>Enregistre le passage au tour donné à l'heure donnée pour le dossard (validation contextuelle, puis résultat au dernier tour).</summary>
    public async Task<(bool Enregistre, string? Erreur)> EnregistrerPassageAsync(int dossard, int numeroPassage, TimeSpan heure)
    {
        // Only riders still to be placed are accepted, so a classed or declared rider gets no new
        // passage until cancelled.
        if (Trouver(dossard) is not { } coureur)
            return (false, $"Dossard {dossard} inconnu ou déjà classé.");
        if (coureur.HeureDepart is not { } depart)
            return (false, $"Dossard {dossard} : heure de départ non renseignée (Départ ▸ Heures de départ).");
        // A passage equal to the start time is refused as well as an earlier one.
        if (heure <= depart)
            return (false, $"Passage à {HeurePrecise.Formater(heure)} antérieur au départ ({coureur.HeureAffichee}).");

        // Engagements are read again only to get the transponder number. Without one, "D" followed
        // by the bib is used.
        var engages = await _engagements.GetByCourseAsync(_session.ActiveCourseId);
        var engage = engages.FirstOrDefault(e => e.Id == coureur.EngagementId);
        var passage = new Passage
        {
            CourseId = _session.ActiveCourseId,
            EngagementId = coureur.EngagementId,
            NumeroTranspondeur = string.IsNullOrWhiteSpace(engage?.NumeroTranspondeur) ? $"D{dossard}" : engage.NumeroTranspondeur!,
            TempsPassage = heure,
            TempsPassageEnregistre = heure,
            HorodatageReception = DateTime.UtcNow,
            NumeroTour = numeroPassage,
            Boucle = TypeBoucle.Inconnue,
            Manuel = true,
        };
        // A false return from the repository is reported as a duplicate passage at that time.
        if (!await _passages.AddPassageAsync(passage))
            return (false, $"Passage déjà enregistré pour le dossard {dossard} à cette heure.");

        // A lower lap is an intermediate and only needs a reload. A lap equal to or above
        // NombreDeTours is treated as the finish.
        if (numeroPassage < NombreDeTours)
        {
            await LoadAsync();
            return (true, $"Dossard {dossard} : passage {numeroPassage}/{NombreDeTours} enregistré.");
        }

        // The finish time is the passage minus the start: a start at 10:00:00 and a passage at
        // 10:24:40.500 give 24:40.500.
        var temps = heure - depart;
        await _resultats.UpsertAsync(_session.ActiveCourseId, coureur.EngagementId, StatutCoureur.Classe, temps, null, 0, NombreDeTours);
        // Ranks are renumbered before the reload so the finish tab, read next, already shows the
        // new rank ("?" if the row is missing).
        await RenumeroterAuTempsAsync();
        await LoadAsync();
        var rang = Onglets.LastOrDefault()?.Lignes.FirstOrDefault(c => c.Dossard == dossard)?.Rang ?? "?";
        return (true, $"Dossard {dossard} classé {rang}e en {Duree(temps)}.");
    }

    /// <summary>Export du classement CLM (rangs à jour) au format Excel.</summary>
    [RelayCommand]
    private async Task ExporterExcelAsync()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        // The course is read again so the export uses the current lap count and header data.
        var course = await _courses.GetAsync(_session.ActiveCourseId);
        if (course is null) { Message = "Course introuvable."; return; }

        var tours = Math.Max(1, course.NombreDeToursClm);
        var engagesListe = await _engagements.GetByCourseAsync(course.Id);
        var engages = engagesListe.ToDictionary(e => e.Id);
        var passages = await _passages.GetByCourseAsync(course.Id);
        var resultats = await _resultats.GetByCourseAsync(course.Id);

        // Dernière heure de passage par coureur et par tour.
        var tempsPassages = passages.Where(p => p.EngagementId is not null)
            .GroupBy(p => (p.EngagementId!.Value, p.NumeroTour))
            .ToDictionary(g => g.Key, g => g.Max(p => p.TempsPassage));

        // Classés (au temps) triés par rang scratch ; les autres statuts ensuite.
        var classes = resultats.Where(r => r.Statut == StatutCoureur.Classe)
            .OrderBy(r => r.RangScratch ?? int.MaxValue).ThenBy(r => r.Temps).ToList();

        // Temps INTERMÉDIAIRE = temps de passage − heure de départ (mode Excel CLM) ;
        // leur RANG propre (Arr.1/CLM) = position dans l'ordre des temps du tour.
        var tempsInter = new Dictionary<(int Engage, int Tour), TimeSpan>();
        // Intermediate times are built only for classed riders who have a start time. Each one
        // comes from the latest passage of that lap, manual or not, unlike the screen tabs. A
        // start at 10:00:00 and a latest lap-1 passage at 10:08:15 give 8:15.
        foreach (var r in classes)
        {
            if (engages.GetValueOrDefault(r.EngagementId)?.HeureDepart is not { } d)
                continue;
            // Laps 1 to tours−1 only; the finish lap has no intermediate column.
            for (var tour = 1; tour < tours; tour++)
                if (tempsPassages.TryGetValue((r.EngagementId, tour), out var t))
                    tempsInter[(r.EngagementId, tour)] = t - d;
        }
        var rangsInter = new Dictionary<(int Engage, int Tour), int>();
        for (var tour = 1; tour < tours; tour++)
        {
            // Each lap is ranked among the classed riders who have a time on that lap. Equal times
            // still get consecutive ranks in sort order.
            var ordreTour = tempsInter.Where(kv => kv.Key.Tour == tour).OrderBy(kv => kv.Value).ToList();
            for (var i = 0; i < ordreTour.Count; i++)
                rangsInter[ordreTour[i].Key] = i + 1;
        }

        var premier = classes.Count > 0 ? classes.Min(r => r.Temps!.Value) : TimeSpan.Zero;
        var lignes = new List<LigneClassementClmXlsx>(classes.Count);
        // A fallback rank counter for classed rows without a stored scratch rank. It is
        // incremented only for those rows.
        var rangSecours = 0;
        foreach (var r in classes)
        {
            // One entry per intermediate lap, left empty when the rider has no time for it, so
            // every row keeps the same columns.
            var inters = new List<TempsInterXlsx>(tours - 1);
            for (var tour = 1; tour < tours; tour++)
            {
                var cle = (r.EngagementId, tour);
                inters.Add(tempsInter.TryGetValue(cle, out var t)
                    ? new TempsInterXlsx(Duree(t), rangsInter.GetValueOrDefault(cle))
                    : new TempsInterXlsx(string.Empty, null));
            }
            var temps = r.Temps!.Value;
            // The leader's gap is zero and is written empty; any other gap gets a "+" prefix.
            var ecart = temps - premier;
            lignes.Add(LigneXlsx(r.RangScratch?.ToString(CultureInfo.CurrentCulture) ?? (++rangSecours).ToString(CultureInfo.CurrentCulture),
                engages.GetValueOrDefault(r.EngagementId), r.Engagement, inters, Duree(temps),
                ecart > TimeSpan.Zero ? "+" + Duree(ecart) : string.Empty));
        }

        // Hors classement (jamais classés) en fin, mêmes colonnes (vides hors rang).
        var interVides = Enumerable.Range(1, tours - 1).Select(_ => new TempsInterXlsx(string.Empty, null)).ToList();
        // Same status-then-bib order as the finish tab, with empty intermediate columns.
        foreach (var r in resultats.Where(r => r.Statut != StatutCoureur.Classe && r.Statut != default)
                     .OrderBy(r => MoteurClassement.OrdreStatut(r.Statut)).ThenBy(r => r.Engagement.Dossard))
            lignes.Add(LigneXlsx(MoteurClassement.CodeStatut(r.Statut), engages.GetValueOrDefault(r.EngagementId),
                r.Engagement, interVides, string.Empty, string.Empty));

        // The check comes after all the rows are built and before any dialog opens.
        if (lignes.Count == 0) { Message = "Aucun coureur à exporter."; return; }

        var dlg = new SaveFileDialog
        {
            Filter = "Classeur Excel (*.xlsx)|*.xlsx",
            DefaultExt = ".xlsx",
            AddExtension = true,
            FileName = $"classement-clm-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}",
        };
        // Cancelling the file dialog returns silently and leaves the message unchanged.
        if (dlg.ShowDialog() != true) { return; }

        // Any exception from the writer ends up in the message bar, and the success message is
        // skipped.
        try
        {
            var ctx = new EnTeteClassement(course.Nom, course.Lieu, course.Date, course.CodeEpreuve,
                LibelleDiscipline(course.Type), course.ClubOrganisateur?.Nom);
            // Column names Inter 1 to Inter tours−1 match the length of each row's intermediate
            // list.
            var tourNoms = Enumerable.Range(1, tours - 1).Select(i => $"Inter {i}").ToList();
            _xlsx.EcrireClm(dlg.FileName, ctx, lignes, tourNoms);
        }
        catch (Exception ex) { Message = "Export impossible : " + ex.Message; return; }
        Message = $"{lignes.Count} ligne(s) exportée(s) : {dlg.FileName}";
    }

    private static LigneClassementClmXlsx LigneXlsx(string rang, Engagement? engage, Engagement? secours,
        IReadOnlyList<TempsInterXlsx> inters, string temps, string ecart)
    {
        // The engagement read from the repository is preferred; otherwise the result's own
        // engagement is used.
        var e = engage ?? secours!;
        return new LigneClassementClmXlsx(rang, e.Dossard, e.Licencie?.Nom ?? string.Empty,
            e.Licencie?.Prenom ?? string.Empty, e.Licencie?.Club?.Nom ?? string.Empty,
            e.Licencie?.UciId, e.Licencie?.NumeroLicence, e.Categorie, e.Serie, inters, temps, ecart);
    }

    /// <summary>
    /// Known disciplines get a display label, and any other value falls back to its enum name.
    /// </summary>
    private static string LibelleDiscipline(DrareTo.Domain.Enums.TypeCourse type) => type switch
    {
        DrareTo.Domain.Enums.TypeCourse.Route => "Route",
        DrareTo.Domain.Enums.TypeCourse.CycloCross => "Cyclo-cross",
        DrareTo.Domain.Enums.TypeCourse.VTT => "VTT",
        _ => type.ToString(),
    };

    /// <summary>Durée formatée pour le classement CLM.</summary>
    private static string Duree(TimeSpan t) => HeurePrecise.FormaterDuree(t);

    /// <summary>Rang chronométrique : tri des classés par temps CROISSANT, numérotation 1..n
    /// sans trous.</summary>
    private async Task RenumeroterAuTempsAsync()
    {
        // Keeps results with a status other than the default and with a time, in ascending time
        // order, and passes their ids in that order for numbering. Times of 24:40, 25:10 and 23:55
        // are ranked 23:55, 24:40, 25:10.
        var classes = (await _resultats.GetByCourseAsync(_session.ActiveCourseId))
            .Where(r => r.Statut != default && r.Temps is not null)
            .OrderBy(r => r.Temps).Select(r => r.EngagementId).ToList();
        // With no timed result the repository is not called, but the notification is still sent.
        if (classes.Count > 0)
            await _resultats.RenumeroterAsync(_session.ActiveCourseId, classes);
        _session.NotifierResultats(_session.ActiveCourseId);
    }
}

/*
 * Drives the live decoder screen. PreparerAsync loads the active race's entries and its saved
 * passages into rows, then, when the race changes, restarts the processor loop that reads the
 * decoder's passages. Processed passages reach Recenser on the UI thread; non-test ones add a lap
 * through Compter, and every passage is prepended to the recent list, with non-test ones followed
 * by a rerank in Reclasser. Rows live in two dictionaries, one keyed by entry id and one by
 * unknown chip, and Lignes is rebuilt from both on each rerank. Manual passages follow the same
 * Compter and Reclasser path once the store accepts them.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.App.Models;
using DrareTo.Application.Engagements;
using DrareTo.Application.Passages;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using DrareTo.Timing.Service;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Direct du décodeur (transpondeurs) : les passages de la course active, reçus du chrono,
/// traités par le <see cref="PassageProcessor"/> puis classés au tour et au temps.
/// </summary>
public partial class LiveViewModel : ObservableObject, IAsyncLoad
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly ITimingService _timing;
    private readonly PassageProcessor _processor;
    private readonly PassageProcessingOptions _options;
    private readonly IEngagementRepository _engagements;
    private readonly IPassageRepository _passages;
    private readonly IDialogService _dialogs;
    private readonly AppSession _session;
    /// <summary>Lignes des engagés (par engagement) et des puces inconnues (par numéro).</summary>
    private readonly Dictionary<int, LiveRow> _parEngagement = new();
    /// <summary>
    /// Unknown chips are keyed by transponder number. A row is created on a chip's first passage
    /// and kept until the next PreparerAsync clears the dictionary.
    /// </summary>
    private readonly Dictionary<string, LiveRow> _inconnues = new();
    /// <summary>
    /// Cancels the processor loop started for the previous race; it is replaced on each race
    /// change.
    /// </summary>
    private CancellationTokenSource? _boucle;
    /// <summary>
    /// Race the processor loop runs for. It starts at 0, so the first PreparerAsync with a positive
    /// race id always starts a loop. Manual passages are filed under this id, not the session's.
    /// </summary>
    private int _courseId;
    /// <summary>
    /// Last race time reported by the decoder status, offered as the starting value when a passage
    /// is typed in by hand.
    /// </summary>
    private TimeSpan _tempsCourse;

    public ObservableCollection<LiveRow> Lignes { get; } = new();
    /// <summary>Derniers passages lus, le plus récent en tête.</summary>
    public ObservableCollection<LivePassage> Passages { get; } = new();
    [ObservableProperty] private LiveRow? _selection;
    [ObservableProperty] private bool _connecte;
    [ObservableProperty] private string _horloge = string.Empty;
    [ObservableProperty] private string _tpsCourse = "00:00:00";
    [ObservableProperty] private string _message = string.Empty;

    public LiveViewModel(ITimingService timing, PassageProcessor processor, PassageProcessingOptions options,
        IEngagementRepository engagements, IPassageRepository passages, IDialogService dialogs, AppSession session)
    {
        _timing = timing;
        _processor = processor;
        _options = options;
        _engagements = engagements;
        _passages = passages;
        _dialogs = dialogs;
        _session = session;
        // Writing the backing field sets the initial state without raising a change notification.
        _connecte = timing.IsConnected;
        // Les évènements arrivent sur les fils du décodeur : l'affichage est mis à jour sur le fil UI.
        _timing.ConnectionChanged += (_, etat) => SurUi(() => Connecte = etat == TimingConnectionState.Connected);
        _timing.StatusUpdated += (_, statut) => SurUi(() =>
        {
            _tempsCourse = statut.TempsCourse;
            Horloge = statut.Horloge;
            TpsCourse = statut.TempsCourse.ToString(@"hh\:mm\:ss", Inv);
        });
        _processor.PassageProcessed += (_, e) => SurUi(() => Recenser(e));
    }

    /// <summary>Mode test : les passages sont montrés, rien n'est enregistré.</summary>
    public bool ModeTest
    {
        get => _options.ModeTest;
        // The setter writes straight into the injected options object rather than into a value
        // held here, then notifies the binding.
        set { _options.ModeTest = value; OnPropertyChanged(); }
    }

    /// <summary>Les passages lus ne sont pas comptés.</summary>
    public bool NePasCompterLesTours
    {
        get => _options.NePasCompterLesTours;
        set { _options.NePasCompterLesTours = value; OnPropertyChanged(); }
    }

    /// <summary>Un seul passage par engagé (puce jetable).</summary>
    public bool UnSeulPassage
    {
        get => _options.UnSeulPassage;
        set { _options.UnSeulPassage = value; OnPropertyChanged(); }
    }

    public Task LoadAsync() => PreparerAsync();

    /// <summary>
    /// Charge les engagés et les passages déjà enregistrés de la course active, puis branche le
    /// traitement des passages du décodeur sur cette course.
    /// </summary>
    public async Task PreparerAsync()
    {
        var courseId = _session.ActiveCourseId;
        if (courseId <= 0) { Message = "Ouvrez d'abord une course."; return; }

        // Both dictionaries and the recent list are cleared before reloading, so calling this
        // again for the same race rebuilds the counts instead of adding to them.
        _parEngagement.Clear();
        _inconnues.Clear();
        Passages.Clear();
        foreach (var e in await _engagements.GetByCourseAsync(courseId))
        {
            _parEngagement[e.Id] = new LiveRow
            {
                EngagementId = e.Id,
                Dossard = e.Dossard,
                Puce = e.NumeroTranspondeur ?? string.Empty,
                Nom = $"{e.Licencie?.Nom} {e.Licencie?.Prenom}".Trim(),
                Club = e.Licencie?.Club?.Nom ?? string.Empty,
                Categorie = e.Categorie ?? string.Empty,
                Serie = e.Serie ?? string.Empty,
                Connu = true,
            };
        }
        var deja = await _passages.GetByCourseAsync(courseId);
        // Saved passages are replayed in time order because Compter derives each lap from the
        // row's previous passage; out of order, lap times would come out negative.
        foreach (var p in deja.OrderBy(p => p.TempsPassage))
            Compter(p, p.EngagementId);
        Reclasser();

        // Reloading the same race leaves the running loop untouched; only a different race id
        // restarts it.
        if (courseId != _courseId)
        {
            // Changement de course : l'ancienne boucle s'arrête, les fenêtres de non-détection repartent de zéro.
            _boucle?.Cancel();
            _processor.Reset();
            // Primes the processor with every identity that already has a passage: the entry id as
            // an invariant string, or the transponder number when no entry is linked. Distinct
            // drops repeats.
            _processor.AmorcerDejaPasse(courseId,
                deja.Select(p => p.EngagementId?.ToString(Inv) ?? p.NumeroTranspondeur).Distinct());
            _courseId = courseId;
            _boucle = new CancellationTokenSource();
            // The loop runs unawaited until its token is cancelled on the next race change, and
            // each decoder passage is acknowledged through the timing service callback.
            _ = _processor.RunAsync(_timing.Passages, courseId, _timing.AcknowledgePassageAsync, _boucle.Token);
        }
        Message = $"{deja.Count} passage(s) enregistré(s).";
    }

    [RelayCommand]
    private async Task ConnecterAsync()
    {
        try
        {
            if (_timing.IsConnected) await _timing.DisconnectAsync();
            else await _timing.ConnectAsync();
        }
        catch (Exception ex) { Message = "Décodeur : " + ex.Message; }
    }

    [RelayCommand]
    private async Task DemarrerChronoAsync()
    {
        try { await _timing.StartChronoAsync(); }
        catch (Exception ex) { Message = "Chrono : " + ex.Message; }
    }

    [RelayCommand]
    private async Task ArreterChronoAsync()
    {
        try { await _timing.StopChronoAsync(); }
        catch (Exception ex) { Message = "Chrono : " + ex.Message; }
    }

    [RelayCommand]
    private void OuvrirJournal() => _dialogs.OuvrirJournalDecodeur();

    /// <summary>Passage saisi à la main pour le coureur sélectionné (puce muette).</summary>
    [RelayCommand]
    private async Task SaisirPassageAsync()
    {
        // Only a known entry can get a manual passage, because an unknown chip row has no entry to
        // attach it to.
        if (Selection is not { Connu: true } ligne) { Message = "Sélectionnez un coureur."; return; }
        var temps = _dialogs.SaisirTempsPassage(_tempsCourse, $"Dossard {ligne.Dossard} · {ligne.Nom}");
        // A null time means the dialog was cancelled.
        if (temps is null) return;
        // The chip value is built from the entry id, and NumeroTour is the lap this passage
        // completes.
        var passage = new Passage
        {
            CourseId = _courseId,
            EngagementId = ligne.EngagementId,
            NumeroTranspondeur = $"M{ligne.EngagementId}",
            TempsPassage = temps.Value,
            TempsPassageEnregistre = temps.Value,
            HorodatageReception = DateTime.UtcNow,
            NumeroTour = ligne.Tours + 1,
            Boucle = TypeBoucle.Inconnue,
            Manuel = true,
        };
        // Counting only happens after the store accepts the passage, so a refused duplicate leaves
        // the row unchanged.
        if (!await _passages.AddPassageAsync(passage)) { Message = "Passage déjà enregistré."; return; }
        Compter(passage, ligne.EngagementId);
        Reclasser();
        BipPassage.Jouer();
        // Compter has already incremented Tours, so the message shows the lap just added.
        Message = $"Tour {ligne.Tours} — dossard {ligne.Dossard} (saisie manuelle).";
    }

    private void Recenser(PassageProcessedEventArgs e)
    {
        // Un passage d'une course quittée entre-temps n'est plus affiché.
        if (e.Passage.CourseId != _courseId) return;
        // Test passages only look up or create the row for display. They add no lap and skip the
        // rerank below.
        var ligne = e.Outcome == PassageOutcome.Test
            ? Ligne(e.Engagement?.Id, e.Passage.NumeroTranspondeur)
            : Compter(e.Passage, e.Engagement?.Id);
        Passages.Insert(0, new LivePassage
        {
            Connu = ligne.Connu,
            EstTest = e.Outcome == PassageOutcome.Test,
            Dossard = ligne.Connu ? ligne.Dossard.ToString(Inv) : ligne.Puce,
            Nom = ligne.Nom,
            Club = ligne.Club,
            Temps = e.Passage.TempsPassage.ToString(@"mm\:ss\.fff", Inv),
        });
        while (Passages.Count > 200) Passages.RemoveAt(Passages.Count - 1);
        if (e.Outcome != PassageOutcome.Test) Reclasser();
        // The beep only sounds for known riders.
        if (ligne.Connu) BipPassage.Jouer();
    }

    /// <summary>Ligne de l'engagé, ou de la puce inconnue (créée au premier passage).</summary>
    private LiveRow Ligne(int? engagementId, string puce)
    {
        // An entry id takes priority over the chip. An id with no row for this race falls through
        // to the chip lookup.
        if (engagementId is int id && _parEngagement.TryGetValue(id, out var ligne)) return ligne;
        if (!_inconnues.TryGetValue(puce, out ligne))
            _inconnues[puce] = ligne = new LiveRow { Puce = puce, Nom = "Puce inconnue" };
        return ligne;
    }

    /// <summary>Ajoute un tour à la ligne : temps du tour, temps réel, signal et batterie du passage.</summary>
    private LiveRow Compter(Passage p, int? engagementId)
    {
        var ligne = Ligne(engagementId, p.NumeroTranspondeur);
        // Lap time is the gap to the row's previous passage, or the race time itself for the first
        // lap. Example: passages at 00:05:00 and then 00:11:30 give laps of 05:00 and then 06:30.
        var tour = p.TempsPassage - (ligne.Tours > 0 ? ligne.DernierTempsReel : TimeSpan.Zero);
        ligne.Tours += 1;
        ligne.DernierTempsValeur = tour;
        ligne.DernierTempsReel = p.TempsPassage;
        ligne.DernierTemps = tour.ToString(@"hh\:mm\:ss\.ff", Inv);
        ligne.TempsReel = p.TempsPassage.ToString(@"hh\:mm\:ss\.ff", Inv);
        // Signal and battery keep their last known values when a passage carries none.
        if (p.PuissanceReception is int signal) ligne.Signal = signal;
        if (p.NiveauBatterie is int batterie) ligne.Batterie = batterie;
        return ligne;
    }

    /// <summary>Plus de tours d'abord, puis le passage le plus tôt ; les lignes sans passage en dernier.</summary>
    private void Reclasser()
    {
        // Most laps come first, then the earliest last passage, then the bib as a tie-break. Rows
        // without laps sort last.
        var tries = _parEngagement.Values.Concat(_inconnues.Values)
            .OrderByDescending(r => r.Tours).ThenBy(r => r.DernierTempsReel).ThenBy(r => r.Dossard).ToList();
        Lignes.Clear();
        for (var i = 0; i < tries.Count; i++)
        {
            var r = tries[i];
            // Rows with no lap get rank 0.
            r.Rang = r.Tours > 0 ? i + 1 : 0;
            // Example: the leader is on 3 laps at 00:15:00. A rider on 3 laps at 00:15:04.50 shows
            // +00:04.50, and one on 2 laps shows +1 tour(s).
            r.Ecart = i == 0 || r.Tours == 0 ? string.Empty
                : r.Tours < tries[0].Tours ? $"+{tries[0].Tours - r.Tours} tour(s)"
                : "+" + (r.DernierTempsReel - tries[0].DernierTempsReel).ToString(@"mm\:ss\.ff", Inv);
            Lignes.Add(r);
        }
    }

    private static void SurUi(Action action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // Off the UI thread the action is queued with BeginInvoke and runs later. With no
        // application dispatcher, or when already on the UI thread, it runs at once.
        if (dispatcher is not null && !dispatcher.CheckAccess()) dispatcher.BeginInvoke(action);
        else action();
    }
}

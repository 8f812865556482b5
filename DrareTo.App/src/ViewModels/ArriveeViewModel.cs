/*
 * Drives a manual finish-line screen. The user picks a race, starts an in-memory stopwatch and
 * types bib numbers, and each accepted bib is saved as a manual passage timed from that stopwatch.
 * Loading a race builds a bib-to-entry map and then the standings, which are rebuilt from the
 * ranking service after every add or delete; each rebuild also refills the set of finished
 * entries. The selected race is copied into the shared session, and a flag keeps LoadAsync's
 * initial selection from starting a second load.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Classements;
using DrareTo.Application.Courses;
using DrareTo.Application.Depart;
using DrareTo.Application.Engagements;
using DrareTo.Application.Licensing;
using DrareTo.Application.Passages;
using DrareTo.App.Hosting;
using DrareTo.App.Models;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Saisie manuelle des arrivées (pas de transpondeur) : chronomètre maître + saisie de dossards,
/// classement scratch en direct (écart au premier).
/// </summary>
public partial class ArriveeViewModel : ObservableObject, IAsyncLoad
{
    private readonly IEngagementRepository _engagements;
    private readonly IPassageRepository _passages;
    private readonly ICourseRepository _courses;
    private readonly IClassementService _classement;
    private readonly ILicenseService _license;
    private readonly AppSession _session;

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly Stopwatch _chrono = new();
    /// <summary>
    /// The timer only refreshes the displayed time, ten times a second; recorded finish times are
    /// read from the stopwatch itself, so display lag never reaches them.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(100) };
    /// <summary>Dossard → (engagementId, nom) pour la course courante.</summary>
    private readonly Dictionary<int, (int EngagementId, string Nom)> _parDossard = new();
    /// <summary>Engagements déjà enregistrés comme arrivés (anti-doublon).</summary>
    private readonly HashSet<int> _arrives = new();
    /// <summary>Vrai pendant que LoadAsync choisit la course ; LoadAsync charge alors lui-même.</summary>
    private bool _chargementInitial;

    public ObservableCollection<Course> Courses { get; } = new();
    public ObservableCollection<ArriveeRow> Classement { get; } = new();

    [ObservableProperty]
    private Course? _courseSelectionnee;

    [ObservableProperty]
    private string _tpsCourse = "00:00:00.0";

    [ObservableProperty]
    private string _dossardSaisi = string.Empty;

    [ObservableProperty]
    private ArriveeRow? _selection;

    [ObservableProperty]
    private string _message = string.Empty;

    [ObservableProperty]
    private bool _chronoLance;

    public ArriveeViewModel(
        IEngagementRepository engagements,
        IPassageRepository passages,
        ICourseRepository courses,
        IClassementService classement,
        ILicenseService license,
        AppSession session)
    {
        _engagements = engagements;
        _passages = passages;
        _courses = courses;
        _classement = classement;
        _license = license;
        _session = session;
        // The format shows hours, minutes, seconds and tenths, so an elapsed 1 h 2 min 3.45 s
        // displays as 01:02:03.4.
        _timer.Tick += (_, _) => TpsCourse = _chrono.Elapsed.ToString(@"hh\:mm\:ss\.f", Inv);
    }

    public async Task LoadAsync()
    {
        var liste = await _courses.GetAllAsync();
        Courses.Clear();
        foreach (var c in liste)
        {
            Courses.Add(c);
        }

        // Assigning CourseSelectionnee raises OnCourseSelectionneeChanged; with this flag set,
        // that handler skips its own ChargerAsync and LoadAsync awaits the load below instead.
        _chargementInitial = true;
        try
        {
            // Falls back to the first race when the session's active id is not in the list, and to
            // null when there are no races.
            CourseSelectionnee = Courses.FirstOrDefault(c => c.Id == _session.ActiveCourseId) ?? Courses.FirstOrDefault();
        }
        finally
        {
            // Resetting in finally keeps later user selections reloading even if the assignment
            // throws.
            _chargementInitial = false;
        }

        await ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        // Per-race state is cleared before the null check, so an empty selection leaves an empty
        // screen.
        _parDossard.Clear();
        _arrives.Clear();
        Classement.Clear();
        if (CourseSelectionnee is null)
        {
            return;
        }

        var engages = await _engagements.GetByCourseAsync(CourseSelectionnee.Id);
        foreach (var e in engages)
        {
            // A repeated bib overwrites the earlier entry. The name is "Nom Prenom" trimmed, so an
            // entry without a Licencie gets an empty name.
            _parDossard[e.Dossard] = (e.Id, $"{e.Licencie?.Nom} {e.Licencie?.Prenom}".Trim());
        }

        await RecalculerAsync();
    }

    [RelayCommand]
    private void DemarrerChrono()
    {
        // Stopwatch.Start resumes from the elapsed time already counted, so stop then start pauses
        // the race clock rather than resetting it.
        _chrono.Start();
        _timer.Start();
        ChronoLance = true;
        Message = "Chronomètre lancé.";
    }

    [RelayCommand]
    private void ArreterChrono()
    {
        _chrono.Stop();
        _timer.Stop();
        ChronoLance = false;
        Message = "Chronomètre arrêté.";
    }

    [RelayCommand]
    private async Task EnregistrerArrivee()
    {
        if (!ChronoLance)
        {
            Message = "Démarrez le chronomètre avant de saisir des arrivées.";
            return;
        }

        if (CourseSelectionnee is null)
        {
            return;
        }

        // An unparsable bib keeps the typed text for correction; the later rejections clear the
        // field.
        if (!int.TryParse(DossardSaisi, NumberStyles.Integer, Inv, out var dossard))
        {
            Message = "Dossard invalide.";
            return;
        }

        if (!_parDossard.TryGetValue(dossard, out var info))
        {
            Message = $"Dossard {dossard} inconnu dans cette course.";
            DossardSaisi = string.Empty;
            return;
        }

        // Each entry may finish once; a correction goes through SupprimerArrivee first.
        if (_arrives.Contains(info.EngagementId))
        {
            Message = $"Dossard {dossard} déjà arrivé (supprimer pour corriger).";
            DossardSaisi = string.Empty;
            return;
        }

        // Garde-fou volume (version gratuite : nombre de coureurs limité sans licence).
        if (!_license.AutoriseEngage(_arrives.Count, CourseSelectionnee.CodeEpreuve))
        {
            Message = $"Version libre limitée à {10} coureurs — installez une licence.";
            DossardSaisi = string.Empty;
            return;
        }

        // The entry is marked as arrived before the passage is saved; RecalculerAsync then adds it
        // again from the standings.
        _arrives.Add(info.EngagementId);
        // Elapsed is read once, so the stored time and the confirmation message show the same
        // value.
        var temps = _chrono.Elapsed;
        await _passages.AddPassageAsync(new Passage
        {
            CourseId = CourseSelectionnee.Id,
            EngagementId = info.EngagementId,
            NumeroTranspondeur = null,
            TempsPassage = temps,
            HorodatageReception = DateTime.UtcNow,
            NumeroTour = 1,
            Boucle = TypeBoucle.Inconnue,
            Manuel = true
        });

        await RecalculerAsync();
        Message = $"Arrivée {info.Nom} ({dossard}) — {temps:hh\\:mm\\:ss\\.f}.";
        DossardSaisi = string.Empty;
    }

    [RelayCommand]
    private async Task SupprimerArrivee()
    {
        if (Selection is null || CourseSelectionnee is null)
        {
            return;
        }

        var dossard = Selection.Dossard;
        // When the selected row's bib is not in the map, nothing is deleted, but the standings are
        // still recomputed.
        if (_parDossard.TryGetValue(dossard, out var info))
        {
            // Only the entry's latest passage is removed, and the entry becomes enterable again.
            await _passages.SupprimerDernierPassageAsync(CourseSelectionnee.Id, info.EngagementId);
            _arrives.Remove(info.EngagementId);
        }

        await RecalculerAsync();
    }

    [RelayCommand]
    private async Task SupprimerTous()
    {
        if (CourseSelectionnee is null)
        {
            return;
        }

        // The modal dialog blocks until the user answers; any answer but Yes leaves the passages
        // untouched.
        var rep = MessageBox.Show("Supprimer toutes les arrivées de cette course ?",
            "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (rep != MessageBoxResult.Yes)
        {
            return;
        }

        await _passages.SupprimerTousPassagesAsync(CourseSelectionnee.Id);
        // A full reload is needed here rather than RecalculerAsync, because RecalculerAsync only
        // adds to _arrives and would leave the deleted entries marked as arrived.
        await ChargerAsync();
    }

    private async Task RecalculerAsync()
    {
        Classement.Clear();
        if (CourseSelectionnee is null)
        {
            return;
        }

        // The ranking service recomputes the standings from the stored passages; the rows shown
        // come only from its scratch list.
        var cl = await _classement.CalculerAsync(CourseSelectionnee.Id);
        foreach (var l in cl.Scratch)
        {
            // This is how arrivals already stored before the screen opened, or entered elsewhere,
            // are also blocked as duplicates.
            _arrives.Add(l.Coureur.EngagementId);
            // The leader's gap is left blank, and the others get a "+" before the gap formatted as
            // minutes, seconds and tenths.
            Classement.Add(new ArriveeRow
            {
                Rang = l.Rang,
                Dossard = l.Coureur.Dossard,
                Nom = l.Coureur.Nom,
                Club = l.Coureur.Club,
                Categorie = l.Coureur.Categorie ?? string.Empty,
                Temps = l.Coureur.Temps.ToString(@"hh\:mm\:ss\.f", Inv),
                Ecart = l.Rang == 1 ? string.Empty : "+" + HeurePrecise.FormaterEcartEnHeures(l.Ecart, @"mm\:ss\.f")
            });
        }
    }

    partial void OnCourseSelectionneeChanged(Course? value)
    {
        if (value is not null)
        {
            // The session keeps the chosen race so the next LoadAsync reselects it.
            _session.ActiveCourseId = value.Id;
            _session.ActiveCourseNom = value.Nom;
        }

        if (!_chargementInitial)
        {
            // The load is started without being awaited, because this generated change hook is
            // synchronous.
            _ = ChargerAsync();
        }
    }
}

/*
 * Runs manual lap timing for a cyclo-cross race and keeps a live standings table for the selected
 * race. Each reload through ChargerAsync clears and rebuilds three pieces of shared state from the
 * repositories: the bib lookup (_parDossard), the per-entry rows (_parEngagement) and the
 * displayed Classement. Any rider whose result is marked Abandon is left out of that rebuild. A
 * lap is recorded when Enter is pressed once or three times, depending on the validation mode, and
 * is stamped with the race chronometer's elapsed time. Every change re-sorts the table through
 * Reclasser. The table can then be sent to the results repository or printed as a provisional
 * report.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Classements;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.Application.Licensing;
using DrareTo.Application.Passages;
using DrareTo.App.Hosting;
using DrareTo.App.Models;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Windows.Threading;
using DrareTo.Application.Depart;
using DrareTo.Application.Parametres;
using DrareTo.Application.Reporting;
using DrareTo.Domain;
using DrareTo.Timing;

namespace DrareTo.App.ViewModels;

public partial class CycloCrossViewModel : ObservableObject, IAsyncLoad
{
    private readonly IEngagementRepository _engagements;
    private readonly IPassageRepository _passages;
    private readonly ICourseRepository _courses;
    private readonly IResultatEtapeRepository _resultats;
    private readonly ILicenseService _license;
    private readonly ChronoService _chrono;
    private readonly IDialogService _dialogs;
    private readonly IClassementOfficieuxReport _rapportOfficieux;
    private readonly AppSession _session;
    private readonly IParametresRepository _parametres;
    /// <summary>
    /// Drives only the on-screen race clock: every 200 ms a tick copies the chronometer's elapsed
    /// time into TpsCourse.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(200) };
    /// <summary>
    /// Keyed by bib number; if two entries share a bib, the one loaded last wins. A default tuple
    /// with EngagementId 0 is how callers detect "not found".
    /// </summary>
    private readonly Dictionary<int, (int EngagementId, string Nom, string Club, string Cat, string Serie)> _parDossard = new();
    private DecalagesDepart _decalages = DecalagesDepart.Aucun;
    /// <summary>
    /// One row per entry that has at least one lap. Reclasser re-adds these same row objects to
    /// Classement, so it always takes its rows from here.
    /// </summary>
    private readonly Dictionary<int, CxRow> _parEngagement = new();
    public ObservableCollection<Course> Courses { get; } = new();
    public ObservableCollection<CxRow> Classement { get; } = new();
    [ObservableProperty] private Course? _courseSelectionnee;
    [ObservableProperty] private CxRow? _selection;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(DemarrerChronoCommand), nameof(ArreterChronoCommand))] private bool _chronoLance;
    [ObservableProperty] private string _tpsCourse = "00:00:00.0";
    [ObservableProperty] private string _dossardSaisi = string.Empty;
    [ObservableProperty] private string _message = string.Empty;

    public IReadOnlyList<string> ModesValidation { get; } = new[] { "1× Entrée", "3× Entrée" };
    /// <summary>0 = une entrée, 1 = trois entrées.</summary>
    [ObservableProperty] private int _modeValidation = 1;

    public CycloCrossViewModel(IEngagementRepository engagements, IPassageRepository passages,
        ICourseRepository courses, IResultatEtapeRepository resultats, ILicenseService license, ChronoService chrono,
        IDialogService dialogs, IClassementOfficieuxReport rapportOfficieux, AppSession session,
        IParametresRepository parametres)
    {
        _parametres = parametres;
        _engagements = engagements;
        _passages = passages;
        _courses = courses;
        _resultats = resultats;
        _license = license;
        _chrono = chrono;
        _dialogs = dialogs;
        _rapportOfficieux = rapportOfficieux;
        _session = session;
        _timer.Tick += (_, _) => RafraichirTps();
        // Another screen reporting changed results for the race shown here triggers a reload; the
        // task is not awaited.
        _session.ResultatsModifies += courseId =>
        {
            if (CourseSelectionnee?.Id == courseId) _ = ChargerAsync();
        };
    }

    private void RafraichirTps()
    {
        if (CourseSelectionnee != null)
            TpsCourse = _chrono.Elapsed(CourseSelectionnee.Id).ToString(@"hh\:mm\:ss\.f", System.Globalization.CultureInfo.InvariantCulture);
    }

    private int EntreesRequises => ModeValidation == 0 ? 1 : 3;

    private async System.Threading.Tasks.Task EnregistrerModeValidationAsync(bool troisEntrees)
    {
        try
        {
            var p = await _parametres.GetAsync();
            // Skips the write when the stored flag already matches.
            if (p.CxValidationTroisEntrees == troisEntrees) return;
            p.CxValidationTroisEntrees = troisEntrees;
            await _parametres.SaveAsync(p);
        }
        catch (Exception ex)
        {
            Message = "Choix non mémorisé : " + ex.Message;
        }
    }

    /// <summary>
    /// Stays false while LoadAsync applies the stored mode, so that OnModeValidationChanged neither
    /// shows a message nor saves the value straight back.
    /// </summary>
    private bool _modeCharge;

    public async Task LoadAsync()
    {
        _modeCharge = false;
        var parametres = await _parametres.GetAsync();
        ModeValidation = parametres.CxValidationTroisEntrees ? 1 : 0;
        _modeCharge = true;
        var liste = await _courses.GetAllAsync();
        Courses.Clear();
        foreach (var c in liste) Courses.Add(c);
        var precedente = CourseSelectionnee;
        // Prefers the race that is active in the session and otherwise takes the first race in the
        // list; an empty list leaves the selection null.
        CourseSelectionnee = Courses.FirstOrDefault(c => c.Id == _session.ActiveCourseId) ?? Courses.FirstOrDefault();
        // A changed selection already starts a reload through OnCourseSelectionneeChanged.
        if (EqualityComparer<Course?>.Default.Equals(precedente, CourseSelectionnee)) await ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        // The state is cleared before the null check, so having no race selected leaves an empty
        // table rather than stale rows.
        _parDossard.Clear();
        _decalages = DecalagesDepart.Aucun;
        _parEngagement.Clear();
        Classement.Clear();
        if (CourseSelectionnee == null) return;
        var course = await _courses.GetAsync(CourseSelectionnee.Id);
        if (course != null) _decalages = DecalagesDepart.Construire(course.Categories, course.Series);
        var resultats = await _resultats.GetByCourseAsync(CourseSelectionnee.Id);
        // Riders marked Abandon are left out of both the bib lookup and the
        // rebuilt standings, even if they have recorded passages.
        var exclus = resultats.Where(r => r.Statut is StatutCoureur.Abandon)
            .Select(r => r.EngagementId).ToHashSet();
        var engagements = await _engagements.GetByCourseAsync(CourseSelectionnee.Id);
        foreach (var e in engagements)
        {
            if (exclus.Contains(e.Id)) continue;
            // With no licensee the name trims to an empty string; a missing club, category or
            // series becomes an empty string.
            _parDossard[e.Dossard] = (e.Id, $"{e.Licencie?.Nom} {e.Licencie?.Prenom}".Trim(),
                e.Licencie?.Club?.Nom ?? string.Empty, e.Categorie ?? string.Empty, e.Serie ?? string.Empty);
        }
        var passages = await _passages.GetByCourseAsync(CourseSelectionnee.Id);
        foreach (var p in passages)
        {
            // Passages that are not linked to an entry cannot be counted as laps.
            if (p.EngagementId is not int engId) continue;
            if (exclus.Contains(engId)) continue;
            var info = _parDossard.Values.FirstOrDefault(v => v.EngagementId == engId);
            // Each stored passage adds one lap, so the passage that comes last in the repository's
            // order sets the rider's last time.
            if (info.EngagementId != 0) EnregistrerDansClassement(engId, info, p.TempsPassageEnregistre, p.TempsPassage);
        }
        Reclasser();
        // Reprendre le chrono s'il tournait déjà.
        ChronoLance = _chrono.EnCours(CourseSelectionnee.Id);
        RafraichirTps();
        if (ChronoLance) _timer.Start(); else _timer.Stop();
    }

    private bool PeutDemarrerChrono() => !ChronoLance;
    private bool PeutArreterChrono() => ChronoLance;

    [RelayCommand(CanExecute = nameof(PeutDemarrerChrono))]
    private void DemarrerChrono()
    {
        if (CourseSelectionnee == null) { Message = "Sélectionnez d'abord une course."; return; }
        _chrono.Demarrer(CourseSelectionnee.Id);
        _timer.Start();
        ChronoLance = true;
        Message = "Chronomètre lancé.";
    }

    [RelayCommand(CanExecute = nameof(PeutArreterChrono))]
    private void ArreterChrono()
    {
        if (CourseSelectionnee != null) _chrono.Arreter(CourseSelectionnee.Id);
        _timer.Stop();
        RafraichirTps();
        ChronoLance = false;
        Message = "Chronomètre arrêté.";
    }

    private int _enterCount;

    [RelayCommand]
    private async Task ToucheEntree()
    {
        _enterCount++;
        // In three-entry mode the first two presses only count; the third press records the lap
        // and resets the counter. Editing the bib or changing the mode also resets it.
        if (_enterCount < EntreesRequises) return;
        _enterCount = 0;
        await EnregistrerPassageAsync();
    }

    private async Task EnregistrerPassageAsync()
    {
        if (!ChronoLance) { Message = "Démarrez le chronomètre avant de saisir des passages."; return; }
        if (CourseSelectionnee == null) return;
        if (!int.TryParse(DossardSaisi, out var dossard)) { Message = "Dossard invalide."; return; }
        if (!_parDossard.TryGetValue(dossard, out var info)) { Message = $"Dossard {dossard} inconnu dans cette course."; DossardSaisi = string.Empty; return; }
        // The licence check applies only to a rider's first lap and receives the number of riders
        // already in the table; later laps of a counted rider always pass.
        if (!_parEngagement.ContainsKey(info.EngagementId) && !_license.AutoriseEngage(_parEngagement.Count, CourseSelectionnee.CodeEpreuve))
        {
            Message = $"Version libre limitée à {10} coureurs — installez une licence.";
            DossardSaisi = string.Empty; return;
        }
        // The lap takes the chronometer time at validation, not at the first Enter press.
        var temps = _chrono.Elapsed(CourseSelectionnee.Id);
        await AjouterTourAsync(info.EngagementId, info, temps);
        DrareTo.App.Hosting.BipPassage.Jouer();
        Reclasser();
        Message = $"Tour {_parEngagement[info.EngagementId].Tours} — dossard {dossard}.";
        DossardSaisi = string.Empty;
    }

    private async Task AjouterTourAsync(int engagementId, (int EngagementId, string Nom, string Club, string Cat, string Serie) info, TimeSpan temps)
    {
        if (CourseSelectionnee == null) return;
        // The lap number follows the in-memory row: a rider with 3 laps gets lap 4, and a rider
        // with no row gets lap 1.
        var tour = _parEngagement.TryGetValue(engagementId, out var c) ? c.Tours + 1 : 1;
        var passage = new Passage
        {
            CourseId = CourseSelectionnee.Id,
            EngagementId = engagementId,
            NumeroTranspondeur = $"M{engagementId}",
            TempsPassage = temps,
            TempsPassageEnregistre = temps,
            HorodatageReception = DateTime.UtcNow,
            NumeroTour = tour,
            Boucle = TypeBoucle.Inconnue,
            Manuel = true,
        };
        await _passages.AddPassageAsync(passage);
        // The table is updated only after the passage is stored; the caller re-sorts.
        EnregistrerDansClassement(engagementId, info, passage.TempsPassageEnregistre, passage.TempsPassage);
    }

    [RelayCommand]
    private async Task AjouterTous()
    {
        if (!ChronoLance) { Message = "Démarrez le chronomètre avant d'ajouter des tours."; return; }
        if (CourseSelectionnee == null || _parDossard.Count == 0) return;
        var resultats = await _resultats.GetByCourseAsync(CourseSelectionnee.Id);
        // Results are read again, so abandons recorded since the last load are also skipped. Every
        // other bib gets the same timestamp, including riders who have no lap yet.
        var exclus = resultats.Where(r => r.Statut is StatutCoureur.Abandon)
            .Select(r => r.EngagementId).ToHashSet();
        var temps = _chrono.Elapsed(CourseSelectionnee.Id);
        int n = 0;
        foreach (var info in _parDossard.Values)
        {
            if (exclus.Contains(info.EngagementId)) continue;
            await AjouterTourAsync(info.EngagementId, info, temps);
            n++;
        }
        Reclasser();
        Message = $"Un tour ajouté à {n} coureur(s).";
    }

    [RelayCommand]
    private async Task EnvoyerVersArrivee()
    {
        if (CourseSelectionnee == null || Classement.Count == 0)
        {
            Message = "Aucun classement à envoyer.";
            return;
        }
        if (MessageBox.Show("Envoyer le classement cyclo-cross vers la saisie d'arrivée ? Le classement manuel existant sera remplacé.",
            "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;
        // Runs before the upserts, so the confirmation text's promise that the existing manual
        // ranking is replaced depends on this call.
        await _resultats.SupprimerClassesAsync(CourseSelectionnee.Id);
        // Laps down is the leader's lap count minus the rider's; with a leader on 6 laps, a rider
        // on 4 is stored as 2 laps down with 4 laps.
        var toursTete = Classement.Max(r => r.Tours);
        foreach (var row in Classement)
        {
            await _resultats.UpsertAsync(CourseSelectionnee.Id, row.EngagementId,
                StatutCoureur.Classe, row.DernierTempsValeur, row.Rang,
                toursTete - row.Tours, row.Tours);
        }
        // Other screens are notified, and this view model's own handler also reloads this race.
        _session.NotifierResultats(CourseSelectionnee.Id);
        Message = $"{Classement.Count} coureur(s) envoyé(s) vers la saisie d'arrivée.";
    }

    [RelayCommand]
    private void ImprimerClassement()
    {
        if (Classement.Count == 0)
        {
            Message = "Aucun classement à imprimer.";
            return;
        }
        var course = CourseSelectionnee;
        if (course == null) { Message = "Sélectionnez d'abord une course."; return; }
        var entete = new EnTeteClassement(course.Nom, course.Lieu, course.Date, course.CodeEpreuve,
            course.Type.ToString(), course.ClubOrganisateur?.Nom);
        var lignes = Classement.Select(r => new LigneOfficieuse(
            r.Rang, r.Dossard, string.Empty, r.Nom, r.Club, r.Categorie, string.Empty, r.Tours, r.DernierTemps, r.Ecart)).ToList();
        var doc = _rapportOfficieux.Generer(entete, lignes, "Mode manuel — classement provisoire");
        _dialogs.AfficherApercu("Classement officieux", doc, "classement-officieux-" + DocumentExport.Slug(course.Nom) + ".pdf");
        Message = "Aperçu du classement officieux généré.";
    }

    [RelayCommand]
    private async Task SupprimerTour()
    {
        if (Selection == null || CourseSelectionnee == null) return;
        // Removing a lap goes through storage and a full reload, because a row's lap count and
        // times can only be rebuilt from the remaining passages.
        await _passages.SupprimerDernierPassageAsync(CourseSelectionnee.Id, Selection.EngagementId);
        await ChargerAsync();
    }

    [RelayCommand]
    private async Task SupprimerTous()
    {
        if (CourseSelectionnee == null) return;
        if (MessageBox.Show("Supprimer tous les passages de cette course ?", "Confirmation",
            MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        await _passages.SupprimerTousPassagesAsync(CourseSelectionnee.Id);
        await ChargerAsync();
    }

    private void EnregistrerDansClassement(int engagementId, (int EngagementId, string Nom, string Club, string Cat, string Serie) info, TimeSpan temps, TimeSpan tempsReel)
    {
        var row = _parEngagement.TryGetValue(engagementId, out var existant) ? existant : null;
        if (row == null)
        {
            row = new CxRow
            {
                EngagementId = engagementId,
                Dossard = _parDossard.FirstOrDefault(kv => kv.Value.EngagementId == engagementId).Key,
                Nom = info.Nom,
                Club = info.Club,
                Categorie = info.Cat,
            };
            _parEngagement[engagementId] = row;
            Classement.Add(row);
        }
        row.Tours += 1;
        // Both times go through _decalages.Appliquer for the rider's category and series before
        // they are stored; _decalages is built from the race's categories and series when it
        // loads.
        temps = _decalages.Appliquer(temps, info.Cat, info.Serie);
        tempsReel = _decalages.Appliquer(tempsReel, info.Cat, info.Serie);
        row.DernierTempsValeur = temps;
        row.DernierTempsReel = tempsReel;
        // The shown last time keeps whole seconds, while the real time keeps hundredths and is the
        // value used for sorting.
        row.DernierTemps = temps.ToString(@"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture);
        row.TempsReel = tempsReel.ToString(@"hh\:mm\:ss\.ff", System.Globalization.CultureInfo.InvariantCulture);
    }

    private void Reclasser()
    {
        // Sorts by laps descending, then by last real time ascending. LINQ ordering is stable, so
        // exact ties keep their insertion order.
        var tries = _parEngagement.Values.OrderByDescending(r => r.Tours).ThenBy(r => r.DernierTempsReel).ToList();
        Classement.Clear();
        for (int i = 0; i < tries.Count; i++)
        {
            var r = tries[i];
            r.Rang = i + 1;
            // Ecart compares each rider with the leader and EcartRelatif with the rider just
            // ahead; both stay empty for first place.
            r.Ecart = i == 0 ? string.Empty : Ecart(r, tries[0]);
            r.EcartRelatif = i == 0 ? string.Empty : Ecart(r, tries[i - 1]);
            Classement.Add(r);
        }
    }

    private static string Ecart(CxRow coureur, CxRow reference)
    {
        // A rider on fewer laps shows laps down instead of a time, e.g. 4 laps against 5 gives "+1
        // tour(s)".
        if (coureur.Tours < reference.Tours) return $"+{reference.Tours - coureur.Tours} tour(s)";
        // Uses the stored time values rather than the real times used for sorting. For example,
        // 12:30.50 against 12:00.00 gives "+00:30.50", and a zero or negative difference gives an
        // empty string.
        var diff = coureur.DernierTempsValeur - reference.DernierTempsValeur;
        return diff > TimeSpan.Zero ? "+" + diff.ToString(@"mm\:ss\.ff", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
    }

    /// <summary>Changer la course active met à jour le contexte applicatif et charge ses données.</summary>
    partial void OnCourseSelectionneeChanged(Course? value)
    {
        // The session remembers the race so LoadAsync can select it again; a null selection leaves
        // the session unchanged but still clears the table.
        if (value != null) { _session.ActiveCourseId = value.Id; _session.ActiveCourseNom = value.Nom; }
        _ = ChargerAsync();
    }

    /// <summary>
    /// A new bib entry restarts the Enter count, so presses made for an earlier bib do not count
    /// toward it.
    /// </summary>
    partial void OnDossardSaisiChanged(string value) => _enterCount = 0;

    partial void OnModeValidationChanged(int value)
    {
        _enterCount = 0;
        if (!_modeCharge) return;
        Message = value == 0 ? "Un appui sur Entrée valide le dossard." : "Trois appuis sur Entrée valident le dossard.";
        // Stores true only for index 1, the three-press mode.
        _ = EnregistrerModeValidationAsync(value == 1);
    }
}

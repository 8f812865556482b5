/*
 * Computes the result tables for one race. It lists the races and preselects the session's active
 * race, falling back to the first one. Each time the selection changes, the race is stored in the
 * session and the ranking service recalculates. The results become display rows for the scratch,
 * category, series, team and non-ranked tables. Recalculations are started without being awaited,
 * so a version counter throws away any result that finishes after a newer calculation has begun.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using DrareTo.App.Hosting;
using DrareTo.App.Models;
using DrareTo.Application.Classements;
using DrareTo.Application.Courses;
using DrareTo.Application.Depart;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.App.ViewModels;

/// <summary>Tableaux de classement de la course sélectionnée (scratch, catégories, séries, équipes, hors classement).</summary>
public partial class ClassementsViewModel(ICourseRepository courses, IClassementService classement, AppSession session)
    : ObservableObject, IAsyncLoad
{
    /// <summary>
    /// Invariant culture keeps the time and number formats the same on every machine.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Raised at the start of every recalculation and compared again after the service call
    /// returns.
    /// </summary>
    private int _versionCalcul;

    public ObservableCollection<Course> Courses { get; } = [];
    public ObservableCollection<ClassementRow> Scratch { get; } = [];
    public ObservableCollection<GroupeClassementRow> ParCategorie { get; } = [];
    public ObservableCollection<GroupeClassementRow> ParSerie { get; } = [];
    public ObservableCollection<EquipeRow> Equipes { get; } = [];
    public ObservableCollection<HorsClassementRow> HorsClassement { get; } = [];

    [ObservableProperty] private Course? _courseSelectionnee;
    [ObservableProperty] private bool _equipeActive;
    [ObservableProperty] private string _message = string.Empty;

    public async Task LoadAsync()
    {
        var all = await courses.GetAllAsync(CancellationToken.None);
        Courses.Clear();
        foreach (var c in all)
            Courses.Add(c);
        // If this assignment changes the value, the change handler also starts a recalculation;
        // the version counter keeps only the one started last. With no races at all, the selection
        // becomes null and the tables stay empty.
        CourseSelectionnee = Courses.FirstOrDefault(c => c.Id == session.ActiveCourseId) ?? Courses.FirstOrDefault();
        await RecalculerAsync();
    }

    /// <summary>Le classement de la course sélectionnée se recalcule à chaque changement de sélection.</summary>
    partial void OnCourseSelectionneeChanged(Course? value)
    {
        if (value is not null)
        {
            session.ActiveCourseId = value.Id;
            session.ActiveCourseNom = value.Nom;
        }
        // Not awaited, because partial change handlers are synchronous; the version check in
        // RecalculerAsync handles calculations that overlap.
        _ = RecalculerAsync();
    }

    private async Task RecalculerAsync()
    {
        var version = ++_versionCalcul;
        // Tables are cleared before the await, so rows from the previous race disappear at once.
        Scratch.Clear();
        ParCategorie.Clear();
        ParSerie.Clear();
        Equipes.Clear();
        HorsClassement.Clear();
        if (CourseSelectionnee is null) return;

        var resultat = await classement.CalculerAsync(CourseSelectionnee.Id, CancellationToken.None);
        // For example, calculations 1 and 2 start and 1 finishes last: its version 1 no longer
        // equals 2, so its result is dropped.
        if (version != _versionCalcul || CourseSelectionnee is null) return;
        foreach (var l in resultat.Scratch) Scratch.Add(VersRow(l));
        foreach (var g in resultat.ParCategorie) ParCategorie.Add(VersGroupe(g));
        foreach (var g in resultat.ParSerie) ParSerie.Add(VersGroupe(g));
        EquipeActive = CourseSelectionnee.ClassementEquipe;
        var parTemps = CourseSelectionnee.ClassementEquipeParTemps;
        foreach (var e in resultat.Equipes)
            Equipes.Add(new EquipeRow
            {
                Rang = e.Rang,
                Club = e.Club,
                Total = parTemps ? ((int)e.TotalTemps.TotalHours).ToString("00", Inv) + e.TotalTemps.ToString(@"\:mm\:ss", Inv) : e.TotalPoints.ToString(Inv) + " pts",
                Coureurs = string.Join(", ", e.Coureurs.Select(c => c.Coureur.Dossard.ToString(Inv)))
            });
        foreach (var h in resultat.HorsClassement)
            HorsClassement.Add(new HorsClassementRow
            {
                Dossard = h.Dossard,
                Nom = h.Nom,
                Club = h.Club,
                Statut = LibelleStatut(h.Statut)
            });

        // The empty-results message depends only on the scratch table.
        Message = Scratch.Count == 0 ? "Aucune arrivée enregistrée pour cette course." : string.Empty;
    }

    private static GroupeClassementRow VersGroupe(GroupeClassement g)
    {
        var groupe = new GroupeClassementRow { Cle = g.Cle };
        foreach (var l in g.Lignes) groupe.Lignes.Add(VersRow(l));
        return groupe;
    }

    /// <summary>
    /// A lapped runner shows the number of laps behind, the leader shows no gap, and every other
    /// runner shows "+" followed by the formatted time gap.
    /// </summary>
    private static ClassementRow VersRow(LigneClassement l) => new()
    {
        Rang = l.Rang,
        Dossard = l.Coureur.Dossard,
        Nom = l.Coureur.Nom,
        Club = l.Coureur.Club,
        Categorie = l.Coureur.Categorie ?? string.Empty,
        Serie = l.Coureur.Serie ?? string.Empty,
        Temps = l.Coureur.Temps.ToString(@"hh\:mm\:ss\.f", Inv),
        Ecart = l.EcartTours > 0 ? $"+{l.EcartTours} tour(s)" : l.Rang == 1 ? string.Empty : "+" + HeurePrecise.FormaterEcartEnHeures(l.Ecart, @"mm\:ss\.f")
    };

    /// <summary>
    /// Any status not listed here falls back to its enum name.
    /// </summary>
    private static string LibelleStatut(StatutCoureur statut) => statut switch
    {
        StatutCoureur.Abandon => "Abandon",
        StatutCoureur.HorsCourse => "Hors course",
        StatutCoureur.HorsDelais => "Hors délai",
        StatutCoureur.NonPartant => "Non-partant",
        _ => statut.ToString()
    };
}

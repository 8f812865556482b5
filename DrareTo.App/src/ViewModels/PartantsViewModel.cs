/*
 * Lists the entries of the active course as checkable rows and writes the whole checked selection
 * to the repository each time it changes. Changes come from a single checkbox, through the row
 * event handler, or from the all/none commands, which suppress that handler and save once. Print
 * builds the starters list from the checked rows: it reloads the entries for full data, maps
 * category and series abbreviations, and hands the document to the preview dialog. The session
 * supplies the active course; an id of zero or less means no course is open.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.App.Models;
using DrareTo.Application;
using DrareTo.Application.Classements;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.Application.Reporting;
using DrareTo.Application.Sync;

namespace DrareTo.App.ViewModels;

/// <summary>Éditeur de partants — cocher/décocher les engagés de la course ouverte, avec tout/aucun.</summary>
public partial class PartantsViewModel : ObservableObject, IAsyncLoad
{
    private readonly IEngagementRepository _engagements;
    private readonly ICourseRepository _courses;
    private readonly IReferenceRepository _references;
    private readonly IListeEngagesReport _listeEngages;
    private readonly IDialogService _dialogs;
    private readonly AppSession _session;
    /// <summary>
    /// While true, row changes are ignored so a bulk check or uncheck triggers one save instead of
    /// one per row.
    /// </summary>
    private bool _suspendre;

    public ObservableCollection<PartantRow> Partants { get; } = new();

    [ObservableProperty] private string _courseNom = string.Empty;
    [ObservableProperty] private string _message = string.Empty;

    public PartantsViewModel(IEngagementRepository engagements, ICourseRepository courses, IReferenceRepository references,
        IListeEngagesReport listeEngages, IDialogService dialogs, AppSession session)
    {
        _engagements = engagements;
        _courses = courses;
        _references = references;
        _listeEngages = listeEngages;
        _dialogs = dialogs;
        _session = session;
    }

    public async Task LoadAsync()
    {
        CourseNom = _session.ActiveCourseNom;
        Partants.Clear();
        // With no open course, the name is still copied but the list stays empty.
        if (_session.ActiveCourseId <= 0)
        {
            return;
        }

        var engages = await _engagements.GetByCourseAsync(_session.ActiveCourseId);
        foreach (var e in engages)
        {
            // Any status other than NonPartant counts as a starter, so the box starts checked.
            var row = new PartantRow
            {
                EngagementId = e.Id,
                Dossard = e.Dossard,
                Nom = ((e.Licencie?.Nom ?? string.Empty) + " " + (e.Licencie?.Prenom ?? string.Empty)).Trim(),
                Club = e.Licencie?.Club?.Nom ?? string.Empty,
                EstPartant = e.Statut != Domain.Enums.StatutCoureur.NonPartant
            };
            // Each row reports its own checkbox change so that a single click is saved at once.
            row.PropertyChanged += OnPartantRowChanged;
            Partants.Add(row);
        }

        MajResume();
    }

    /// <summary>
    /// For example, 3 checked rows out of 5 give "3 partant(s) sur 5 engagé(s).".
    /// </summary>
    private void MajResume() => Message = $"{Partants.Count(p => p.EstPartant)} partant(s) sur {Partants.Count} engagé(s).";

    /// <summary>L'état prend effet au changement de la case.</summary>
    private async void OnPartantRowChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only the EstPartant property triggers a save; other row changes and bulk changes are
        // skipped.
        if (_suspendre || e.PropertyName != nameof(PartantRow.EstPartant))
        {
            return;
        }

        // The handler is async void, so errors are caught here and shown in the message rather
        // than left to propagate.
        try
        {
            await EnregistrerAsync();
        }
        catch (Exception ex)
        {
            Message = "Échec de l'enregistrement : " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task TousPartants()
    {
        ToutCocher(true);
        await EnregistrerAsync();
    }

    [RelayCommand]
    private async Task AucunPartant()
    {
        ToutCocher(false);
        await EnregistrerAsync();
    }

    private void ToutCocher(bool partant)
    {
        // Raised before the loop so each row setter's notification is ignored by the handler.
        _suspendre = true;
        foreach (var row in Partants)
        {
            row.EstPartant = partant;
        }

        _suspendre = false;
    }

    private async Task EnregistrerAsync()
    {
        if (_session.ActiveCourseId <= 0)
        {
            return;
        }

        // The full set of checked ids is sent, not a delta; with nothing checked an empty list is
        // saved.
        var ids = Partants.Where(p => p.EstPartant).Select(p => p.EngagementId).ToList();
        await _engagements.SetPartantsAsync(_session.ActiveCourseId, ids);
        MajResume();
    }

    /// <summary>Édite la liste des partants — la liste avec la sélection courante, avant le départ.</summary>
    [RelayCommand]
    private async Task ImprimerPartants()
    {
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course.";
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

            // Selection comes from the on-screen checkboxes, while engagement data is read again
            // from the repository; checked ids not found there are dropped.
            var partantIds = Partants.Where(p => p.EstPartant).Select(p => p.EngagementId).ToHashSet();
            var engages = await _engagements.GetByCourseAsync(course.Id);
            var partants = engages.Where(e => partantIds.Contains(e.Id)).ToList();
            if (partants.Count == 0)
            {
                Message = "Aucun partant sélectionné.";
                return;
            }

            var categories = await _references.GetCategoriesAsync();
            var series = await _references.GetSeriesAsync();
            // Category and series codes are turned into the short labels shown in the list.
            var abrev = AbreviationsReference.Construire(categories, series);

            var lignes = partants.Select(e => new EngageLigne(
                e.Dossard, e.Licencie?.Nom ?? string.Empty, e.Licencie?.Prenom ?? string.Empty,
                e.Licencie?.Club?.Nom, abrev.Categorie(e.Categorie), abrev.Serie(e.Serie), null)).ToList();

            // The header carries the course name, place, date, event code, discipline label and
            // organising club if one is set.
            var entete = new EnTeteClassement(course.Nom, course.Lieu, course.Date, course.CodeEpreuve,
                LibelleDiscipline(course.Type), course.ClubOrganisateur?.Nom);

            var doc = _listeEngages.Generer(entete, lignes, course.EnteteImage, "LISTE DES PARTANTS");
            _dialogs.AfficherApercu("Liste des partants", doc,
                $"liste-partants-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
            Message = $"{lignes.Count} partant(s).";
        }
        catch (Exception ex)
        {
            Message = "Échec de l'édition : " + ex.Message;
        }
    }

    /// <summary>
    /// Types without an explicit label fall back to the enum member name.
    /// </summary>
    private static string LibelleDiscipline(DrareTo.Domain.Enums.TypeCourse type) => type switch
    {
        DrareTo.Domain.Enums.TypeCourse.Route => "Route",
        DrareTo.Domain.Enums.TypeCourse.CycloCross => "Cyclo-cross",
        DrareTo.Domain.Enums.TypeCourse.VTT => "VTT",
        _ => type.ToString()
    };
}

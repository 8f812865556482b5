/*
 * Backs the course list screen. LoadAsync refills Courses from the repository and restores the
 * previous selection, and most commands reload the list after they change data. Whenever the
 * selection changes, it is copied into the shared AppSession so other screens treat that course as
 * active. Commands that need a selection are gated by HasSelection and re-evaluated from the
 * selection-change hook. Export and import serialize the transfer record to and from JSON with
 * shared options, so a file written here reads back here.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.Application.Courses;
using DrareTo.Domain.Entities;
using Microsoft.Win32;

namespace DrareTo.App.ViewModels;

/// <summary>Gestion des courses « épreuves ».</summary>
public partial class CoursesViewModel : ObservableObject, IAsyncLoad
{
    private readonly ICourseRepository _repo;
    private readonly AppSession _session;
    private readonly IDialogService _dialogs;
    private readonly TransfertCourseService _transfert;

    /// <summary>
    /// Label/pattern pairs for both file dialogs; .rcourse is listed first, so it is the default
    /// type shown.
    /// </summary>
    private const string FiltreFichier = "Course R-Cycling (*.rcourse)|*.rcourse|JSON (*.json)|*.json|Tous (*.*)|*.*";

    /// <summary>
    /// Enums are written as their names rather than numbers, and import uses the same options, so
    /// exported files deserialize symmetrically.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public ObservableCollection<Course> Courses { get; } = [];

    [ObservableProperty] private Course? _selectedCourse;
    [ObservableProperty] private string _message = string.Empty;

    public CoursesViewModel(ICourseRepository repo, AppSession session, IDialogService dialogs,
        TransfertCourseService transfert)
    {
        _repo = repo;
        _session = session;
        _dialogs = dialogs;
        _transfert = transfert;
    }

    /// <summary>Demande au shell d'aller sur le carnet pour la course ouverte.</summary>
    public event EventHandler? CourseOuverte;

    public async Task LoadAsync()
    {
        // The id to restore is captured before Courses is cleared. With no selection, the
        // session's active course is used; if that id is absent after reload, the first course is
        // chosen, and an empty list leaves the selection null.
        int selectedId = SelectedCourse?.Id ?? _session.ActiveCourseId;
        IReadOnlyList<Course> all = await _repo.GetAllAsync();
        Courses.Clear();
        foreach (Course c in all) Courses.Add(c);
        SelectedCourse = Courses.FirstOrDefault(c => c.Id == selectedId) ?? Courses.FirstOrDefault();
    }

    [RelayCommand]
    private async Task Nouveau()
    {
        // A null id asks the dialog to create a course; the list is reloaded only when the dialog
        // reports a saved change.
        if (await _dialogs.EditerCourseAsync(null))
        {
            await LoadAsync();
            Message = "Course créée.";
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task Modifier()
    {
        // Repeats the CanExecute check because the command can still be invoked directly.
        if (SelectedCourse == null) return;
        if (await _dialogs.EditerCourseAsync(SelectedCourse.Id))
        {
            await LoadAsync();
            Message = "Course modifiée.";
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task Supprimer()
    {
        if (SelectedCourse == null) return;
        // Nothing is deleted unless the user explicitly answers Yes; the prompt warns that linked
        // engagements go with the course.
        if (MessageBox.Show($"Supprimer la course « {SelectedCourse.Nom} » ?\nLes engagements liés seront supprimés.",
            "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;
        await _repo.DeleteAsync(SelectedCourse.Id);
        await LoadAsync();
        Message = "Course supprimée.";
    }

    /// <summary>Duplique la course, avec ou sans ses engagements selon le choix de l'utilisateur.</summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task Dupliquer()
    {
        if (SelectedCourse == null) return;
        MessageBoxResult choix = MessageBox.Show(
            $"Dupliquer également les engagements de « {SelectedCourse.Nom} » ?\r\n\r\nOui — la course et ses coureurs (sans les résultats).\r\nNon — la course seule (parcours, catégories, séries, jury).",
            "Duplication de la course", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (choix == MessageBoxResult.Cancel) return;

        // Yes copies the engagements and No copies the course alone; Cancel has already returned.
        Course copie = await _repo.DuplicateAsync(SelectedCourse.Id, avecEngagements: choix == MessageBoxResult.Yes);
        await LoadAsync();
        // Selects the new copy after the reload; if its id is not found, the selection becomes
        // null.
        SelectedCourse = Courses.FirstOrDefault(c => c.Id == copie.Id);
        // The text depends on the copy's engagement count, so answering Yes for a course with no
        // engagements still shows the "sans" message.
        Message = copie.Engagements.Count > 0
            ? $"Course dupliquée avec {copie.Engagements.Count} engagement(s)."
            : "Course dupliquée (sans les engagements).";
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Ouvrir()
    {
        if (SelectedCourse == null) return;
        // Writes the session explicitly, then raises CourseOuverte so the shell can navigate to
        // the course.
        _session.ActiveCourseId = SelectedCourse.Id;
        _session.ActiveCourseNom = SelectedCourse.Nom;
        CourseOuverte?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Exporte la course avec ou sans les engagements.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task Exporter()
    {
        if (SelectedCourse == null) return;

        MessageBoxResult choix = MessageBox.Show(
            $"Exporter également les engagements de « {SelectedCourse.Nom} » ?\r\n\r\nOui — l'épreuve et ses coureurs.\r\nNon — la course seule (parcours, catégories, séries, jury).",
            "Export de la course", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (choix == MessageBoxResult.Cancel) return;
        bool avecEngagements = choix == MessageBoxResult.Yes;

        // The suggested name is the course-name slug, a hyphen, and the date as yyyyMMdd digits.
        var dlg = new SaveFileDialog
        {
            Filter = FiltreFichier,
            DefaultExt = ".rcourse",
            AddExtension = true,
            FileName = $"{DocumentExport.Slug(SelectedCourse.Nom)}-{SelectedCourse.Date:yyyyMMdd}"
        };
        if (dlg.ShowDialog() != true) return;

        try
        {
            // The export is built only after a file is chosen; a null result means the course no
            // longer exists.
            DossierCourse? dossier = await _transfert.ExporterAsync(SelectedCourse.Id, avecEngagements);
            if (dossier == null) { Message = "Course introuvable."; return; }
            await File.WriteAllTextAsync(dlg.FileName, JsonSerializer.Serialize(dossier, JsonOptions));
            // Engagements may be null in the record, and it is then counted as 0.
            Message = !avecEngagements
                ? $"Course exportée sans les engagements : {dlg.FileName}"
                : $"Course exportée avec {dossier.Engagements?.Count ?? 0} engagement(s) : {dlg.FileName}";
        }
        catch (Exception ex) { Message = "Export impossible : " + ex.Message; }
    }

    /// <summary>
    /// Importe une course et, s'il y en a, les engagements joints.
    /// </summary>
    [RelayCommand]
    private async Task Importer()
    {
        var dlg = new OpenFileDialog { Filter = FiltreFichier };
        if (dlg.ShowDialog() != true) return;

        DossierCourse? dossier;
        try
        {
            // Read and parse failures are caught separately from import failures, so the message
            // tells an unreadable file apart from a rejected one.
            dossier = JsonSerializer.Deserialize<DossierCourse>(await File.ReadAllTextAsync(dlg.FileName), JsonOptions);
        }
        catch (Exception ex) { Message = "Fichier illisible : " + ex.Message; return; }
        // A null record or a record without a Course is rejected before the transfer service sees
        // it.
        if (dossier?.Course == null) { Message = "Ce fichier ne contient pas de course."; return; }

        try
        {
            (int courseId, int engagements) = await _transfert.ImporterAsync(dossier);
            await LoadAsync();
            SelectedCourse = Courses.FirstOrDefault(c => c.Id == courseId);
            Message = engagements > 0
                ? $"Course importée avec {engagements} engagement(s)."
                : "Course importée (sans engagement).";
        }
        catch (Exception ex) { Message = "Import impossible : " + ex.Message; }
    }

    /// <summary>
    /// Generated hook for SelectedCourse. A null value leaves the session unchanged, but all five
    /// selection-gated commands are re-evaluated in every case.
    /// </summary>
    partial void OnSelectedCourseChanged(Course? value)
    {
        if (value != null) { _session.ActiveCourseId = value.Id; _session.ActiveCourseNom = value.Nom; }
        ModifierCommand.NotifyCanExecuteChanged();
        SupprimerCommand.NotifyCanExecuteChanged();
        DupliquerCommand.NotifyCanExecuteChanged();
        OuvrirCommand.NotifyCanExecuteChanged();
        ExporterCommand.NotifyCanExecuteChanged();
    }
    private bool HasSelection() => SelectedCourse != null;
}

/*
 * View model for a course's communiqué: it loads all courses, keeps the selected course in sync
 * with the shared AppSession, edits the communiqué and race facts, saves them, and exports them as
 * a PDF. Printing always saves first, then builds a ranking header from the course and passes it
 * with both texts to the report generator.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Courses;
using DrareTo.Application.Reporting;
using DrareTo.App.Hosting;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>Communiqué : en-tête de course + paragraphe et faits de course, par course.</summary>
public partial class CommuniqueViewModel(ICourseRepository courses, ICommuniqueReport report, AppSession session) : ObservableObject, IAsyncLoad
{
    private readonly ICourseRepository _courses = courses;
    private readonly ICommuniqueReport _report = report;
    private readonly AppSession _session = session;

    public ObservableCollection<Course> Courses { get; } = [];

    [ObservableProperty] private Course? _courseSelectionnee;
    [ObservableProperty] private string _communique = string.Empty;
    [ObservableProperty] private string _communiquePlain = string.Empty;
    [ObservableProperty] private string _faitsDeCourse = string.Empty;
    [ObservableProperty] private string _message = string.Empty;

    public async Task LoadAsync()
    {
        var liste = await _courses.GetAllAsync();
        Courses.Clear();
        foreach (var c in liste) Courses.Add(c);
        // Picks the session's active course if it is in the list, otherwise the first course, or
        // null when the list is empty.
        CourseSelectionnee = Courses.FirstOrDefault(c => c.Id == _session.ActiveCourseId) ?? Courses.FirstOrDefault();
    }

    partial void OnCourseSelectionneeChanged(Course? value)
    {
        // Only a non-null selection updates the session, so clearing the selection leaves the last
        // active course in place.
        if (value != null) { _session.ActiveCourseId = value.Id; _session.ActiveCourseNom = value.Nom; }
        Communique = value?.Communique ?? string.Empty;
        FaitsDeCourse = value?.FaitsDeCourse ?? string.Empty;
        Message = string.Empty;
    }

    [RelayCommand]
    public async Task EnregistrerAsync()
    {
        if (CourseSelectionnee == null) { Message = "Sélectionnez une course."; return; }
        // The repository is written before the in-memory course, so a failed save leaves the
        // Course object unchanged.
        await _courses.SaveCommuniqueAsync(CourseSelectionnee.Id, Texte(Communique), Texte(FaitsDeCourse));
        CourseSelectionnee.Communique = Texte(Communique);
        CourseSelectionnee.FaitsDeCourse = Texte(FaitsDeCourse);
        Message = "Enregistré.";
    }

    [RelayCommand]
    private async Task ImprimerAsync()
    {
        if (CourseSelectionnee == null) { Message = "Sélectionnez une course."; return; }
        try
        {
            // Sauvegarde puis export.
            await EnregistrerAsync();
            var c = CourseSelectionnee;
            var entete = new DrareTo.Application.Classements.EnTeteClassement(c.Nom, c.Lieu, c.Date, c.CodeEpreuve, LibelleDiscipline(c.Type), c.ClubOrganisateur?.Nom);
            // Texte brut en priorité, repli sur le contenu de l'éditeur si le texte brut est vide.
            var paragraphe = string.IsNullOrWhiteSpace(CommuniquePlain) ? Communique : CommuniquePlain;
            // The file name joins a slug of the course name with the date as yyyyMMdd, and the
            // returned path is shown to the user.
            var chemin = DocumentExport.EcrireEtOuvrir(_report.Generer(entete, Texte(paragraphe), Texte(FaitsDeCourse)), $"communique-{DocumentExport.Slug(c.Nom)}-{c.Date:yyyyMMdd}.pdf");
            Message = "Communiqué édité : " + chemin;
        }
        catch (Exception ex) { Message = "Échec de l'édition : " + ex.Message; }
    }

    /// <summary>
    /// Turns blank text into null and trims the rest, so "  " is stored as null and " a " as "a".
    /// </summary>
    private static string? Texte(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Known disciplines get fixed labels, and any other value falls back to the enum member's
    /// name.
    /// </summary>
    private static string LibelleDiscipline(DrareTo.Domain.Enums.TypeCourse type) => type switch
    {
        DrareTo.Domain.Enums.TypeCourse.Route => "Route",
        DrareTo.Domain.Enums.TypeCourse.CycloCross => "Cyclo-cross",
        DrareTo.Domain.Enums.TypeCourse.VTT => "VTT",
        _ => type.ToString()
    };
}

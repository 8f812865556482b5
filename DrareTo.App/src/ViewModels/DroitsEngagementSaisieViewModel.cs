/*
 * Prepares the entry fees slip for the session's active race and prints it. LoadAsync must run
 * first: it reads the race and its entries, passes them to RepartitionDroits.Calculer to get the
 * counts per category, and copies the online entry counts and fees into bindable properties.
 * Imprimer then builds the slip from the current values of those properties and categories, so any
 * edits made in between are printed. It opens the slip in a preview with a PDF file name
 * suggested.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.Application.Reporting;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Xps.Packaging;
using DrareTo.Application.Classements;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.App.ViewModels;

public partial class DroitsEngagementSaisieViewModel : ObservableObject
{
    private readonly ICourseRepository _courses;
    private readonly IEngagementRepository _engagements;
    private readonly IDroitsBordereauReport _report;
    private readonly IDialogService _dialogs;
    private readonly AppSession _session;
    /// <summary>
    /// Set only by LoadAsync. It stays null when the active race is not found, and Imprimer then
    /// does nothing.
    /// </summary>
    private Course? _course;

    /// <summary>
    /// Filled in a fixed order: U15/U17, U19/Sen, Access, École. Imprimer reads the rows back by
    /// index 0 to 3, so a change to this order must also change Imprimer.
    /// </summary>
    public ObservableCollection<DroitCategorieSaisie> Categories { get; } = new();

    /// <summary>
    /// Online entry counts per category. They are set from the calculation and can then be edited
    /// before printing.
    /// </summary>
    [ObservableProperty] private int _internetU1517;
    [ObservableProperty] private int _internetU19Sen;
    [ObservableProperty] private int _internetEcoles;

    /// <summary>
    /// Fee for each online line. Null is allowed and is passed to DroitInternetLigne as it is.
    /// </summary>
    [ObservableProperty] private decimal? _tarifU1517;
    [ObservableProperty] private decimal? _tarifU19Sen;
    [ObservableProperty] private decimal? _tarifEcoles;

    public DroitsEngagementSaisieViewModel(
        ICourseRepository courses,
        IEngagementRepository engagements,
        IDroitsBordereauReport report,
        IDialogService dialogs,
        AppSession session)
    {
        _courses = courses;
        _engagements = engagements;
        _report = report;
        _dialogs = dialogs;
        _session = session;
    }

    public async Task LoadAsync()
    {
        _course = await _courses.GetAsync(_session.ActiveCourseId);
        var engs = await _engagements.GetByCourseAsync(_session.ActiveCourseId);
        // When the race is not found, the type falls back to Route so the calculation still runs.
        var calc = RepartitionDroits.Calculer(engs, _course?.Type ?? TypeCourse.Route);

        // Cleared first so that a second load does not add four more rows.
        Categories.Clear();
        Categories.Add(new DroitCategorieSaisie("U15/U17 Rte/Piste/CC", calc.U1517));
        Categories.Add(new DroitCategorieSaisie("U19/Sen master Rte/Piste/CC", calc.U19Sen));
        Categories.Add(new DroitCategorieSaisie("Access route", calc.Access));
        Categories.Add(new DroitCategorieSaisie("École de vélo", calc.Ecoles));

        InternetU1517 = calc.InternetU1517;
        InternetU19Sen = calc.InternetU19Sen;
        InternetEcoles = calc.InternetEcoles;
        TarifU1517 = calc.TarifU1517;
        TarifU19Sen = calc.TarifU19Sen;
        TarifEcoles = calc.TarifEcoles;
    }

    [RelayCommand]
    private void Imprimer()
    {
        if (_course is null)
            return;
        var header = new EnTeteClassement(
            _course.Nom,
            _course.Lieu,
            _course.Date,
            _course.CodeEpreuve,
            LibelleDiscipline(_course.Type),
            _course.ClubOrganisateur?.Nom);
        // The argument order must match DroitsBordereauData: the three online lines, then the
        // counts for U15/U17, U19/Sen, Access and École.
        var data = new DroitsBordereauData(
            new DroitInternetLigne(InternetU1517, TarifU1517),
            new DroitInternetLigne(InternetU19Sen, TarifU19Sen),
            new DroitInternetLigne(InternetEcoles, TarifEcoles),
            Categories[0].Nombre,
            Categories[1].Nombre,
            Categories[2].Nombre,
            Categories[3].Nombre);
        var doc = _report.Generer(header, data);
        // The suggested file name is "droits-", the slug of the race name, "-", the race date as
        // yyyyMMdd, then ".pdf".
        _dialogs.AfficherApercu("Droits d'engagement", doc, $"droits-{DocumentExport.Slug(_course.Nom)}-{_course.Date:yyyyMMdd}.pdf");
    }

    /// <summary>
    /// Gives the label for Route, Cyclo-cross and VTT. Any other type falls back to its enum name.
    /// </summary>
    private static string LibelleDiscipline(TypeCourse type) => type switch
    {
        TypeCourse.Route => "Route",
        TypeCourse.CycloCross => "Cyclo-cross",
        TypeCourse.VTT => "VTT",
        _ => type.ToString()
    };
}

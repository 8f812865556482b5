using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using DrareTo.Application.Courses;
using DrareTo.App.Hosting;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Une ligne de groupe (catégorie ou série) avec son décalage éditable.
/// </summary>
public partial class GroupeRow : ObservableObject
{
    public int Id { get; init; }
    public string Libelle { get; init; } = string.Empty;
    public int? NombreDeTours { get; init; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DistanceAffiche))]
    private double? _distanceKm;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DecalageAffiche))]
    private int _decalageSecondes;

    /// <summary>Décalage signé, en lecture humaine (ex. "-02h30'00\"").</summary>
    public string DecalageAffiche => DepartViewModel.FormatDecalage(DecalageSecondes);

    /// <summary>Distance résumée — "30 km" ou "Aucune" si non saisie.</summary>
    public string DistanceAffiche => DepartViewModel.FormatDistance(DistanceKm);
}

/// <summary>
/// Page de gestion des départs : décalages et distances des séries et des catégories.
///
/// Elle travaille sur l'épreuve active de la session, chargée via
/// <see cref="ICourseRepository"/>. Les séries (<see cref="Series"/>) et les catégories
/// (<see cref="Categories"/>) sont deux listes indépendantes.
/// </summary>
public partial class DepartViewModel : ObservableObject, IAsyncLoad
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

    private readonly ICourseRepository _courses;
    private readonly IDialogService _dialogs;
    private readonly AppSession _session;

    public ObservableCollection<GroupeRow> Categories { get; } = new();
    public ObservableCollection<GroupeRow> Series { get; } = new();

    [ObservableProperty]
    private GroupeRow? _categorieSelectionnee;

    [ObservableProperty]
    private GroupeRow? _serieSelectionnee;

    [ObservableProperty]
    private string _message = string.Empty;

    public DepartViewModel(ICourseRepository courses, IDialogService dialogs, AppSession session)
    {
        _courses = courses;
        _dialogs = dialogs;
        _session = session;
    }

    public async Task LoadAsync()
    {
        Categories.Clear();
        Series.Clear();

        if (_session.ActiveCourseId <= 0)
        {
            return;
        }

        // Both lists were cleared first, so a missing course or no active course leaves the page
        // empty rather than showing the previous race.
        var course = await _courses.GetAsync(_session.ActiveCourseId);
        if (course is null)
        {
            return;
        }

        // Rows are sorted by label for display only; saving sends them back in this order with
        // their original Id values.
        foreach (var s in course.Series.OrderBy(x => x.Libelle))
        {
            Series.Add(new GroupeRow
            {
                Id = s.Id,
                Libelle = s.Libelle,
                NombreDeTours = s.NombreDeTours,
                DistanceKm = s.DistanceKm,
                DecalageSecondes = s.DecalageSecondes
            });
        }

        foreach (var c in course.Categories.OrderBy(x => x.Libelle))
        {
            Categories.Add(new GroupeRow
            {
                Id = c.Id,
                Libelle = c.Libelle,
                NombreDeTours = c.NombreDeTours,
                DistanceKm = c.DistanceKm,
                DecalageSecondes = c.DecalageSecondes
            });
        }

        Message = string.Empty;
    }

    /// <summary>
    /// Édite le décalage de la catégorie ou de la série donnée via la fenêtre
    /// dédiée, puis persiste les deux listes d'un coup.
    /// </summary>
    public async Task EditerDecalageAsync(GroupeRow? row)
    {
        if (row is null)
        {
            return;
        }

        var resultat = _dialogs.EditerDecalage(row.DecalageSecondes);
        // A null result means the dialog was cancelled; the row and the stored data stay
        // unchanged.
        if (resultat is not { } value)
        {
            return;
        }

        row.DecalageSecondes = value;
        // Both lists are saved even though only one row changed, since SaveGroupesAsync always
        // receives categories and series together.
        await EnregistrerAsync();
        Message = $"Décalage {FormatDecalage(value)} appliqué à « {row.Libelle} ».";
    }

    /// <summary>Édite la distance de la catégorie ou de la série via la fenêtre dédiée.</summary>
    public async Task EditerDistanceAsync(GroupeRow? row)
    {
        if (row is null)
        {
            return;
        }

        // Unlike the offset dialog, a confirmed result may carry a null value, which clears the
        // distance.
        var (confirme, valeur) = _dialogs.EditerDistance(row.DistanceKm);
        if (!confirme)
        {
            return;
        }

        row.DistanceKm = valeur;
        await EnregistrerAsync();
        Message = $"Distance {FormatDistance(valeur)} appliquée à « {row.Libelle} ».";
    }

    /// <summary>Persiste les deux listes. Sans épreuve active, ne fait rien.</summary>
    public async Task EnregistrerAsync()
    {
        if (_session.ActiveCourseId <= 0)
        {
            return;
        }

        // Entities are rebuilt from the rows, so only these five fields are sent; anything else
        // the loaded entities held is not carried over.
        var categories = Categories
            .Select(r => new CategorieCourse
            {
                Id = r.Id,
                Libelle = r.Libelle,
                NombreDeTours = r.NombreDeTours,
                DistanceKm = r.DistanceKm,
                DecalageSecondes = r.DecalageSecondes
            })
            .ToList();
        var series = Series
            .Select(r => new SerieCourse
            {
                Id = r.Id,
                Libelle = r.Libelle,
                NombreDeTours = r.NombreDeTours,
                DistanceKm = r.DistanceKm,
                DecalageSecondes = r.DecalageSecondes
            })
            .ToList();

        await _courses.SaveGroupesAsync(categories, series);
    }

    /// <summary>Lisible humainement, avec le signe : "-02h30'00\"" ou "Aucun".</summary>
    public static string FormatDecalage(int secondes)
    {
        if (secondes == 0)
        {
            return "Aucun";
        }

        var signe = secondes < 0 ? "-" : string.Empty;
        var a = Math.Abs(secondes);
        // Hours are not wrapped at 24: -9000 gives "-02h30'00\"" and 90000 gives "25h00'00\"".
        return $"{signe}{a / 3600:00}h{a % 3600 / 60:00}'{a % 60:00}\"";
    }

    /// <summary>Lisible humainement : "30 km", "0,5 km", ou "Aucune" si non saisie.</summary>
    public static string FormatDistance(double? km)
        => km is null or 0 ? "Aucune" : km.Value.ToString("0.###", Fr) + " km";
}

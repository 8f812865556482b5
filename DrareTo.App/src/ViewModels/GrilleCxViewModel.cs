/*
 * Drives the cyclo-cross start-grid screen for the session's active course. LoadAsync fills Grille
 * from the grid service. Construire rebuilds the grid for the selected category,
 * ReattribuerDossards renumbers bibs and then reloads the lines, and Imprimer turns the lines into
 * a report preview. Grille and the Occupe flag together decide which commands are enabled. A timer
 * shows a short warning banner when the grid had to be drawn by lot.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.Application.Courses;
using DrareTo.Application.Classements;
using DrareTo.Domain.Entities;
using DrareTo.Application.Reporting;
using DrareTo.Application.Depart;

namespace DrareTo.App.ViewModels;

public partial class GrilleCxViewModel : ObservableObject, IAsyncLoad
{
    private readonly IGrilleCxService _service;
    private readonly ICourseRepository _courses;
    private readonly IGrilleCxReport _rapport;
    private readonly IDialogService _dialogs;
    private readonly AppSession _session;

    /// <summary>
    /// The first entry is the default selection that LoadAsync applies when nothing is selected
    /// yet.
    /// </summary>
    public IReadOnlyList<TypeGrilleItem> Types { get; } =
    [
        new(TypeGrilleCx.HommesSeniorsU23, "Hommes seniors / U23"),
        new(TypeGrilleCx.HommesU19, "Hommes U19"),
        new(TypeGrilleCx.HommesU17, "Hommes U17"),
        new(TypeGrilleCx.HommesU15, "Hommes U15"),
        new(TypeGrilleCx.FemmesSeniorsU23, "Femmes seniors / U23"),
        new(TypeGrilleCx.FemmesU19, "Femmes U19"),
        new(TypeGrilleCx.FemmesU17, "Femmes U17"),
        new(TypeGrilleCx.FemmesU15, "Femmes U15"),
        new(TypeGrilleCx.SansRanking, "Sans ranking"),
    ];

    public ObservableCollection<GrilleCxLigne> Grille { get; } = [];

    /// <summary>
    /// Valeur is sent to the service when building. Libelle is used as the report subtitle and in
    /// the warning banner.
    /// </summary>
    [ObservableProperty] private TypeGrilleItem? _typeSelectionne;
    /// <summary>
    /// Created on the first banner and reused for every later one.
    /// </summary>
    private DispatcherTimer? _minuterieToast;
    [ObservableProperty] private string _courseNom = string.Empty;
    [ObservableProperty] private string _message = string.Empty;
    [ObservableProperty] private string _toast = string.Empty;   // bandeau d'alerte court
    /// <summary>
    /// Set to true while a build or a renumbering runs. It re-raises PeutConstruire and the enabled
    /// state of the renumber and print commands.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PeutConstruire)),
     NotifyCanExecuteChangedFor(nameof(ReattribuerDossardsCommand)),
     NotifyCanExecuteChangedFor(nameof(ImprimerCommand))]
    private bool _occupe;

    /// <summary>
    /// Each call restarts a full 6-second countdown. A second banner shown 4 seconds after the
    /// first stays visible 6 seconds, not 2. Removing the handler before adding it keeps exactly
    /// one Tick subscription however often this runs.
    /// </summary>
    private void AfficherToast(string texte)
    {
        Toast = texte;
        _minuterieToast?.Stop();
        _minuterieToast ??= new DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
        _minuterieToast.Tick -= MasquerToast;
        _minuterieToast.Tick += MasquerToast;
        _minuterieToast.Start();
    }

    private void MasquerToast(object? sender, EventArgs e)
    {
        // Stopping the timer makes Tick fire only once per banner.
        _minuterieToast?.Stop();
        Toast = string.Empty;
    }

    public GrilleCxViewModel(IGrilleCxService service, ICourseRepository courses, IGrilleCxReport rapport, IDialogService dialogs, AppSession session)
    {
        _service = service;
        _courses = courses;
        _rapport = rapport;
        _dialogs = dialogs;
        _session = session;

        // The renumber and print predicates depend on Grille.Count, which raises no property
        // change. Without this handler, those buttons would not react when lines are loaded or
        // cleared.
        Grille.CollectionChanged += (_, _) =>
        {
            ReattribuerDossardsCommand.NotifyCanExecuteChanged();
            ImprimerCommand.NotifyCanExecuteChanged();
        };
    }

    public bool PeutConstruire => !Occupe;
    private bool PeutReattribuer() => !Occupe && Grille.Count > 0;
    private bool PeutImprimer() => !Occupe && Grille.Count > 0;

    /// <summary>
    /// The grid is cleared before the course check, so switching to no course leaves no stale
    /// lines. In that case Message is left as it was.
    /// </summary>
    public async Task LoadAsync()
    {
        CourseNom = _session.ActiveCourseNom;
        // An existing selection is kept across reloads.
        TypeSelectionne ??= Types[0];
        Grille.Clear();
        if (_session.ActiveCourseId <= 0)
        {
            return;
        }
        foreach (var ligne in await _service.GetAsync(_session.ActiveCourseId))
        {
            Grille.Add(ligne);
        }
        Message = Grille.Count > 0
            ? $"Grille existante : {Grille.Count} coureur(s)."
            : "Aucune grille. Choisissez la catégorie puis « Construire la grille ».";
    }

    /// <summary>
    /// Repeats the course and grid checks from the command's predicate, then builds the report
    /// inside a try block. Any failure only sets Message, and Occupe is not raised while printing.
    /// </summary>
    [RelayCommand(CanExecute = nameof(PeutImprimer))]
    private async Task Imprimer()
    {
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course.";
            return;
        }
        if (Grille.Count == 0)
        {
            Message = "Construisez d'abord la grille.";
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
            // Sorting by OrdreClassement makes the printed order independent of the collection's
            // order.
            var places = Grille
                .OrderBy(l => l.OrdreClassement)
                .Select(l => new PlaceGrilleCx(l.OrdreClassement, l.Ligne, l.Dossard,
                    l.NomPrenom, l.Club, l.Ranking))
                .ToList();
            var entete = new EnTeteClassement(course.Nom, course.Lieu, course.Date,
                course.CodeEpreuve, LibelleDiscipline(course.Type),
                course.ClubOrganisateur?.Nom);
            // CoureursParLigne is passed to the report generator as a fixed argument.
            var apercu = _rapport.Generer(entete, TypeSelectionne?.Libelle ?? string.Empty,
                places, IGrilleCxService.CoureursParLigne, course.EnteteImage);
            // The suggested file name combines a slug of the course name with the course date
            // formatted as yyyyMMdd.
            _dialogs.AfficherApercu("Grille de départ", apercu,
                $"grille-depart-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
            Message = $"{places.Count} coureur(s) à imprimer.";
        }
        catch (Exception ex)
        {
            Message = "Échec de l'édition : " + ex.Message;
        }
    }

    /// <summary>
    /// Values without a specific label fall back to the enum member's name.
    /// </summary>
    private static string LibelleDiscipline(Domain.Enums.TypeCourse type) => type switch
    {
        Domain.Enums.TypeCourse.Route => "Route",
        Domain.Enums.TypeCourse.CycloCross => "Cyclo-cross",
        Domain.Enums.TypeCourse.VTT => "VTT",
        _ => type.ToString(),
    };

    /// <summary>
    /// Asks for confirmation before renumbering. It then asks the service to renumber and reloads
    /// Grille, because the service changes the bibs of the grid lines.
    /// </summary>
    [RelayCommand(CanExecute = nameof(PeutReattribuer))]
    private async Task ReattribuerDossards()
    {
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course.";
            return;
        }
        if (Grille.Count == 0)
        {
            Message = "Construisez d'abord la grille.";
            return;
        }
        // The example in the text uses the first line of Grille and the smallest bib in the
        // collection.
        var confirmation = MessageBox.Show(
            "Redistribuer les dossards dans l'ordre de la grille ?\n\n" +
            $"Seuls les numéros déjà attribués sont utilisés : " +
            $"{Grille[0].NomPrenom} prendra le plus petit ({Grille.Min(l => l.Dossard)}), " +
            $"et ainsi de suite jusqu'au {Grille.Count}e. Les trous de la numérotation restent.\n" +
            "Les engagés absents de la grille gardent leur dossard.\n\n" +
            "Si vous aviez attribué les transpondeurs automatiquement, " +
            "relancez l'attribution ensuite.",
            "Réattribution des dossards",
            MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (confirmation != MessageBoxResult.Yes)
        {
            return;
        }
        try
        {
            Occupe = true;
            // modifies is the count reported by the service and appears only in the message.
            var modifies = await _service.ReattribuerDossardsAsync(_session.ActiveCourseId);
            // Les lignes de la grille changent de dossard : on recharge l'affichage.
            Grille.Clear();
            foreach (var ligne in await _service.GetAsync(_session.ActiveCourseId))
            {
                Grille.Add(ligne);
            }
            Message = $"Dossards réattribués dans l'ordre de la grille : {modifies} coureur(s) renuméroté(s).";
        }
        catch (Exception ex)
        {
            Message = "Échec de la réattribution : " + ex.Message;
        }
        finally
        {
            // Resetting Occupe in finally re-enables the commands even when the service throws.
            Occupe = false;
        }
    }

    [RelayCommand]
    private async Task Construire()
    {
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course.";
            return;
        }
        if (TypeSelectionne is null)
        {
            Message = "Choisissez une catégorie.";
            return;
        }
        // Asks about replacing only when a grid already exists. Answering anything other than Yes
        // leaves the current grid untouched.
        if (await _service.ExisteAsync(_session.ActiveCourseId) &&
            MessageBox.Show("Il existe déjà une grille pour cette course, voulez-vous la remplacer ?",
                "Grille existante", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }
        try
        {
            Occupe = true;
            Message = "Construction de la grille en cours…";
            var res = await _service.ConstruireAsync(_session.ActiveCourseId, TypeSelectionne.Valeur);
            Grille.Clear();
            foreach (var l in res.Lignes)
            {
                Grille.Add(l);
            }
            // When the service reports an offline ranking date, the message adds when that ranking
            // was downloaded on this machine.
            Message = $"Grille construite : {Grille.Count} coureur(s)." +
                (res.RankingHorsLigneDu is { } jour
                    ? $" Pas de connexion : ranking téléchargé le {jour:dd/MM/yyyy à HH:mm} sur ce poste." : "");

            // Avertissement bref lorsque la grille est un tirage au sort
            // alors que l'épreuve demande un ranking.
            if (res.RankingAbsent)
            {
                // The check is ordinal, so only lines whose Ranking starts with exactly "UCI"
                // choose the variant saying the draw follows the UCI places.
                var placesUci = Grille.Any(l => l.Ranking.StartsWith("UCI", StringComparison.Ordinal));
                AfficherToast(placesUci
                    ? $"Aucun ranking régional sur le serveur pour {TypeSelectionne.Libelle} : " +
                        "après le classement UCI, la grille est un tirage au sort."
                    : $"Aucun ranking sur le serveur pour {TypeSelectionne.Libelle} : " +
                        "la grille est uniquement un tirage au sort.");
            }
        }
        catch (Exception ex)
        {
            Message = "Échec de la construction : " + ex.Message;
        }
        finally
        {
            Occupe = false;
        }
    }
}

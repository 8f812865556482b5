/*
 * Backs the printing menu: each command checks that the session has an active course, loads it,
 * computes its ranking through the ranking service, and builds a document with one of the report
 * interfaces. The document goes to the dialog service under a file name made from the course's
 * slug and date. The Message property is the only state the methods share: it carries the outcome
 * shown to the user, with errors caught and written into it and a clear on success. Time-trial
 * courses reached from the scratch or category/series commands are sent to a separate CLM path
 * that builds sections of its own. The cicleweb command writes an XLSX file through a save dialog
 * instead of a preview.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using DrareTo.Application;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;
using DrareTo.Application.Imports;
using DrareTo.Application.Passages;
using DrareTo.App.Hosting;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Menu Impressions — classements, PDF en aperçu, exports papier.
/// </summary>
public partial class ImpressionsViewModel : ObservableObject
{
    private readonly ICourseRepository _courses;
    private readonly IEngagementRepository _engagements;
    private readonly IReferenceRepository _references;
    private readonly IResultatEtapeRepository _resultats;
    private readonly IClassementService _classementService;
    private readonly IClassementReport _report;
    private readonly IClassementScratchReport _scratchReport;
    private readonly IClassementPresseReport _presseReport;
    private readonly IPassagesTourReport _passagesTourReport;
    private readonly IPrixFfcReport _prixReport;
    private readonly IClassementEquipeReport _equipeReport;
    private readonly DrareTo.Application.Reporting.IClassementClmReport _clmReport;
    private readonly ICicleWebExport _cicleWeb;
    private readonly IPassageRepository _passages;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Each command reads ActiveCourseId first and stops with a prompt to open a course when it is
    /// zero or negative.
    /// </summary>
    private readonly AppSession _session;

    /// <summary>
    /// Status text for the view: an error or guidance message, a count after a CLM edition, or
    /// empty after a successful preview.
    /// </summary>
    [ObservableProperty]
    private string _message = string.Empty;

    public ImpressionsViewModel(
        ICourseRepository courses,
        IEngagementRepository engagements,
        IReferenceRepository references,
        IResultatEtapeRepository resultats,
        IClassementService classementService,
        IClassementReport report,
        IClassementScratchReport scratchReport,
        IClassementPresseReport presseReport,
        IPassagesTourReport passagesTourReport,
        IPrixFfcReport prixReport,
        IClassementEquipeReport equipeReport,
        DrareTo.Application.Reporting.IClassementClmReport clmReport,
        ICicleWebExport cicleWeb,
        IPassageRepository passages,
        IDialogService dialogs,
        AppSession session)
    {
        _courses = courses;
        _engagements = engagements;
        _references = references;
        _resultats = resultats;
        _classementService = classementService;
        _report = report;
        _scratchReport = scratchReport;
        _presseReport = presseReport;
        _passagesTourReport = passagesTourReport;
        _prixReport = prixReport;
        _equipeReport = equipeReport;
        _clmReport = clmReport;
        _cicleWeb = cicleWeb;
        _passages = passages;
        _dialogs = dialogs;
        _session = session;
    }

    // ===== Classements de course =====

    [RelayCommand] private Task ScratchUci() => AfficherScratchAsync("Scratch — UCI ID");

    // ===== Classement par catégorie / série =====

    [RelayCommand] private Task ParCategorie() => AfficherClassementAsync("Par catégorie", demanderTours: true, sections: SectionsClassement.Categories | SectionsClassement.HorsClassement);
    [RelayCommand] private Task ParSerie() => AfficherClassementAsync("Par série", demanderTours: true, sections: SectionsClassement.Series | SectionsClassement.HorsClassement);
    /// <summary>
    /// Asking for both categories and series with imbrique set nests one grouping inside the other.
    /// serieAvantCategorie chooses which one is outer, and here categories lead.
    /// </summary>
    [RelayCommand] private Task ParCategoriesSeries() => AfficherClassementAsync("Par catégorie / série", demanderTours: true, sections: SectionsClassement.Categories | SectionsClassement.Series | SectionsClassement.HorsClassement, serieAvantCategorie: false, imbrique: true);
    [RelayCommand] private Task ParSeriesCategories() => AfficherClassementAsync("Par série / catégorie", demanderTours: true, sections: SectionsClassement.Categories | SectionsClassement.Series | SectionsClassement.HorsClassement, serieAvantCategorie: true, imbrique: true);
    /// <summary>
    /// The team ranking has no laps question and takes no section flags; it always prints the team
    /// list as a whole.
    /// </summary>
    [RelayCommand] private Task ParEquipe() => AfficherEquipeAsync("Par équipe");

    [RelayCommand] private Task ScratchPresse() => AfficherPresseAsync("Scratch pour la presse");
    [RelayCommand] private Task TempsPassages() => AfficherPassagesAsync("Passages tour par tour");
    [RelayCommand] private Task PrixFfc() => AfficherPrixAsync("Prix FFC");
    [RelayCommand] private Task CreationCiclweb() => CreerFichierCicleAsync();

    private void AVenir(string libelle)
        => Message = $"« {libelle} » — à venir.";

    /// <summary>Officieux : au moins un engagé ni classé ni vu à l'arrivée (impression non officielle).</summary>
    private static bool EstOfficieux(ClassementCourse classement, IReadOnlyList<Engagement> engages)
    {
        // Collects every engagement id that the ranking accounts for, whether classified in the
        // scratch or listed as hors classement. A lookup set keeps the check below linear.
        var comptes = classement.Scratch.Select(l => l.Coureur.EngagementId)
            .Concat(classement.HorsClassement.Select(c => c.EngagementId))
            .ToHashSet();
        // Non-starters are excused. For example, with three entrants where one is NonPartant, one
        // is in the scratch and one appears nowhere, the result is true and the print is
        // unofficial.
        return engages.Any(e => e.Statut != StatutCoureur.NonPartant && !comptes.Contains(e.Id));
    }

    /// <summary>
    /// Si des temps de tours sont enregistrés pour la course (cyclo-cross ou transpondeurs), demande s'il
    /// faut les afficher ; retourne <see langword="true"/> si le classement est imprimé avec ces temps.
    /// Les courses en ligne n'ont pas de temps de tour enregistré : aucune question n'est posée.
    /// </summary>
    private async Task<bool> DemanderAfficherToursAsync(int courseId)
    {
        // For a course with no results, or where every result has zero laps, Any is false and the
        // user is never asked.
        var resultats = await _resultats.GetByCourseAsync(courseId);
        if (!resultats.Any(r => r.NombreDeTours > 0))
        {
            return false;
        }

        // Shown directly through the WPF MessageBox rather than the dialog service, so the call
        // blocks until Yes or No is chosen.
        var reponse = System.Windows.MessageBox.Show(
            "Voulez-vous voir le nombre de tours effectués ? (Mode cyclo-cross ou transpondeurs)",
            "Impressions",
            System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Question);
        return reponse == System.Windows.MessageBoxResult.Yes;
    }

    private async Task AfficherScratchAsync(string titre)
    {
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course.";
            return;
        }

        // Asked before the try block and before the course is loaded, so the question can come up
        // even when the course later turns out to be missing.
        var afficherTours = await DemanderAfficherToursAsync(_session.ActiveCourseId);

        try
        {
            var course = await _courses.GetAsync(_session.ActiveCourseId);
            if (course is null)
            {
                Message = "Course introuvable.";
                return;
            }

            var classement = await _classementService.CalculerAsync(course.Id);
            var engages = await _engagements.GetByCourseAsync(course.Id);
            var officieux = EstOfficieux(classement, engages);
            // The time-trial layout takes over here, and the laps answer gathered above is not
            // passed to it.
            if (course.Format == FormatCourse.ContreLaMontre)
            {
                await AfficherClassementClmAsync(titre, course, classement, officieux);
                return;
            }

            // Maps each engagement id to its abbreviated category and series, so the scratch
            // report can label riders without looking up references itself.
            var catSer = await CatSerParEngagementAsync(engages);
            var document = _scratchReport.Generer(
                Entete(course), classement.Scratch, course.DistanceKm, classement.HorsClassement,
                catSer, afficherTours, officieux);
            // The suggested file name follows the pattern scratch-<slug>-yyyyMMdd.pdf, using the
            // course date formatted as year, month and day.
            _dialogs.AfficherApercu(titre, document, $"scratch-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
            Message = string.Empty;
        }
        catch (Exception ex)
        {
            // Any failure from the repositories, the ranking or the report ends up here as a
            // readable message instead of escaping the command.
            Message = "Échec de l'édition : " + ex.Message;
        }
    }

    /// <summary>
    /// Unlike the scratch path, the press edition asks no laps question and has no time-trial
    /// redirect, so a CLM course gets the ordinary press layout.
    /// </summary>
    private async Task AfficherPresseAsync(string titre)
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

            var classement = await _classementService.CalculerAsync(course.Id);
            var engages = await _engagements.GetByCourseAsync(course.Id);
            var catSer = await CatSerParEngagementAsync(engages);
            var document = _presseReport.Generer(
                Entete(course), classement.Scratch, catSer, course.EnteteImage, EstOfficieux(classement, engages));
            _dialogs.AfficherApercu(titre, document, $"scratch-presse-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
            Message = string.Empty;
        }
        catch (Exception ex)
        {
            Message = "Échec de l'édition : " + ex.Message;
        }
    }

    private async Task AfficherPassagesAsync(string titre)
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

            var classement = await _classementService.CalculerAsync(course.Id);
            // Passages not tied to an engagement are dropped. The rest are grouped per rider and
            // sorted by TempsPassage, which sets the lap order used below.
            var passages = (await _passages.GetByCourseAsync(course.Id))
                .Where(p => p.EngagementId is not null)
                .GroupBy(p => p.EngagementId!.Value)
                .ToDictionary(g => g.Key, g => g.OrderBy(p => p.TempsPassage).ToList());

            // Rows follow the scratch order first, then the hors-classement riders, so the
            // printout keeps the ranking order.
            var coureurs = classement.Scratch.Select(l => (l.Coureur.EngagementId, l.Coureur.Dossard))
                .Concat(classement.HorsClassement.Select(c => (c.EngagementId, c.Dossard)));

            var lignes = new List<LignePassages>();
            var tours = 0;
            foreach (var (engagementId, dossard) in coureurs)
            {
                // A ranked rider without any recorded passage gets no row at all.
                if (!passages.TryGetValue(engagementId, out var passagesCoureur) || passagesCoureur.Count == 0)
                {
                    continue;
                }

                var tourPassages = new List<TourPassage>(passagesCoureur.Count);
                // Each lap time is the cumulative TempsPassageEnregistre minus the previous one,
                // starting from zero. Recorded times of 10:00 and 21:30 give laps of 10:00 and
                // 11:30.
                var precedent = TimeSpan.Zero;
                for (var i = 0; i < passagesCoureur.Count; i++)
                {
                    var temps = passagesCoureur[i].TempsPassageEnregistre;
                    tourPassages.Add(new TourPassage(i + 1, temps, temps - precedent));
                    precedent = temps;
                }

                // The report needs as many columns as the rider with the most passages; shorter
                // rows simply have fewer laps.
                tours = Math.Max(tours, passagesCoureur.Count);
                lignes.Add(new LignePassages(dossard, tourPassages));
            }

            // Riders can exist while no passage is linked to any of them; nothing is printed in
            // that case.
            if (lignes.Count == 0)
            {
                Message = "Aucun passage enregistré pour cette course.";
                return;
            }

            var document = _passagesTourReport.Generer(Entete(course), lignes, tours, course.EnteteImage);
            _dialogs.AfficherApercu(titre, document, $"passages-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
            Message = string.Empty;
        }
        catch (Exception ex)
        {
            Message = "Échec de l'édition : " + ex.Message;
        }
    }

    /// <summary>Create the cicleweb XLSX (one row per classified rider) and let the user save it.</summary>
    private async Task CreerFichierCicleAsync()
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

            var classement = await _classementService.CalculerAsync(course.Id);
            // Only classified riders are exported, so an empty scratch stops before any dialog
            // opens.
            if (classement.Scratch.Count == 0)
            {
                Message = "Aucun coureur classé à exporter.";
                return;
            }

            var engages = await _engagements.GetByCourseAsync(course.Id);
            // Assumes engagement ids are unique; a duplicate would make ToDictionary throw, which
            // the catch below reports.
            var licencieParEngagement = engages.ToDictionary(e => e.Id, e => e.Licencie);

            var classes = classement.Scratch.Select(l =>
            {
                // A rider whose engagement is not among the entrants gets null here. The fields
                // then fall back: UCI id from the ranking line, then the licence, then empty; name
                // from the licence, else the ranking line's Nom; first name and licence number
                // stay empty.
                var licencie = licencieParEngagement.GetValueOrDefault(l.Coureur.EngagementId);
                return new CicleLigne(
                    l.Rang,
                    l.Coureur.Dossard,
                    l.Coureur.UciId ?? licencie?.UciId ?? string.Empty,
                    licencie?.NumeroLicence ?? string.Empty,
                    licencie?.Nom ?? l.Coureur.Nom,
                    licencie?.Prenom ?? string.Empty,
                    l.Coureur.Club,
                    l.Coureur.Categorie ?? string.Empty,
                    l.Coureur.Serie ?? string.Empty);
            }).ToList();

            // A missing event code becomes an empty string, and the discipline label uses the same
            // mapping as the report headers.
            var epreuve = new CicleEpreuve(course.CodeEpreuve ?? string.Empty, course.Nom, course.Date, LibelleDiscipline(course.Type));
            // The workbook is built before the save dialog opens, so a generation error is
            // reported without any dialog shown.
            var contenu = _cicleWeb.Generer(epreuve, classes);

            var dialog = new SaveFileDialog
            {
                Title = "Enregistrer le fichier pour cicleweb",
                FileName = $"{DocumentExport.Slug(course.Nom)}_pour_cicle.xlsx",
                Filter = "Classeur Excel (*.xlsx)|*.xlsx",
                DefaultExt = ".xlsx",
            };
            // ShowDialog returns a nullable bool; both cancel and closing the window count as not
            // true.
            if (dialog.ShowDialog() != true)
            {
                Message = "Export annulé.";
                return;
            }

            // WriteAllBytesAsync replaces any existing file at the chosen path.
            await File.WriteAllBytesAsync(dialog.FileName, contenu);
            // Set before offering to open the file, so the success message stays even if the user
            // declines.
            Message = "Fichier cicleweb créé : " + dialog.FileName;

            var ouvrir = System.Windows.MessageBox.Show(
                "Fichier créé. Voulez-vous l'ouvrir ?",
                "Cicleweb",
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question);
            if (ouvrir == System.Windows.MessageBoxResult.Yes)
            {
                // UseShellExecute lets the shell open the .xlsx with its associated application.
                // If that fails, the catch replaces the success message with the error.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dialog.FileName) { UseShellExecute = true });
            }
        }
        catch (Exception ex)
        {
            Message = "Échec de la création du fichier cicleweb : " + ex.Message;
        }
    }

    private async Task AfficherEquipeAsync(string titre)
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

            // The per-course flag is checked before the ranking is computed, which avoids that
            // work for courses without a team ranking.
            if (!course.ClassementEquipe)
            {
                Message = "Le classement par équipe n'est pas activé pour cette course.";
                return;
            }

            var classement = await _classementService.CalculerAsync(course.Id);
            // The ranking service yields no teams when none qualifies, going by the message shown
            // here.
            if (classement.Equipes.Count == 0)
            {
                Message = "Aucune équipe complète pour le classement par équipe.";
                return;
            }

            // The report scores teams by points unless the course ranks them by time, hence the
            // negation.
            var auxPoints = !course.ClassementEquipeParTemps;
            var engages = await _engagements.GetByCourseAsync(course.Id);
            var document = _equipeReport.Generer(
                Entete(course), classement.Equipes, auxPoints, course.EnteteImage, EstOfficieux(classement, engages));
            _dialogs.AfficherApercu(titre, document, $"equipe-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
            Message = string.Empty;
        }
        catch (Exception ex)
        {
            Message = "Échec de l'édition : " + ex.Message;
        }
    }

    private async Task AfficherPrixAsync(string titre)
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

            // The pattern both tests that the course has a price grid and binds its id for the
            // filter below.
            if (course.GrilleDePrixId is not { } grilleId)
            {
                Message = "Aucune grille de prix déclarée pour cette course.";
                return;
            }

            // Grille spécifique à la course : uniquement ses lignes avec place définie et prix > 0
            var prixGrille = (await _references.GetPrixAsync())
                .Where(p => p.GrilleId == grilleId && p.Place is > 0 && p.Prix > 0)
                .OrderBy(p => p.Place)
                .ToList();

            // This can be empty even when the grid exists, for example when all its rows lack a
            // place or carry a zero price.
            if (prixGrille.Count == 0)
            {
                Message = "La grille de prix de cette course est vide.";
                return;
            }

            var classement = await _classementService.CalculerAsync(course.Id);
            // Keyed by rank, so two scratch lines sharing a rank would make ToDictionary throw;
            // the catch then reports it.
            var rangDict = classement.Scratch.ToDictionary(l => l.Rang);

            var lignes = prixGrille.Select(p =>
            {
                // The filter above kept only rows whose Place is greater than zero, so Value is
                // present here.
                var rang = p.Place!.Value;
                var montant = p.Prix ?? 0m;
                // A prize place with nobody at that rank is still printed with its amount and
                // blank rider fields. With places 1 to 10 and seven classified riders, places 8 to
                // 10 come out empty.
                if (rangDict.TryGetValue(rang, out var l))
                {
                    return new LignePrix(rang, l.Coureur.Dossard, l.Coureur.Nom, l.Coureur.Club, l.Coureur.UciId ?? string.Empty, montant);
                }

                return new LignePrix(rang, null, string.Empty, string.Empty, string.Empty, montant);
            }).ToList();

            var document = _prixReport.Generer(Entete(course), lignes, course.EnteteImage);
            _dialogs.AfficherApercu(titre, document, $"prix-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
            Message = string.Empty;
        }
        catch (Exception ex)
        {
            Message = "Échec de l'édition : " + ex.Message;
        }
    }

    /// <summary>Libellés abrégés des catégories/séries (référentiel FFC), une seule fois par édition.</summary>
    private async Task<AbreviationsReference> AbreviationsAsync()
    {
        // Reads both reference lists on each call; every edition path calls it once per document.
        var categories = await _references.GetCategoriesAsync();
        var series = await _references.GetSeriesAsync();
        return AbreviationsReference.Construire(categories, series);
    }

    /// <summary>Catégorie + série abrégées par identifiant d'engagement.</summary>
    private async Task<Dictionary<int, string>> CatSerParEngagementAsync(IReadOnlyList<Engagement> engages)
    {
        var abrev = await AbreviationsAsync();
        // One entry per engagement, combining the abbreviated category and series that the scratch
        // and press reports print.
        return engages.ToDictionary(e => e.Id, e => abrev.CategorieEtSerie(e.Categorie, e.Serie));
    }

    /// <summary>
    /// Demande (optionnelle) les temps de tours, établit le classement structuré et génère le document.
    /// </summary>
    private async Task AfficherClassementAsync(
        string titre,
        bool demanderTours,
        SectionsClassement sections = SectionsClassement.Tout,
        bool serieAvantCategorie = false,
        bool imbrique = false)
    {
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course.";
            return;
        }

        // The && short-circuits, so with demanderTours false neither the results query nor the
        // question happens.
        var afficherTours = demanderTours && await DemanderAfficherToursAsync(_session.ActiveCourseId);

        try
        {
            var course = await _courses.GetAsync(_session.ActiveCourseId);
            if (course is null)
            {
                Message = "Course introuvable.";
                return;
            }

            var classement = await _classementService.CalculerAsync(course.Id);
            var engages = await _engagements.GetByCourseAsync(course.Id);
            var officieux = EstOfficieux(classement, engages);
            if (course.Format == FormatCourse.ContreLaMontre)
            {
                // The category/series choices are translated into a CLM split, while afficherTours
                // is not forwarded.
                await AfficherClassementClmAsync(titre, course, classement, officieux, DecoupageClm(sections, serieAvantCategorie, imbrique));
                return;
            }

            var abrev = await AbreviationsAsync();
            var document = _report.Generer(
                Entete(course), classement, afficherTours, sections, serieAvantCategorie, imbrique, officieux, abrev);
            _dialogs.AfficherApercu(titre, document, $"classement-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
            Message = string.Empty;
        }
        catch (Exception ex)
        {
            Message = "Échec de l'édition : " + ex.Message;
        }
    }

    /// <summary>
    /// Découpage du classement CLM en fonction des cases «Présenter par catégorie / série» cochées :
    /// une seule case cochée produit une section par valeur ; deux cases cochées et imbriquées
    /// combinent les deux (ordre paramétrable). Sinon, le classement scratch unique.
    /// </summary>
    private static DecoupageClassementClm DecoupageClm(SectionsClassement sections, bool serieAvantCategorie, bool imbrique)
    {
        // HorsClassement and other flags play no part in the split. ParCategorie's
        // Categories|HorsClassement gives Categorie.
        var parCategorie = sections.HasFlag(SectionsClassement.Categories);
        var parSerie = sections.HasFlag(SectionsClassement.Series);

        // Both flags without imbrique fall through every test and yield Scratch, as do no flags at
        // all.
        if (parCategorie && parSerie && imbrique)
        {
            return serieAvantCategorie ? DecoupageClassementClm.SerieCategorie : DecoupageClassementClm.CategorieSerie;
        }

        if (parCategorie && !parSerie)
        {
            return DecoupageClassementClm.Categorie;
        }

        if (parSerie && !parCategorie)
        {
            return DecoupageClassementClm.Serie;
        }

        return DecoupageClassementClm.Scratch;
    }

    /// <summary>
    /// Classement CLM individuel : temps intermédiaires par tour, vitesse moyenne, en-tête de la
    /// Course, éventuellement découpé en sections.
    /// </summary>
    private async Task AfficherClassementClmAsync(string titre, Course course, ClassementCourse classement, bool officieux, DecoupageClassementClm decoupage = DecoupageClassementClm.Scratch)
    {
        // At least one lap is assumed, so there are tours-1 intermediate columns. NombreDeToursClm
        // 3 gives Inter 1 and Inter 2, while 0 or 1 gives none.
        var tours = Math.Max(1, course.NombreDeToursClm);

        // Entrants are loaded again here as a dictionary for lookup by id, independently of the
        // callers' own list.
        var engages = (await _engagements.GetByCourseAsync(course.Id)).ToDictionary(e => e.Id);
        var passages = await _passages.GetByCourseAsync(course.Id);
        var abrev = await AbreviationsAsync();

        var distances = DistancesClm.Construire(course);
        // Several passages for the same rider and lap collapse to the latest TempsPassage.
        var parCoureurEtTour = passages
            .Where(p => p.EngagementId is not null)
            .GroupBy(p => (p.EngagementId!.Value, p.NumeroTour))
            .ToDictionary(g => g.Key, g => g.Max(p => p.TempsPassage));

        // Results without a time are left out. Ranked results come first by RangScratch, unranked
        // ones go to the end, and time breaks ties.
        var resultats = (await _resultats.GetByCourseAsync(course.Id))
            .Where(r => r.Temps is not null)
            .OrderBy(r => r.RangScratch ?? int.MaxValue)
            .ThenBy(r => r.Temps)
            .ToList();

        // Stops with a message and no preview only when there is neither a timed result nor any
        // hors-classement rider.
        if (resultats.Count == 0 && classement.HorsClassement.Count == 0)
        {
            Message = "Aucun coureur classé.";
            return;
        }

        var coureurs = resultats.Select(r =>
        {
            // Falls back to the result's own Engagement when the entrant is missing from the
            // dictionary.
            var engage = engages.GetValueOrDefault(r.EngagementId) ?? r.Engagement;
            var depart = engage.HeureDepart;
            // Each split is the lap passage minus the rider's start time, or null when either is
            // missing. A start at 14:02:00 and a lap-1 passage at 14:09:30 give 7:30.
            var intermediaires = Enumerable.Range(1, tours - 1)
                .Select(tour => depart is { } d && parCoureurEtTour.TryGetValue((r.EngagementId, tour), out var t)
                    ? (TimeSpan?)(t - d)
                    : null)
                .ToList();

            // Trim removes the stray space left when the first or last name is missing.
            var coureur = new CoureurClm(
                engage.Dossard,
                $"{engage.Licencie?.Nom} {engage.Licencie?.Prenom}".Trim(),
                engage.Licencie?.Club?.Nom ?? string.Empty,
                engage.Licencie?.UciId,
                abrev.Categorie(engage.Categorie),
                abrev.Serie(engage.Serie),
                intermediaires,
                r.Temps!.Value,
                VitesseMoyenne.KmH(distances.Totale(engage.Categorie, engage.Serie), r.Temps!.Value));

            // The raw category and series travel with each rider so sections are keyed on full
            // values, while the printed labels are abbreviated.
            return (Coureur: coureur, Categorie: (string?)engage.Categorie, Serie: (string?)engage.Serie);
        }).ToList();

        var horsClasses = classement.HorsClassement;
        // The with expression copies each hors-classement rider with abbreviated labels and leaves
        // the ranking's own entries as they are.
        Func<CoureurArrivee, CoureurArrivee> abreger = h => h with
        {
            Categorie = abrev.Categorie(h.Categorie),
            Serie = abrev.Serie(h.Serie),
        };

        // The scratch split is a single untitled section ranked by ClassementClm.Classer; other
        // splits go through Sections.
        IReadOnlyList<SectionClassementClm> sectionsClassement = decoupage == DecoupageClassementClm.Scratch
            ? [new SectionClassementClm(null, ClassementClm.Classer(coureurs.Select(c => c.Coureur).ToList()), horsClasses.Select(abreger).ToList())]
            : Sections(coureurs, horsClasses, decoupage, abreger);
        // The column labels count the same tours-1 intermediates as the split lists built above.
        var libellesIntermediaires = Enumerable.Range(1, tours - 1).Select(i => $"Inter {i}").ToList();
        var document = _clmReport.Generer(Entete(course), sectionsClassement, libellesIntermediaires, course.EnteteImage, officieux);
        _dialogs.AfficherApercu(titre, document, $"classement-clm-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
        // The count covers timed results only, not hors-classement riders; the section count is
        // added only when the ranking is split.
        Message = $"{resultats.Count} coureur(s) classé(s)" + (decoupage == DecoupageClassementClm.Scratch ? "." : $", {sectionsClassement.Count} section(s).");
    }

    /// <summary>Sections du classement CLM d'après le découpage, triées par catégorie puis série, les vides en dernier.</summary>
    private static IReadOnlyList<SectionClassementClm> Sections(
        IReadOnlyList<(CoureurClm Coureur, string? Categorie, string? Serie)> coureurs,
        IReadOnlyList<CoureurArrivee> horsClasses,
        DecoupageClassementClm decoupage,
        Func<CoureurArrivee, CoureurArrivee> abreger)
    {
        // Clé d'une section en fonction du découpage : catégorie, série, les deux ou les deux inversés.
        string CleSection(string? categorie, string? serie) => decoupage switch
        {
            DecoupageClassementClm.Categorie => Libelle(categorie, string.Empty),
            DecoupageClassementClm.Serie => Libelle(serie, string.Empty),
            DecoupageClassementClm.CategorieSerie => $"{Libelle(categorie, string.Empty)} — {Libelle(serie, string.Empty)}",
            _ => $"{Libelle(serie, string.Empty)} — {Libelle(categorie, string.Empty)}",
        };

        (string? Premier, string? Second) Niveaux(string? categorie, string? serie) => decoupage switch
        {
            DecoupageClassementClm.Categorie => (categorie, null),
            DecoupageClassementClm.Serie => (serie, null),
            DecoupageClassementClm.CategorieSerie => (categorie, serie),
            _ => (serie, categorie),
        };

        // Collects keys from both ranked and hors-classement riders, so a section can hold only
        // non-classified riders. Keys are deduplicated without case, keeping the first spelling,
        // and sorted by the first then second level, with blanks last. Under CategorieSerie,
        // category Cadets with no series yields the key "Cadets — ".
        var titres = coureurs.Select(c => (c.Categorie, c.Serie))
            .Concat(horsClasses.Select(h => ((string?)h.Categorie, (string?)h.Serie)))
            .Select(x => (Titre: CleSection(x.Item1, x.Item2), Niveaux: Niveaux(x.Item1, x.Item2)))
            .GroupBy(x => x.Titre, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .OrderBy(x => CleTri(x.Niveaux.Premier))
            .ThenBy(x => CleTri(x.Niveaux.Second))
            .Select(x => x.Titre)
            .ToList();

        // Riders are matched to sections with the same key function and case-insensitive
        // comparison, then ranked within their own section.
        return titres.Select(titre => new SectionClassementClm(
                titre,
                ClassementClm.Classer(
                    coureurs.Where(c => string.Equals(CleSection(c.Categorie, c.Serie), titre, StringComparison.OrdinalIgnoreCase)).Select(c => c.Coureur).ToList()),
                    horsClasses.Where(h => string.Equals(CleSection(h.Categorie, h.Serie), titre, StringComparison.OrdinalIgnoreCase)).Select(abreger).ToList()))
            .ToList();
    }

    /// <summary>Libellé nettoyé, ou la valeur par défaut s'il est vide.</summary>
    internal static string Libelle(string? libelle, string defaut)
        => !string.IsNullOrWhiteSpace(libelle) ? libelle.Trim() : defaut;

    /// <summary>Clé de tri d'un libellé : les vides en dernier, puis ordre alphabétique sans casse.</summary>
    internal static (bool Vide, string Texte) CleTri(string? libelle)
        => (string.IsNullOrWhiteSpace(libelle), (libelle ?? string.Empty).Trim().ToUpperInvariant());

    /// <summary>Découpage d'un classement CLM individuel en plusieurs sections d'après les cases cochées.</summary>
    private enum DecoupageClassementClm
    {
        /// <summary>Pas de case cochée : un seul classement scratch.</summary>
        Scratch,

        /// <summary>Une section par catégorie.</summary>
        Categorie,

        /// <summary>Une section par série.</summary>
        Serie,

        /// <summary>Une section par couple catégorie — série.</summary>
        CategorieSerie,

        /// <summary>Une section par couple série — catégorie.</summary>
        SerieCategorie
    }

    /// <summary>
    /// The discipline label goes through the same mapping as the cicleweb export, and the
    /// organising club name is null when no club is set.
    /// </summary>
    private static EnTeteClassement Entete(Course c) => new(
        c.Nom,
        c.Lieu,
        c.Date,
        c.CodeEpreuve,
        LibelleDiscipline(c.Type),
        c.ClubOrganisateur?.Nom);

    /// <summary>
    /// Types without a specific label print their enum name.
    /// </summary>
    private static string LibelleDiscipline(TypeCourse type) => type switch
    {
        TypeCourse.Route => "Route",
        TypeCourse.CycloCross => "Cyclo-cross",
        TypeCourse.VTT => "VTT",
        _ => type.ToString(),
    };
}

/*
 * Acts as the main window's view model: it keeps one instance of each screen's view model and
 * swaps CurrentViewModel when a navigation target is chosen. AppSession holds the state it shares
 * with the rest of the app: the active course id and name, plus events that let other parts ask
 * for navigation or licence activation. Most commands first check that a course is open, load it
 * from the repository, build a document or dialog from it, and report the outcome in the
 * self-clearing Message. Flags read from the open course's type, format and event code decide
 * which context menus and transfer actions are shown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.Application.Classements;
using DrareTo.Application.Comites;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.Application.Imports;
using DrareTo.Application.Licencies;
using DrareTo.Application.Licensing;
using DrareTo.Application.Parametres;
using DrareTo.Application.Passages;
using DrareTo.Application.Reporting;
using DrareTo.Application.Sync;
using DrareTo.Domain.Enums;
using DrareTo.Infrastructure.Persistence;
using DrareTo.Application;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;
using DrareTo.Application.Transfert;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>Coquille de l'application — menu Saisie, contenu contextuel à droite.</summary>
public partial class ShellViewModel : ObservableObject
{
    /// <summary>
    /// Screen view models are created once and held for the shell's whole lifetime, so switching
    /// back to a screen shows the same instance, with whatever state it kept.
    /// </summary>
    private readonly LiveViewModel _live;
    private readonly EngagementsViewModel _engagements;
    private readonly PartantsViewModel _partants;
    private readonly DepartViewModel _depart;
    private readonly ParametresViewModel _parametres;
    private readonly CycloCrossViewModel _cyclocross;
    private readonly ArriveeViewModel _arrivee;
    private readonly SaisieArriveeViewModel _saisieArrivee;
    private readonly ArriveeClmViewModel _arriveeClm;
    private readonly ClassementsViewModel _classements;
    private readonly CommuniqueViewModel _communique;
    private readonly ICourseRepository _courseRepo;
    private readonly IEngagementRepository _engagementRepo;
    private readonly IPassageRepository _passageRepo;
    private readonly IResultatEtapeRepository _resultatRepo;
    private readonly IClassementService _classementService;
    private readonly IClassementReport _classementReport;
    private readonly IEmargementReport _emargementReport;
    private readonly IDossierOfficielReport _dossierReport;
    private readonly IDroitsEngagementReport _droitsReport;
    private readonly IDossierSecuriteReport _securiteReport;
    private readonly ICicleExport _cicleExport;

    private readonly IListeEngagesReport _listeEngagesReport;

    private readonly IEtiquettesTranspondeursReport _etiquettesReport;
    private readonly IParametresRepository _parametresRepo;
    private readonly UpdateService _updateService;
    private readonly ILicenseService _license;
    private readonly IActivationService _activation;
    private readonly IClubsServerApi _clubsApi;
    private readonly IClubOrganisateurRepository _clubOrgRepo;
    private readonly IReferenceRepository _refRepo;
    private readonly ISynchroLicencies _synchroLicencies;
    private readonly IFaitDeCourseRepository _faitRepo;
    private readonly IComiteRegionalRepository _comiteRepo;
    private readonly ICicleWebExport _cicleWeb;
    private readonly IDroitsBordereauReport _droitsBordereau;
    private readonly ITransfertAura _transfertAura;
    private readonly LanguageService _langue;
    private readonly IDialogService _dialogs;
    private readonly AppSession _session;

    /// <summary>
    /// The screen shown in the content area; null leaves the area empty, which happens when the
    /// course is closed or the entries screen asks to close.
    /// </summary>
    [ObservableProperty] private ObservableObject? _currentViewModel;
    /// <summary>
    /// Created lazily by OnMessageChanged and reused for every later message.
    /// </summary>
    private DispatcherTimer? _messageTimer;
    /// <summary>
    /// The licence-holder sync started at launch; MajDonneesAsync waits for it so that two syncs
    /// never run at once.
    /// </summary>
    private Task? _synchroDemarrage;

    /// <summary>Vrai quand la course ouverte est un cyclo-cross (masque les menus non pertinents).</summary>
    [ObservableProperty] private bool _courseEstCycloCross;

    /// <summary>Vrai si la course appartient au comité régional AURA (code 41) — autorise le Transfert AURA.</summary>
    [ObservableProperty] private bool _auraVisible;

    /// <summary>Vrai si la course relève d'AURA (code 41) ou de la Région Sud (code 53) — affiche le transfert.</summary>
    [ObservableProperty] private bool _transfertVisible;
    /// <summary>
    /// Set when the event code starts with 53 (with or without a leading C); TransfererAuraAsync
    /// reads it to choose between the two transfer variants.
    /// </summary>
    [ObservableProperty] private bool _transfertRegionSud;

    /// <summary>Vrai quand la course ouverte est un contre-la-montre (masque les menus non pertinents).</summary>
    [ObservableProperty] private bool _courseEstClm;
    /// <summary>
    /// Settable from outside; no shown code reads it.
    /// </summary>
    public bool OuvrirCourseAuDemarrage { get; set; } = true;

    /// <summary>
    /// Every dependency is injected, and the constructor only stores them, wires the session and
    /// screen events, and sets the initial licence and course status.
    /// </summary>
    public ShellViewModel(
        LiveViewModel live, EngagementsViewModel engagements, PartantsViewModel partants,
        DepartViewModel depart, ParametresViewModel parametres,
        CycloCrossViewModel cyclocross,
        ArriveeViewModel arrivee, SaisieArriveeViewModel saisieArrivee, ClassementsViewModel classements, CommuniqueViewModel communique, ArriveeClmViewModel arriveeClm,
        ICourseRepository courseRepo, IEngagementRepository engagementRepo, IPassageRepository passageRepo,
        IResultatEtapeRepository resultatRepo, IClassementService classementService, IClassementReport classementReport,
        IEmargementReport emargementReport, IDossierOfficielReport dossierReport, IDroitsEngagementReport droitsReport, IDossierSecuriteReport securiteReport, ICicleExport cicleExport,
        IListeEngagesReport listeEngagesReport, IEtiquettesTranspondeursReport etiquettesReport,
        IParametresRepository parametresRepo, UpdateService updateService, ILicenseService license, IActivationService activation,
        IClubsServerApi clubsApi, IClubOrganisateurRepository clubOrgRepo, IReferenceRepository refRepo, IFaitDeCourseRepository faitRepo,
            IComiteRegionalRepository comiteRepo, ISynchroLicencies synchroLicencies, ICicleWebExport cicleWeb, IDroitsBordereauReport droitsBordereau, ITransfertAura transfertAura, LanguageService langue, IDialogService dialogs, AppSession session)
    {
        _live = live;
        _engagements = engagements;
        _partants = partants;
        _depart = depart;
        _parametres = parametres;
        _cyclocross = cyclocross;
        _arrivee = arrivee;
        _saisieArrivee = saisieArrivee;
        _arriveeClm = arriveeClm;
        _classements = classements;
        _communique = communique;
        _courseRepo = courseRepo;
        _engagementRepo = engagementRepo;
        _passageRepo = passageRepo;
        _resultatRepo = resultatRepo;
        _classementService = classementService;
        _classementReport = classementReport;
        _emargementReport = emargementReport;
        _dossierReport = dossierReport;
        _droitsReport = droitsReport;
        _securiteReport = securiteReport;
        _cicleExport = cicleExport;
        _listeEngagesReport = listeEngagesReport;
        _etiquettesReport = etiquettesReport;
        _parametresRepo = parametresRepo;
        _updateService = updateService;
        _license = license;
        _activation = activation;
        _clubsApi = clubsApi;
        _clubOrgRepo = clubOrgRepo;
        _refRepo = refRepo;
        _synchroLicencies = synchroLicencies;
        _faitRepo = faitRepo;
        _comiteRepo = comiteRepo;
        _cicleWeb = cicleWeb;
        _droitsBordereau = droitsBordereau;
        _transfertAura = transfertAura;
        _langue = langue;
        _dialogs = dialogs;
        _session = session;
        // The returned task is discarded, so navigation errors are handled inside NaviguerAsync,
        // which reports them through Message.
        _session.NavigationDemandee += cible => NaviguerAsync(cible);
        _session.ActivationDemandee += () => InstallerLicenceAsync();
        // Clears the content area only when the entries screen is the one currently shown, so a
        // close request from a hidden instance has no effect.
        _engagements.CloseRequested += (_, _) => { if (CurrentViewModel == _engagements) CurrentViewModel = null; };
        // Runs before any course is open, so the right-hand status and the menu flags have
        // meaningful values from the start.
        RafraichirLicence();
        RafraichirCourseInfo();
    }

    /// <summary>
    /// Derived from AucuneCourseOuverte; the NotifyPropertyChangedFor attribute on that field
    /// raises the change for this property.
    /// </summary>
    public bool CourseOuverte => !AucuneCourseOuverte;
    /// <summary>Vrai si une licence est installée et valide sur cette machine.</summary>
    public bool LicenceValide => _license.Etat.EstValide;
    /// <summary>
    /// Null when no holder is recorded; RafraichirLicence uses it as a fallback label when the
    /// licence number is missing.
    /// </summary>
    public string? TitulaireLicence => _license.Etat.Titulaire;

    [ObservableProperty] private string _courseInfo = "Aucune course ouverte";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CourseOuverte))]
    private bool _aucuneCourseOuverte = true;

    /// <summary>
    /// The initial text is replaced by RafraichirLicence in the constructor.
    /// </summary>
    [ObservableProperty] private string _statutDroite = "Mode simulation";
    [ObservableProperty] private string _message = string.Empty;

    /// <summary>Imprimante et options par défaut utilisées par « Paramètres Impression ».</summary>
    private readonly PrinterSettings _printerSettings = new();

    /// <summary>
    /// Each non-empty message restarts a 3.5 second countdown, after which EffacerMessage clears
    /// it; setting an empty message just stops the timer.
    /// </summary>
    partial void OnMessageChanged(string value)
    {
        _messageTimer?.Stop();
        if (string.IsNullOrEmpty(value)) return;
        _messageTimer ??= new DispatcherTimer();
        _messageTimer.Interval = TimeSpan.FromSeconds(3.5);
        // Removing the handler before adding it again keeps exactly one subscription, however many
        // messages are shown.
        _messageTimer.Tick -= EffacerMessage;
        _messageTimer.Tick += EffacerMessage;
        _messageTimer.Start();
    }

    /// <summary>
    /// Setting Message to empty re-enters OnMessageChanged, which stops the timer again and returns
    /// without restarting it.
    /// </summary>
    private void EffacerMessage(object? sender, EventArgs e)
    {
        _messageTimer?.Stop();
        Message = string.Empty;
    }

    [RelayCommand]
    private async Task NaviguerAsync(string cible)
    {
        // Unknown targets map to null and are ignored. "arrivee" opens the time-trial finish
        // screen when CourseEstClm is set, and the normal finish-entry screen otherwise.
        ObservableObject? vm = cible switch
        {
            "live" => _live,
            "engagements" => _engagements,
            "partants" => _partants,
            "depart" => _depart,
            "parametres" => _parametres,
            "cyclocross" => _cyclocross,
            "arrivee" => CourseEstClm ? _arriveeClm : _saisieArrivee,
            "classements" => _classements,
            "communique" => _communique,
            _ => null
        };
        if (vm is null) return;
        // Settings is the only target that can open without an active course.
        if (cible != "parametres" && _session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course (Accueil ▸ Ouvrir course).";
            return;
        }
        // The screen is shown before it loads, so it stays visible even when LoadAsync fails.
        CurrentViewModel = vm;
        try
        {
            // Only screens that implement IAsyncLoad are refreshed; the others are shown as they
            // are.
            if (vm is IAsyncLoad al) await al.LoadAsync();
            Message = string.Empty;
        }
        catch (Exception ex)
        {
            // The error is both shown to the user and appended to crash.log in the logs folder,
            // with a timestamp and the full exception.
            Message = $"Impossible d'ouvrir « {cible} » : {ex.Message}";
            // Any error while writing the log is swallowed, so logging can never hide the original
            // navigation error.
            try
            {
                File.AppendAllText(Path.Combine(DrareToPaths.LogsDirectory, "crash.log"),
                    $"{DateTime.Now:O} NAV {cible}{Environment.NewLine}{ex}{Environment.NewLine}{Environment.NewLine}");
            }
            catch
            {
            }
        }
        // Runs on success and failure alike, so the course label and menu flags stay in step with
        // the session.
        RafraichirCourseInfo();
    }

    [RelayCommand]
    private async Task OuvrirCourseAsync()
    {
        // The dialog updates the session itself; a false result means nothing was opened.
        if (!await _dialogs.OuvrirCourseAsync()) return;

        RafraichirCourseInfo();
        Message = $"Course ouverte : {_session.ActiveCourseNom}";
        // Reloads the screen already on display so that it shows the newly opened course.
        if (CurrentViewModel is IAsyncLoad al) await al.LoadAsync();
    }

    [RelayCommand] private Task OuvrirParametresAsync() => _dialogs.OuvrirParametresAsync();
    [RelayCommand] private Task OuvrirEngagementsAsync() => _dialogs.OuvrirEngagementsAsync();
    [RelayCommand]
    private async Task OuvrirCommunique()
    {
        // Each dialog command here follows the same pattern: without an active course, only a
        // message is shown and no dialog opens.
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        await _dialogs.OuvrirCommuniqueAsync();
    }
    [RelayCommand]
    private async Task OuvrirFaitsCourse()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        await _dialogs.OuvrirFaitsCourseAsync();
    }
    [RelayCommand]
    private async Task OuvrirPartantsAsync()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        await _dialogs.OuvrirPartantsAsync();
    }

    [RelayCommand]
    private async Task OuvrirDecalagesAsync()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        await _dialogs.OuvrirDecalagesAsync();
    }

    [RelayCommand]
    private async Task SupprimerClassement()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        // Deletion happens only after an explicit Yes; any other answer leaves the data untouched.
        if (MessageBox.Show("Supprimer entièrement le classement de cette course ?\n\nTous les passages (cyclo-cross et transpondeurs), le classement, les abandons et les hors-course seront effacés.",
            "Suppression du classement", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        // Passages are deleted first, then stage results; the session notification then lets
        // listeners refresh their results for this course.
        await _passageRepo.SupprimerTousPassagesAsync(_session.ActiveCourseId);
        await _resultatRepo.SupprimerToutAsync(_session.ActiveCourseId);
        _session.NotifierResultats(_session.ActiveCourseId);
        Message = "Classement supprimé.";
    }

    [RelayCommand]
    private void FermerCourse()
    {
        // An id of 0 means no course; RafraichirCourseInfo then sees no course and resets every
        // menu flag.
        _session.ActiveCourseId = 0;
        _session.ActiveCourseNom = string.Empty;
        CurrentViewModel = null;
        RafraichirCourseInfo();
        Message = "Course fermée.";
    }

    [RelayCommand]
    private async Task OuvrirImpressions()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        await _dialogs.OuvrirImpressionsAsync();
    }

    [RelayCommand]
    private Task ImprimerClassementAsync() => EditerAsync("classement", async (course, entete) =>
    {
        var classement = await _classementService.CalculerAsync(course.Id);
        var abrev = await AbreviationsAsync();
        return _classementReport.Generer(entete, classement, abreviations: abrev);
    });

    [RelayCommand]
    private Task ImprimerEmargementAsync() => EditerAsync("emargement", async (course, entete) =>
    {
        var lignes = await ChargerEmargementAsync(course.Id);
        // The row height in millimetres comes from the settings, so both sign-in sheet variants
        // use the same layout.
        var hauteur = (await _parametresRepo.GetAsync()).HauteurEmargementMm;
        return _emargementReport.Generer(entete, lignes, CategoriesCourse(course), SeriesCourse(course), vierge: false, hauteurLigneMm: hauteur);
    });

    [RelayCommand]
    private Task ImprimerEmargementViergeAsync() => EditerAsync("emargement-vierge", async (course, entete) =>
    {
        var lignes = await ChargerEmargementAsync(course.Id);
        var hauteur = (await _parametresRepo.GetAsync()).HauteurEmargementMm;
        // Same data as the filled sheet; only the vierge flag changes how the report renders it.
        return _emargementReport.Generer(entete, lignes, CategoriesCourse(course), SeriesCourse(course), vierge: true, hauteurLigneMm: hauteur);
    });

    /// <summary>
    /// The lookup is built from reference categories and series stored locally, so it only reflects
    /// data already pulled by MajDonneesAsync.
    /// </summary>
    private async Task<AbreviationsReference> AbreviationsAsync()
        => AbreviationsReference.Construire(await _refRepo.GetCategoriesAsync(), await _refRepo.GetSeriesAsync());

    /// <summary>Libellés des catégories de la course, dans l'ordre du paramétrage (saisie).</summary>
    private static List<string> CategoriesCourse(Course course)
        => course.Categories.Select(c => c.Libelle).ToList();

    /// <summary>Libellés des séries de la course, dans l'ordre du paramétrage (saisie).</summary>
    private static List<string> SeriesCourse(Course course)
        => course.Series.Select(s => s.Libelle).ToList();

    [RelayCommand]
    private async Task ImprimerListeEngages()
    {
        // Not routed through EditerAsync, because this report also takes the course header image
        // and a title and reports the number of entries.
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        try
        {
            var course = await _courseRepo.GetAsync(_session.ActiveCourseId);
            if (course is null) { Message = "Course introuvable."; return; }
            var engages = await _engagementRepo.GetByCourseAsync(course.Id);
            var abrev = AbreviationsReference.Construire(await _refRepo.GetCategoriesAsync(), await _refRepo.GetSeriesAsync());
            // Rows keep the order returned by the repository. A missing licence holder gives empty
            // names, and category and series go through the abbreviation lookup.
            var lignes = engages.Select(e => new EngageLigne(
                e.Dossard,
                e.Licencie?.Nom ?? string.Empty,
                e.Licencie?.Prenom ?? string.Empty,
                e.Licencie?.Club?.Nom,
                abrev.Categorie(e.Categorie),
                abrev.Serie(e.Serie))).ToList();
            // The preview file name is slug-plus-date, for example
            // "liste-engages-{slug}-{yyyyMMdd}.pdf".
            var doc = _listeEngagesReport.Generer(Entete(course), lignes, course.EnteteImage, "LISTE DES ENGAGES");
            _dialogs.AfficherApercu("Liste des engagés", doc, $"liste-engages-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
            Message = $"{lignes.Count} engagé(s).";
        }
        catch (Exception ex) { Message = $"Échec de l'édition : {ex.Message}"; }
    }

    [RelayCommand]
    private async Task ImprimerEtiquettesTranspondeurs()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        try
        {
            var course = await _courseRepo.GetAsync(_session.ActiveCourseId);
            if (course is null) { Message = "Course introuvable."; return; }
            var engages = await _engagementRepo.GetByCourseAsync(course.Id);
            // Labels are sorted by bib number so that they print in bib order, unlike the entries
            // list.
            var lignes = engages.OrderBy(e => e.Dossard).Select(e => new EtiquetteTranspondeur(
                e.Dossard,
                e.Licencie?.Nom ?? string.Empty,
                e.Licencie?.Prenom ?? string.Empty,
                e.Licencie?.Club?.Nom,
                e.NumeroTranspondeur)).ToList();
            // Only the course name is passed as header, with no full header as other documents
            // use.
            var doc = _etiquettesReport.Generer(course.Nom, lignes);
            _dialogs.AfficherApercu("Étiquettes transpondeurs", doc, $"etiquettes-transpondeurs-{DocumentExport.Slug(course.Nom)}.pdf");
        }
        catch (Exception ex) { Message = $"Échec de l'édition : {ex.Message}"; }
    }

    [RelayCommand]
    private Task ImprimerDossierOfficielAsync()
    {
        // The answer is captured before the shared editing flow runs and is carried into the
        // closure.
        var controleMedical = MessageBox.Show("Y a-t-il eu un contrôle médical ?", "Dossier officiel", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        return EditerAsync("dossier-officiel", async (course, entete) =>
        {
            var classement = await _classementService.CalculerAsync(course.Id);
            return _dossierReport.Generer(entete, await BuildDossierOfficielDataAsync(course, controleMedical), classement);
        });
    }

    [RelayCommand]
    private Task ImprimerDossierSecuriteAsync() => EditerAsync("dossier-securite",
        (course, entete) => Task.FromResult(_securiteReport.Generer(entete, BuildSecuriteData(course))));


    /// <summary>Transfert des documents de la course au comité (AURA ou Région Sud) : classement,
    /// export CICLE, fiche de reversement (AURA uniquement) et dossier officiel, regroupés dans
    /// une archive ({date}_{nom course}_compressé.zip).</summary>
    [RelayCommand]
    private async Task TransfererAuraAsync()
    {
        // The two variants differ in three ways: the request for the fee-transfer sheet, the extra
        // reversement PDF, and the sending of emails. All three hang off the aura flag below.
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        var aura = !TransfertRegionSud;
        var titre = Traductions.Instance[aura ? "BtnTransfertAura" : "BtnTransfertSud"];

        // In the aura variant the user must confirm the fee-transfer sheet is done; any answer but
        // Yes cancels before anything is loaded.
        if (aura && MessageBox.Show("Avez-vous complété la fiche de reversement (droits d'engagement) ?",
                titre, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { Message = "Transfert annulé : complétez d'abord la fiche de reversement."; return; }

        try
        {
            var course = await _courseRepo.GetAsync(_session.ActiveCourseId);
            if (course is null) { Message = "Course introuvable."; return; }
            // A jury president with a non-blank name is required before any document is built.
            if (!course.Officiels.Any(o => o.Role == RoleOfficiel.President && !string.IsNullOrWhiteSpace(o.NomPrenom)))
            { Message = "Transfert impossible : aucun président de jury renseigné (Arbitres)."; return; }

            Message = string.Empty;
            string rapport;
            // The waiting dialog is disposed when the using block ends, including when the
            // transfer throws, before the report or error is shown.
            using (_dialogs.AfficherAttente(aura
                ? $"{titre} en cours…\nDépôt FTP et envoi des courriels."
                : $"{titre} en cours…\nDépôt sur le serveur."))
            {
                // All building and sending runs on a thread-pool thread, keeping the UI thread
                // free while the waiting dialog is up.
                rapport = await Task.Run(async () =>
                {
                    var entete = Entete(course);
                    var classement = await _classementService.CalculerAsync(course.Id);
                    var engages = await _engagementRepo.GetByCourseAsync(course.Id);
                    // The ranking is treated as a lap-based time trial as soon as any stored stage
                    // result has a lap count above zero.
                    var clm = (await _resultatRepo.GetByCourseAsync(course.Id)).Any(r => r.NombreDeTours > 0);
                    var abrevTransfert = await AbreviationsAsync();
                    // The archived ranking contains only the scratch and out-of-classification
                    // sections, not the full document that ImprimerClassementAsync prints.
                    var classementPdf = _classementReport.Generer(entete, classement, clm,
                        SectionsClassement.Scratch | SectionsClassement.HorsClassement, abreviations: abrevTransfert).Pdf;
                    var ciclexlsx = ConstruireCicle(course, classement, engages);
                    // Fiche de reversement des droits d'engagement, jointe uniquement pour AURA.
                    var reversementPdf = aura
                        ? _droitsBordereau.Generer(entete, DroitsBordereauData.Depuis(RepartitionDroits.Calculer(engages, course.Type))).Pdf
                        : null;
                    // This dossier is always built with no medical check, unlike the printed
                    // version, which asks.
                    var dossierPdf = _dossierReport.Generer(entete, await BuildDossierOfficielDataAsync(course, controleMedical: false), classement).Pdf;

                    // Invalid file-name characters are replaced so that the course name can prefix
                    // every file in the archive.
                    var nom = NettoyerNom(course.Nom);
                    var fichiers = new List<FichierTransfert>
                    {
                        new($"{nom}_classement.pdf", classementPdf),
                        new($"{nom}_pour_cicle.xlsx", ciclexlsx),
                        new($"{nom}_dossier.pdf", dossierPdf),
                    };
                    // Inserting at index 2 gives the archive order classement, cicle, reversement,
                    // dossier.
                    if (reversementPdf is not null)
                        fichiers.Insert(2, new($"{nom}_reversement.pdf", reversementPdf));
                    var nomZip = $"{course.Date:yyyyMMdd}_{nom}_compressé.zip";
                    // Le classement est aussi fourni en fichier séparé, nommé comme dans l'archive.
                    var scratch = new FichierTransfert($"{nom}_classement.pdf", classementPdf);
                    // Comité de la course, d'après son code épreuve.
                    var (comiteCode, comiteNom) = await ComiteDeLaCourseAsync(course);
                    // The discipline label is "CLM" for time trials; other formats fall back to
                    // the course type label.
                    var infos = new InfosCourseTransfert(
                        course.Date,
                        course.Nom,
                        course.Lieu,
                        course.Format == FormatCourse.ContreLaMontre ? "CLM" : LibelleDiscipline(course.Type),
                        course.CodeEpreuve,
                        course.ClubOrganisateur?.Nom,
                        comiteCode,
                        comiteNom);
                    // Emails are requested only in the aura variant. The returned text is a report
                    // that is shown to the user as is.
                    return await _transfertAura.EnvoyerAsync(nomZip, fichiers, scratch, infos, envoyerCourriels: aura);
                });
            }
            // A report containing the ✗ mark is shown with a warning icon, and any other report
            // with an information icon.
            MessageBox.Show(rapport, titre, MessageBoxButton.OK,
                rapport.Contains('✗') ? MessageBoxImage.Warning : MessageBoxImage.Information);
            Message = $"{titre} terminé.";
        }
        catch (Exception ex) { Message = $"Échec du transfert : {ex.Message}"; }
    }

    /// <summary>
    /// Builds one export row per scratch ranking line, enriched from the matching entry's licence
    /// holder, and returns the bytes produced by the web export.
    /// </summary>
    private byte[] ConstruireCicle(Course course, ClassementCourse classement, IReadOnlyList<Engagement> engages)
    {
        // Keyed by engagement id, so every ranking line can find its licence holder; ToDictionary
        // throws if two entries share an id.
        var licencieParEngagement = engages.ToDictionary(e => e.Id, e => e.Licencie);
        var lignes = classement.Scratch.Select(l =>
        {
            // A ranking line with no matching entry gives a null holder, and the fallbacks below
            // then apply.
            var lic = licencieParEngagement.GetValueOrDefault(l.Coureur.EngagementId);
            // The UCI id comes from the ranking line first, then from the licence holder, then
            // empty. The last name falls back to the ranking's name, and the first name to empty.
            return new CicleLigne(
                l.Rang, l.Coureur.Dossard, l.Coureur.UciId ?? lic?.UciId ?? string.Empty,
                lic?.NumeroLicence ?? string.Empty, lic?.Nom ?? l.Coureur.Nom, lic?.Prenom ?? string.Empty,
                l.Coureur.Club, l.Coureur.Categorie ?? string.Empty, l.Coureur.Serie ?? string.Empty);
        }).ToList();
        // A missing event code is sent as an empty string.
        var epreuve = new CicleEpreuve(course.CodeEpreuve ?? string.Empty, course.Nom, course.Date, LibelleDiscipline(course.Type));
        return _cicleWeb.Generer(epreuve, lignes);
    }

    /// <summary>
    /// Each invalid file-name character becomes a hyphen and surrounding spaces are trimmed; for
    /// example "A/B " gives "A-B" on platforms where '/' is invalid.
    /// </summary>
    private static string NettoyerNom(string nom)
    {
        foreach (var c in Path.GetInvalidFileNameChars()) nom = nom.Replace(c, '-');
        return nom.Trim();
    }

    /// <summary>Comité (nom + code numérique) de l'organisateur de la course, via son code
    /// épreuve. Retombe sur le comité des paramètres si le code est absent ou inconnu.</summary>
    private async Task<(int? Code, string? Nom)> ComiteDeLaCourseAsync(Course course)
    {
        // The regex takes the first two digits after an optional C or c. For example "C41xxx"
        // yields "41", which is used only if a committee with that code exists.
        var comites = await _comiteRepo.GetAllAsync();
        var match = System.Text.RegularExpressions.Regex.Match((course.CodeEpreuve ?? string.Empty).Trim(),
            @"^[Cc]?(\d{2})");
        // A code that does not match, or that no committee knows, falls back to the committee code
        // from the settings, which may itself be null.
        int? code = match.Success && comites.Any(c => c.Code == match.Groups[1].Value)
            ? int.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)
            : (await _parametresRepo.GetAsync()).ComiteRegionalCode;

        // The name is looked up by the code's invariant string form; a null code gives a null key
        // and therefore a null name.
        var cle = code?.ToString(System.Globalization.CultureInfo.InvariantCulture);
        return (code, comites.FirstOrDefault(c => c.Code == cle)?.Nom);
    }

    /// <summary>
    /// Unlike ComiteDeLaCourseAsync, it reads only the committee from the settings and ignores the
    /// course's event code.
    /// </summary>
    private async Task<string?> ComiteNomAsync()
    {
        var parametres = await _parametresRepo.GetAsync();
        var code = parametres.ComiteRegionalCode?.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // With no committee code in the settings, no committee name is returned.
        if (string.IsNullOrEmpty(code)) return null;
        var comites = await _comiteRepo.GetAllAsync();
        return comites.FirstOrDefault(c => c.Code == code)?.Nom;
    }

    private async Task<DossierOfficielData> BuildDossierOfficielDataAsync(Course course, bool controleMedical)
    {
        var comite = await ComiteNomAsync();
        var engagements = await _engagementRepo.GetByCourseAsync(course.Id);
        // Maps each bib number to the UCI id of its first entry that has a non-blank one, so a
        // duplicate bib does not make ToDictionary throw.
        var uciParDossard = engagements
            .Where(e => !string.IsNullOrWhiteSpace(e.Licencie?.UciId))
            .GroupBy(e => e.Dossard)
            .ToDictionary(g => g.Key, g => g.First().Licencie!.UciId!);
        // An incident keeps its own UCI id when set. Otherwise it takes the id of its bib's entry,
        // or an empty string when the incident has no bib or the bib is unknown.
        var faits = (await _faitRepo.GetByCourseAsync(course.Id)).Select(f => new FaitDossier(
            f.Penalite,
            string.IsNullOrWhiteSpace(f.UciId) ? (f.Dossard is int d && uciParDossard.TryGetValue(d, out var u) ? u : string.Empty) : f.UciId!,
            f.NomPrenom,
            f.Fait)).ToList();

        // Officials, categories and series come straight from the course in their saved order,
        // along with the committee name and the medical-check answer.
        return new DossierOfficielData(
            BuildOfficiels(course),
            course.Categories.Select(c => c.Libelle).ToList(),
            course.Series.Select(s => s.Libelle).ToList(),
            controleMedical,
            comite,
            faits);
    }

    /// <summary>
    /// Distances and lap count are taken from the course as stored, together with the same
    /// officials list used in the official dossier.
    /// </summary>
    private DossierSecuriteData BuildSecuriteData(Course course) => new(
        course.DistanceKm, course.DistanceTourKm, course.NombreDeTours, BuildOfficiels(course));

    private static List<OfficielLigne> BuildOfficiels(Course course) => course.Officiels.Select(o => new OfficielLigne(
        LibelleRole(o.Role), o.NomPrenom, o.ComiteRegional, o.Qualification)).ToList();

    /// <summary>
    /// Shared header for every generated document; the club name is null when the course has no
    /// organising club.
    /// </summary>
    private static EnTeteClassement Entete(Course course) => new(
        course.Nom, course.Lieu, course.Date, course.CodeEpreuve, LibelleDiscipline(course.Type), course.ClubOrganisateur?.Nom);

    /// <summary>
    /// Any role not listed falls back to its enum name.
    /// </summary>
    private static string LibelleRole(RoleOfficiel role) => role switch
    {
        RoleOfficiel.President => "Président du jury",
        RoleOfficiel.Titulaire1 => "Arbitre titulaire 1",
        RoleOfficiel.Titulaire2 => "Arbitre titulaire 2",
        RoleOfficiel.JugeArrivee => "Juge à l'arrivée",
        RoleOfficiel.CommissaireMoto1 => "Commissaire moto 1",
        RoleOfficiel.CommissaireMoto2 => "Commissaire moto 2",
        RoleOfficiel.CommissaireMoto3 => "Commissaire moto 3",
        RoleOfficiel.Chronometreur1 => "Chronométreur 1",
        RoleOfficiel.Chronometreur2 => "Chronométreur 2",
        RoleOfficiel.InspecteurAntidopage => "Inspecteur antidopage",
        _ => role.ToString()
    };

    [RelayCommand]
    private async Task ImprimerDroitsEngagementAsync()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        await _dialogs.OuvrirDroitsEngagementAsync();
    }

    /// <summary>
    /// Rows keep the repository order. Category and series are passed raw, unlike the entries list,
    /// which abbreviates them.
    /// </summary>
    private async Task<IReadOnlyList<EmargementLigne>> ChargerEmargementAsync(int courseId)
    {
        var engages = await _engagementRepo.GetByCourseAsync(courseId);
        return engages.Select(e => new EmargementLigne(
            e.Dossard,
            e.Licencie?.Nom ?? string.Empty,
            e.Licencie?.Prenom ?? string.Empty,
            e.Licencie?.Club?.Nom ?? string.Empty,
            e.Licencie?.UciId,
            e.Licencie?.NumeroLicence,
            e.Categorie,
            e.Serie,
            e.Paye)).ToList();
    }

    /// <summary>
    /// Shared flow for previewed documents: it checks for a course, loads it, builds its header,
    /// runs the supplied generator, and opens the preview with a file name of the form
    /// "{prefixe}-{slug}-{yyyyMMdd}.pdf".
    /// </summary>
    private async Task EditerAsync(string prefixe, Func<Course, EnTeteClassement, Task<DocumentApercu>> generer)
    {
        if (_session.ActiveCourseId <= 0)
        {
            Message = "Ouvrez d'abord une course pour générer ce document.";
            return;
        }
        try
        {
            var course = await _courseRepo.GetAsync(_session.ActiveCourseId);
            // A course id that no longer exists is reported instead of being passed to the
            // generator.
            if (course is null) { Message = "Course introuvable."; return; }
            var doc = await generer(course, Entete(course));
            _dialogs.AfficherApercu(TitreApercu(prefixe), doc, $"{prefixe}-{DocumentExport.Slug(course.Nom)}-{course.Date:yyyyMMdd}.pdf");
        }
        catch (Exception ex)
        {
            Message = $"Échec de l'édition : {ex.Message}";
        }
    }

    /// <summary>
    /// Unlisted prefixes use the prefix itself as the preview title.
    /// </summary>
    private static string TitreApercu(string prefixe) => prefixe switch
    {
        "classement" => "Classement",
        "emargement" => "Émargement",
        "emargement-vierge" => "Émargement vierge",
        "dossier-officiel" => "Dossier officiel",
        "dossier-securite" => "Dossier sécurité",
        "droits-engagement" => "Droits d'engagement",
        _ => prefixe
    };

    /// <summary>
    /// Any other type falls back to its enum name.
    /// </summary>
    private static string LibelleDiscipline(TypeCourse type) => type switch
    {
        TypeCourse.Route => "Route",
        TypeCourse.CycloCross => "Cyclo-cross",
        TypeCourse.VTT => "VTT",
        _ => type.ToString()
    };

    [RelayCommand]
    private async Task RechercherMisesAJourAsync()
    {
        // The progress text shows until the service returns its own result text, which replaces
        // it.
        Message = "Recherche de mises à jour…";
        Message = await _updateService.RechercherEtAppliquerAsync();
    }

    [RelayCommand]
    private async Task DemanderLicenceAsync()
    {
        // A null entry means the dialog was cancelled.
        var saisie = _dialogs.SaisirDemandeLicence();
        if (saisie is null) return;
        bool ok;
        string texte;
        using (_dialogs.AfficherAttente("Envoi de la demande d'activation…"))
        {
            (ok, texte) = await Task.Run(
                () => _activation.EnvoyerDemandeAsync(saisie.Value.Titulaire, saisie.Value.Email, saisie.Value.Telephone, saisie.Value.Dongle));
        }
        MessageBox.Show(texte, "Demande d'activation", MessageBoxButton.OK, ok ? MessageBoxImage.Information : MessageBoxImage.Warning);
    }

    [RelayCommand]
    private async Task InstallerLicenceAsync()
    {
        // One dialog serves three choices: asking for a licence, revoking the current one, or
        // entering a key.
        var saisie = _dialogs.SaisirCleActivation();
        if (saisie is null) return;
        if (saisie.Value.Demande) { await DemanderLicenceAsync(); return; }
        if (saisie.Value.Revocation) { RevoquerLicence(); return; }
        var brut = saisie.Value.Cle;
        // A blank key ends the command without a message.
        if (string.IsNullOrWhiteSpace(brut)) return;
        LicenseInfo resultat;
        using (_dialogs.AfficherAttente("Activation en ligne…"))
        {
            // Activation happens online on a thread-pool thread; the result carries both the
            // message to show and the validity used for the icon.
            resultat = await Task.Run(() => _activation.ActiverAsync(brut));
        }
        MessageBox.Show(resultat.Message, "Activation de la licence", MessageBoxButton.OK,
            resultat.EstValide ? MessageBoxImage.Information : MessageBoxImage.Warning);
        // Updates the right-hand status whether activation succeeded or not.
        RafraichirLicence();
    }

    /// <summary>Retire la licence de ce poste pour pouvoir la réactiver ailleurs.</summary>
    private void RevoquerLicence()
    {
        // The number is read before revoking, since revocation changes the licence state that
        // holds it.
        var numero = _license.Etat.Numero;
        var resultat = _license.Revoquer();
        RafraichirLicence();
        // If the licence is still valid after the call, revocation did not take place, and the
        // service's message is shown as a warning.
        if (resultat.EstValide)
        {
            MessageBox.Show(resultat.Message, "Révocation de la licence", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // The message names the licence number only when one was known before revoking.
        var prefixe = string.IsNullOrWhiteSpace(numero) ? "La licence" : $"La licence « {numero} »";
        MessageBox.Show(
            $"{prefixe} a été révoquée sur ce poste : R-Cycling est repassé en version libre " +
            "(3 courses hors AURA, 10 engagés par course).\n\n" +
            "Pour réactiver cette clé sur un autre ordinateur, libérez d'abord le poste depuis l'administration : " +
            "https://licences.example/admin → ligne de la licence → « Libérer poste ».",
            "Révocation de la licence", MessageBoxButton.OK, MessageBoxImage.Information);
        Message = "Licence révoquée sur ce poste — version libre.";
    }

    /// <summary>
    /// TrimEnd drops the trailing space when the licence has neither a number nor a holder.
    /// </summary>
    private void RafraichirLicence()
        => StatutDroite = _license.Etat.EstValide
            ? ("Logiciel activé - Licence " + (_license.Etat.Numero ?? _license.Etat.Titulaire ?? string.Empty)).TrimEnd()
            : "Version libre (3 courses, 10 engagés)";

    [RelayCommand]
    private void ParametresImpression()
    {
        // The same PrinterSettings instance is passed on each call, so the chosen printer persists
        // for the life of this view model.
        try
        {
            using var dialog = new System.Windows.Forms.PrintDialog
            {
                PrinterSettings = _printerSettings,
                UseEXDialog = true,
                AllowSomePages = false,
                AllowSelection = false,
                AllowPrintToFile = true
            };
            // The message appears only when the dialog is confirmed with OK.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                Message = $"Imprimante configurée : {_printerSettings.PrinterName}";
        }
        catch (Exception ex)
        {
            Message = $"Impossible d'ouvrir les paramètres d'impression : {ex.Message}";
        }
    }

    /// <summary>Synchronise les licenciés en arrière-plan au lancement, si le réseau est disponible.</summary>
    public void SynchroniserLicenciesAuDemarrage()
    {
        // Without a network nothing starts and _synchroDemarrage stays null.
        if (!NetworkInterface.GetIsNetworkAvailable()) return;
        // The task is kept so MajDonneesAsync can wait for it; every exception is caught and
        // logged inside, so awaiting it does not throw.
        _synchroDemarrage = Task.Run(async () =>
        {
            try
            {
                var r = await _synchroLicencies.SynchroniserAsync();
                Journal.Ecrire($"Licenciés (lancement) : {r.Ajoutes}+/{r.Modifies}~/{r.Envoyes}↑");
            }
            catch (Exception ex) { Journal.Ecrire("Licenciés (lancement) : non synchronisés — " + ex.Message); }
        });
    }

    /// <summary>Tire du serveur les clubs, catégories, séries, grilles, prix de la fédération
    /// et licenciés.</summary>
    [RelayCommand]
    private async Task MajDonneesAsync()
    {
        // Steps run one after another in a fixed order; each records a count line or an error, and
        // later steps still run when an earlier one fails.
        Message = "Mise à jour des données en cours…";
        var comptes = new List<string>();
        var erreurs = new List<string>();

        // Local helper that turns one step's failure into an entry in erreurs instead of ending
        // the whole update.
        async Task Etape(string nom, Func<Task<string>> action)
        {
            try { comptes.Add(await action()); }
            catch (Exception ex) { erreurs.Add($"{nom} : {Journal.Cause(ex)}"); }
        }

        await Etape("Clubs", async () =>
        {
            // Server records are mapped to local entities before syncing. The result reports
            // added, updated and removed counts, for example "Clubs : 3+/1~/0-".
            var clubs = (await _clubsApi.GetClubsOrganisateursAsync())
                .Select(d => new ClubOrganisateur { Id = d.Id, Nom = d.Nom, CodeComite = d.Comite, Pays = d.Pays }).ToList();
            var (ajoutes, majs, retires) = await _clubOrgRepo.SynchroniserAsync(clubs);
            return $"Clubs : {ajoutes}+/{majs}~/{retires}-";
        });

        await Etape("Catégories", async () =>
        {
            // Categories, series, grids and prizes are upserted, and their messages report only
            // added and updated counts.
            var cats = (await _clubsApi.GetCategoriesAsync())
                .Select(d => new CategoriePossible { Id = d.Id, Ordre = d.Ordre, Nom = d.Nom, Abrev1 = d.Abrev1, Abrev2 = d.Abrev2, Pays = d.Pays, EstActif = d.EstActif }).ToList();
            var (ajoutes, majs) = await _refRepo.UpsertCategoriesAsync(cats);
            return $"Catégories : {ajoutes}+/{majs}~";
        });

        await Etape("Séries", async () =>
        {
            var series = (await _clubsApi.GetSeriesAsync())
                .Select(d => new SeriePossible { Id = d.Id, Ordre = d.Ordre, Nom = d.Nom, Abrev1 = d.Abrev1, Abrev2 = d.Abrev2, Pays = d.Pays, EstActif = d.EstActif }).ToList();
            var (ajoutes, majs) = await _refRepo.UpsertSeriesAsync(series);
            return $"Séries : {ajoutes}+/{majs}~";
        });

        await Etape("Grilles", async () =>
        {
            var grilles = (await _clubsApi.GetGrillesAsync())
                .Select(d => new GrilleDePrixFfc { Id = d.Id, Nom = d.Nom, OrdreClassement = d.Ordre, NombrePrix = d.NombrePrix, Pays = d.Pays }).ToList();
            var (ajoutes, majs) = await _refRepo.UpsertGrillesAsync(grilles);
            return $"Grilles : {ajoutes}+/{majs}~";
        });

        await Etape("Prix fédération", async () =>
        {
            var prix = (await _clubsApi.GetPrixFederationAsync())
                .Select(d => new PrixFederation { Id = d.Id, GrilleId = d.Grille, Place = d.Place, Prix = d.Prix }).ToList();
            var (ajoutes, majs) = await _refRepo.UpsertPrixAsync(prix);
            return $"Prix féd. : {ajoutes}+/{majs}~";
        });

        // Attend l'éventuelle synchro de lancement avant d'en relancer une autre.
        if (_synchroDemarrage is not null) await _synchroDemarrage;
        await Etape("Licenciés", async () =>
        {
            var r = await _synchroLicencies.SynchroniserAsync();
            return $"Licenciés : {r.Ajoutes}+/{r.Modifies}~/{r.Envoyes}↑";
        });

        // Every step's outcome, successes and failures, goes to the log before the user is told.
        Journal.Ecrire("Mise à jour des données — " + string.Join(" · ", comptes.Concat(erreurs.Select(e => "ÉCHEC " + e))));
        // With no failures, a one-line summary of all counts is shown in the status message.
        if (erreurs.Count == 0)
        {
            Message = "Données mises à jour — " + string.Join(" · ", comptes) + ".";
            return;
        }
        // With failures, the status gives the number of failed steps, and a box lists each error,
        // the successful steps and the log file path.
        Message = $"Mise à jour incomplète — {erreurs.Count} étape(s) en échec.";
        MessageBox.Show(
            "Certaines données n'ont pas pu être mises à jour :\n\n" + string.Join("\n", erreurs)
            + (comptes.Count > 0 ? "\n\nÉtapes réussies :\n" + string.Join("\n", comptes) : string.Empty)
            + "\n\nSi l'accès au serveur est en cause, vérifiez qu'une connexion sortante vers\n« http://203.0.113.10:8080"
            + " » est autorisée sur ce poste.\n\nDétail enregistré dans : " + Journal.Fichier,
            "Mise à jour des données", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    [RelayCommand]
    private async Task OuvrirAccueilAsync()
        => await _dialogs.AfficherAccueilAsync();

    [RelayCommand]
    private void OuvrirAstuceImport()
        => _dialogs.AfficherAstuceImport();

    [RelayCommand]
    private void ImporterAncienneVersion()
        => _dialogs.ImporterAncienneVersion();
    [RelayCommand]
    private void Info(string libelle) => Message = $"« {libelle} » — fonctionnalité à venir.";

    [RelayCommand]
    private void OuvrirManuel()
    {
        try
        {
            // The manual is an embedded resource; if it is missing, the exception below turns into
            // a status message.
            using var rs = typeof(ShellViewModel).Assembly.GetManifestResourceStream("DrareTo.App.manuel.pdf")
                           ?? throw new InvalidOperationException("manuel absent de cette version.");
            using var ms = new MemoryStream();
            rs.CopyTo(ms);
            // un fichier par version : le manuel déjà extrait est rouvert tel quel s'il est identique
            var nomFichier = $"R-Cycling-manuel-{VersionAffichee.Courante()}.pdf";
            var chemin = Path.Combine(DrareToPaths.ExportsDirectory, nomFichier);
            // A file already extracted for this version is reopened only when its size matches the
            // resource; otherwise the resource is written out again and opened.
            if (File.Exists(chemin) && new FileInfo(chemin).Length == ms.Length)
                Process.Start(new ProcessStartInfo(chemin) { UseShellExecute = true });
            else
                DocumentExport.EcrireEtOuvrir(ms.ToArray(), nomFichier);
        }
        catch (Exception ex) { Message = $"Impossible d'ouvrir le manuel : {ex.Message}"; }
    }

    [RelayCommand]
    private void OuvrirAPropos() => _dialogs.OuvrirAPropos();

    [RelayCommand]
    private void ChangerLangue(string code)
    {
        // The message shows the label the language service reports after the change.
        _langue.Definir(code);
        Message = $"Langue : {_langue.Libelle}.";
    }

    [RelayCommand]
    private static void Quitter() => System.Windows.Application.Current.Shutdown();

    public async Task RafraichirCourseAsync()
    {
        // RafraichirCourseInfo starts a type load without waiting for it; the await that follows
        // lets callers know the menu flags are current once this task completes.
        RafraichirCourseInfo();
        await ChargerTypeCourseAsync();
    }

    private void RafraichirCourseInfo()
    {
        // A course counts as open only when it has a positive id and a non-blank name.
        var ouvert = _session.ActiveCourseId > 0 && !string.IsNullOrWhiteSpace(_session.ActiveCourseNom);
        CourseInfo = ouvert ? _session.ActiveCourseNom : "Aucune course ouverte";
        AucuneCourseOuverte = !ouvert;
        // Hors course : le type est inconnu, donc les menus contextuels restent neutres.
        if (!ouvert)
        {
            CourseEstCycloCross = false;
            CourseEstClm = false;
            AuraVisible = false;
            TransfertVisible = false;
            TransfertRegionSud = false;
            return;
        }
        // Started without awaiting, so the constructor and navigation can call this synchronously.
        _ = ChargerTypeCourseAsync();
    }

    [RelayCommand]
    private async Task OuvrirHeuresDepart()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        // Start times apply only to time-trial courses, according to the flag set by
        // ChargerTypeCourseAsync.
        if (!CourseEstClm) { Message = "Les heures de départ sont réservées aux contre-la-montre."; return; }
        await _dialogs.OuvrirHeuresDepartAsync();
    }

    [RelayCommand]
    private async Task OuvrirGrille()
    {
        if (_session.ActiveCourseId <= 0) { Message = "Ouvrez d'abord une course."; return; }
        // The starting grid applies only to cyclo-cross courses.
        if (!CourseEstCycloCross) { Message = "La grille de départ est réservée aux courses de cyclo-cross."; return; }
        await _dialogs.OuvrirGrilleCxAsync();
    }

    [RelayCommand]
    private void OuvrirImportRankingCx()
    {
        // Only an explicit false result triggers the message; any other result leaves the status
        // unchanged.
        var resultat = _dialogs.OuvrirImportRankingCx();
        if (resultat == false)
            Message = "Mot de passe incorrect : import des ranking CX Aura refusé.";
    }

    /// <summary>Type, format et comité de la course ouverte, qui pilotent les menus contextuels.</summary>
    private async Task ChargerTypeCourseAsync()
    {
        // If the course cannot be found, every flag below becomes false, since the code is then
        // empty and matches no prefix.
        var course = await _courseRepo.GetAsync(_session.ActiveCourseId);
        CourseEstCycloCross = course is not null && course.Type == TypeCourse.CycloCross;
        CourseEstClm = course is not null && course.Format == FormatCourse.ContreLaMontre;
        var code = (course?.CodeEpreuve ?? string.Empty).Trim();
        // A code matches with a C prefix in either case or with the bare digits; for example
        // "c41…" and "41…" both set AuraVisible.
        AuraVisible = CommencePar("41");
        TransfertRegionSud = CommencePar("53");
        // The transfer menu shows for either committee; TransfertRegionSud then picks the variant
        // in TransfererAuraAsync.
        TransfertVisible = AuraVisible || TransfertRegionSud;

        bool CommencePar(string comite)
            => code.StartsWith("C" + comite, StringComparison.OrdinalIgnoreCase) || code.StartsWith(comite, StringComparison.Ordinal);
    }
    }

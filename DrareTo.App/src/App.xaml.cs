/*
 * Starts the WPF application on a generic .NET host. OnStartup first creates the folders and
 * installs exception handlers that append to crash.log. It then builds the host, whose
 * ConfigureServices registers persistence, the decoder chain, repositories, reports and view
 * models, and initializes the database before anything reads from it. The saved decoder settings
 * are copied into the DecoderRuntime singleton, which the IDecoderTransport factory reads when it
 * is first resolved. After that, the app either runs the capture mode, which closes the app
 * itself, or shows the shell window, starts an update check and warns about a licence near its
 * end. OnExit checkpoints the database and disposes the host.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using DrareTo.Application.Classements;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.Application.Imports;
using DrareTo.Application.Licencies;
using DrareTo.Application.Passages;
using DrareTo.Application.Sync;
using DrareTo.Application.Transpondeurs;
using DrareTo.Infrastructure.Export;
using DrareTo.Infrastructure.Import;
using DrareTo.Infrastructure.Persistence;
using DrareTo.Timing.Chrono;
using DrareTo.App.ViewModels;
using DrareTo.Timing.Parsing;
using DrareTo.Timing.Service;
using DrareTo.Timing.Transport;

using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Threading;

namespace DrareTo.App;

/// <summary>
/// Point d'entrée WPF : construit l'hôte .NET (configuration, services), initialise la base de
/// données et ouvre la fenêtre principale.
/// </summary>
public partial class App : System.Windows.Application
{
    /// <summary>Hôte .NET contenant le conteneur d'injection de dépendances et les services en arrière-plan.</summary>
    private IHost? _host;

    /// <inheritdoc />
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Runs before any handler is hooked, so the logs folder that JournaliserCrash writes to
        // already exists when the first exception can arrive.
        DrareToPaths.EnsureDirectories();

        // Filet de sécurité : aucune exception non gérée (UI, infra, fond) ne provoque de « crash » silencieux.
        DispatcherUnhandledException += (_, args) =>
        {
            // Only covers exceptions raised on the UI dispatcher thread; background exceptions
            // reach the AppDomain handler below instead.
            JournaliserCrash(args.Exception);
            MessageBox.Show(
                $"Une erreur inattendue est survenue :\n\n{args.Exception.Message}\n\n" +
                $"Détails enregistrés dans : {DrareToPaths.LogsDirectory}",
                "R-Cycling — Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the application running after the message box
            // instead of letting WPF terminate it.
            args.Handled = true;
        };
        // This handler can only log, because the runtime still ends the process after an
        // AppDomain-level unhandled exception. A thrown object that is not an Exception becomes
        // null and is ignored by JournaliserCrash.
        AppDomain.CurrentDomain.UnhandledException += (_, args) => JournaliserCrash(args.ExceptionObject as Exception);

        // The content root and the appsettings.json path both point at the executable's folder.
        // Because the file is optional, a missing file only leaves keys such as
        // Import:ExportHfPath or Activation:Url unset.
        _host = Host.CreateDefaultBuilder()
            .UseContentRoot(AppContext.BaseDirectory)
            .ConfigureAppConfiguration(c =>
                c.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true))
            .ConfigureServices((ctx, services) => ConfigureServices(ctx, services))
            .Build();

        // Base de données AVANT le décodeur : un échec s'affiche ici en message utilisateur,
        // au lieu d'une exception non gérée au milieu du démarrage.
        try
        {
            // The bootstrapper is a singleton built with the database path and the backups folder
            // passed in ConfigureServices.
            var bootstrapper = _host.Services.GetRequiredService<DatabaseBootstrapper>();
            // Blocking on the UI thread is deliberate here so the schema is ready before any
            // repository is used. GetAwaiter().GetResult rethrows the original exception rather
            // than an AggregateException, so ex.Message below is the real cause.
            bootstrapper.InitializeAsync().GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "R-Cycling — Erreur de base de données",
                MessageBoxButton.OK, MessageBoxImage.Error);
            // Exit code 1 marks the database failure. The return skips window creation, and OnExit
            // still runs and disposes the host.
            Shutdown(1);
            return;
        }

        // Connexion décodeur : le profil enregistré dans les paramètres fixe le mode et l'adresse.
        var parametres = _host.Services.GetRequiredService<DrareTo.Application.Parametres.IParametresRepository>().GetAsync().GetAwaiter().GetResult();
        var runtime = _host.Services.GetRequiredService<DrareTo.App.Hosting.DecoderRuntime>();
        // Any mode other than "Udp" in any letter case, including null or empty, selects the
        // simulated transport.
        runtime.Reseau = string.Equals(parametres.DecoderMode, "Udp", StringComparison.OrdinalIgnoreCase);
        runtime.Host = parametres.DecoderHost;
        // These three values must be set before IDecoderTransport is first resolved, since its
        // singleton factory reads them only once.
        runtime.Port = parametres.DecoderPort;

        // Le journal des trames du décodeur est créé dès le démarrage.
        _host.Services.GetRequiredService<DrareTo.App.Hosting.DecoderTraceLog>();

        // Langue d'affichage : résolue AVANT la première fenêtre.
        _host.Services.GetRequiredService<DrareTo.App.Hosting.LanguageService>();

        // Mode captures : l'application n'ouvre aucune fenêtre principale, produit les captures,
        // puis se ferme seule.
        var dossierCaptures = DrareTo.App.Hosting.ModeCaptures.DossierDemande(e.Args);
        // DossierDemande returns null when the command-line arguments do not request capture mode,
        // so the normal window path follows.
        if (dossierCaptures is not null)
        {
            // With no main window to close, OnExplicitShutdown keeps the app alive until
            // ExecuterCapturesAsync calls Shutdown in its finally block.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Started without awaiting, so OnStartup returns at once while the captures run on the
            // dispatcher.
            _ = ExecuterCapturesAsync(dossierCaptures, DrareTo.App.Hosting.ModeCaptures.Silencieux(e.Args));
            return;
        }

        var window = _host.Services.GetRequiredService<ShellWindow>();
        // MainWindow is assigned before Show so that OnMainWindowClose ties the process lifetime
        // to this shell window.
        MainWindow = window;
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        window.Show();

        // Vérification de mise à jour en arrière-plan.
        _ = VerifierMisesAJourAsync(_host.Services.GetRequiredService<DrareTo.App.Hosting.UpdateService>());

        // Licence : prévenir l'organisateur dès qu'elle approche de son terme.
        var infoLicence = _host.Services.GetRequiredService<DrareTo.Application.Licensing.ILicenseService>().Etat;
        // Only a valid licence that carries an expiry date can trigger the warning; a licence
        // without a date never does.
        if (infoLicence.EstValide && infoLicence.Expiration is { } fin)
        {
            // The difference of day numbers counts whole calendar days. For example, an expiry day
            // number of 1000 and today at 985 gives 15. A past date on a licence still reported as
            // valid would give a negative count.
            var joursRestants = fin.DayNumber - DateOnly.FromDateTime(DateTime.Today).DayNumber;
            // The limit is inclusive, so a licence with exactly 30 days left is warned about,
            // while one with 31 is not.
            if (joursRestants <= 30)
            {
                MessageBox.Show($"Votre licence R-Cycling expire dans {joursRestants} jour(s) (le {fin:dd/MM/yyyy}).\n" +
                                "Pensez à la renouveler.",
                                "Licence R-Cycling", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }

    /// <summary>
    /// Most services are singletons, so one instance per process is shared by every view.
    /// Repositories get contexts from the singleton DbContext factory rather than a scoped context.
    /// Transient view models give each resolution fresh state.
    /// </summary>
    private static void ConfigureServices(HostBuilderContext ctx, IServiceCollection services)
    {
        // Read once so the connection string and the bootstrapper's backup logic use the same
        // file.
        var dbPath = DrareToPaths.DatabasePath;

        // Persistance : fabrique de contextes SQLite + initialisation de la base.
        services.AddDbContextFactory<DrareToDbContext>(
            o => o.UseSqlite($"Data Source={dbPath}")
                  .AddInterceptors(new SqlitePragmaInterceptor()),
            ServiceLifetime.Singleton);
        // A factory is used because the bootstrapper needs the plain path and the backups folder
        // besides the injected context factory.
        services.AddSingleton<DatabaseBootstrapper>(sp => new DatabaseBootstrapper(
            sp.GetRequiredService<IDbContextFactory<DrareToDbContext>>(),
            dbPath,
            DrareToPaths.BackupsDirectory));

        // Décodeur : parser + runtime (mode et connexion actifs) + transport (UDP ou simulation) + service.
        services.AddSingleton<ChronelecFrameParser>();
        services.AddSingleton<DrareTo.App.Hosting.DecoderRuntime>();
        // The lambda runs on first resolution and reads DecoderRuntime at that moment. Later
        // changes to Reseau, Host or Port do not replace the created transport.
        services.AddSingleton<IDecoderTransport>(sp =>
        {
            var runtime = sp.GetRequiredService<DrareTo.App.Hosting.DecoderRuntime>();
            return runtime.Reseau
                ? new UdpDecoderTransport(new DecoderOptions { Host = runtime.Host, Port = runtime.Port, Mode = TransportMode.Udp })
                : new SimulatedDecoderTransport();
        });
        // The timing service receives the same transport and parser singletons registered just
        // above.
        services.AddSingleton<ITimingService>(sp =>
            new ChronelecTimingService(sp.GetRequiredService<IDecoderTransport>(), sp.GetRequiredService<ChronelecFrameParser>()));

        // Journal des trames du décodeur.
        services.AddSingleton<DrareTo.App.Hosting.DecoderTraceLog>();

        // Repositories (lecture/écriture) et processeur de passages.
        services.AddSingleton<IPassageRepository, EfPassageRepository>();
        services.AddSingleton<ICourseRepository, EfCourseRepository>();
        services.AddSingleton<IEngagementRepository, EfEngagementRepository>();
        services.AddSingleton<DrareTo.Application.Classements.IResultatEtapeRepository, DrareTo.Infrastructure.Persistence.EfResultatEtapeRepository>();
        services.AddSingleton<DrareTo.Application.Courses.IFaitDeCourseRepository, DrareTo.Infrastructure.Persistence.EfFaitDeCourseRepository>();

        services.AddSingleton<ILicencieRepository, EfLicencieRepository>();
        services.AddSingleton<DrareTo.Application.Courses.IGrilleDePrixRepository, DrareTo.Infrastructure.Persistence.EfGrilleDePrixRepository>();
        services.AddSingleton<ITranspondeurRepository, EfTranspondeurRepository>();
        services.AddSingleton<ITranspondeurImport, DrareTo.Infrastructure.Import.TranspondeurXlsxImport>();
        services.AddSingleton<ISynchroLicencies, SynchroLicencies>();
        services.AddSingleton<ITranspondeurExport, DrareTo.Infrastructure.Export.TranspondeurXlsxExport>();

        services.AddSingleton<DrareTo.Application.Parametres.IParametresRepository, DrareTo.Infrastructure.Persistence.EfParametresRepository>();
        services.AddSingleton<DrareTo.Application.Imports.IFfcImportService, DrareTo.Infrastructure.Import.EfFfcImportService>();
        // CheminConfigure is null when Import:ExportHfPath is absent from configuration.
        services.AddSingleton<DrareTo.Infrastructure.Import.ExportHfRunner>(_ => new DrareTo.Infrastructure.Import.ExportHfRunner
        {
            CheminConfigure = ctx.Configuration["Import:ExportHfPath"]
        });
        services.AddSingleton<DrareTo.Application.Imports.IAncienneVersionImport, DrareTo.Infrastructure.Import.EfAncienneVersionImport>();

        // Grilles de départ cyclo-cross : une seule instance sert les deux interfaces.
        services.AddSingleton<DrareTo.Infrastructure.Depart.GrilleCxService>();
        // Both interfaces forward to the concrete singleton, so they share one GrilleCxService.
        // Mapping each interface to the class directly would create two independent instances.
        services.AddSingleton<DrareTo.Application.Depart.IGrilleCxService>(sp =>
            sp.GetRequiredService<DrareTo.Infrastructure.Depart.GrilleCxService>());
        services.AddSingleton<DrareTo.Infrastructure.Depart.IServeurGrillesCx>(sp =>
            sp.GetRequiredService<DrareTo.Infrastructure.Depart.GrilleCxService>());
        services.AddSingleton<DrareTo.Application.Depart.IRankingCxImport, DrareTo.Infrastructure.Depart.RankingCxImport>();

        // Licence : liée à l'empreinte de la machine.
        var empreinteMachine = DrareTo.App.Hosting.MachineIdentite.Empreinte();
        services.AddSingleton<DrareTo.Application.Licensing.ILicenseService>(_ =>
            new DrareTo.Infrastructure.Licensing.FileLicenseService(empreinteMachine: empreinteMachine));
        services.AddSingleton<DrareTo.Application.Licensing.IActivationService>(sp =>
            new DrareTo.Infrastructure.Licensing.ActivationService(
                sp.GetRequiredService<HttpClient>(),
                sp.GetRequiredService<DrareTo.Application.Licensing.ILicenseService>(),
                ctx.Configuration["Activation:Url"] ?? "https://licences.example/activation",
                empreinteMachine));

        // Comités régionaux
        services.AddSingleton<DrareTo.Application.Comites.IComiteRegionalRepository, DrareTo.Infrastructure.Persistence.EfComiteRegionalRepository>();

        // Synchronisation clubs-server : table locale des clubs organisateurs, client annuaire
        services.AddSingleton<IClubOrganisateurRepository, EfClubOrganisateurRepository>();
        services.AddSingleton<DrareTo.Application.Sync.IReferenceRepository, DrareTo.Infrastructure.Persistence.EfReferenceRepository>();
        services.AddSingleton<DrareTo.Application.Parametres.IAdresseMailRepository, DrareTo.Infrastructure.Persistence.EfAdresseMailRepository>();
        // A single HttpClient instance is shared; the activation service above receives this one.
        services.AddSingleton<HttpClient>();
        services.AddSingleton<IClubsServerApi, DrareTo.App.Hosting.HttpClubsServerApi>();
        services.AddSingleton<PassageProcessingOptions>();
        // The processor is constructed explicitly so that its options come from the
        // PassageProcessingOptions singleton through the named options parameter.
        services.AddSingleton(sp => new PassageProcessor(
            sp.GetRequiredService<IPassageRepository>(),
            options: sp.GetRequiredService<PassageProcessingOptions>()));

        // Classements
        services.AddSingleton<IClassementService, ClassementService>();
        services.AddSingleton<IClassementReport, DrareTo.Reporting.ClassementReport>();
        services.AddSingleton<DrareTo.Application.Reporting.IClassementClmReport, DrareTo.Reporting.ClassementClmReport>();
        services.AddSingleton<DrareTo.Application.Courses.TransfertCourseService>();
        services.AddSingleton<DrareTo.Application.Reporting.IClassementXlsxExport, DrareTo.Infrastructure.Export.ClassementXlsxExport>();
        services.AddSingleton<DrareTo.Application.Depart.IPenduleXlsxExport, DrareTo.Infrastructure.Export.PenduleXlsxExport>();
        services.AddSingleton<DrareTo.Application.Reporting.IClassementOfficieuxReport, DrareTo.Reporting.ClassementOfficieuxReport>();
        services.AddSingleton<DrareTo.Application.Reporting.IGrilleCxReport, DrareTo.Reporting.GrilleCxReport>();
        services.AddSingleton<DrareTo.Application.Classements.IClassementScratchReport, DrareTo.Reporting.ClassementScratchReport>();
        services.AddSingleton<DrareTo.Application.Classements.IClassementPresseReport, DrareTo.Reporting.ClassementPresseReport>();
        services.AddSingleton<DrareTo.Application.Classements.IPassagesTourReport, DrareTo.Reporting.PassagesTourReport>();
        services.AddSingleton<DrareTo.Application.Classements.IPrixFfcReport, DrareTo.Reporting.PrixFfcReport>();
        services.AddSingleton<DrareTo.Application.Classements.IClassementEquipeReport, DrareTo.Reporting.ClassementEquipeReport>();

        // Imprimés
        services.AddSingleton<DrareTo.Application.Reporting.IDroitsBordereauReport, DrareTo.Reporting.DroitsBordereauReport>();
        services.AddSingleton<DrareTo.Application.Reporting.IEmargementReport, DrareTo.Reporting.EmargementReport>();
        services.AddSingleton<DrareTo.Application.Reporting.IListeEngagesReport, DrareTo.Reporting.ListeEngagesReport>();
        services.AddSingleton<DrareTo.Application.Reporting.IEtiquettesTranspondeursReport, DrareTo.Reporting.EtiquettesTranspondeursReport>();
        services.AddSingleton<DrareTo.Application.Reporting.IDossierOfficielReport, DrareTo.Reporting.DossierOfficielReport>();
        services.AddSingleton<DrareTo.Application.Reporting.ICommuniqueReport, DrareTo.Reporting.CommuniqueReport>();
        services.AddSingleton<DrareTo.Application.Reporting.IDroitsEngagementReport, DrareTo.Reporting.DroitsEngagementReport>();
        services.AddSingleton<DrareTo.Application.Reporting.IDossierSecuriteReport, DrareTo.Reporting.DossierSecuriteReport>();
        services.AddSingleton<DrareTo.Application.Reporting.IManuelUtilisateurReport, DrareTo.Reporting.ManuelUtilisateurReport>();
        services.AddSingleton<DrareTo.Application.Reporting.ICicleExport, DrareTo.Reporting.CicleExport>();
        services.AddSingleton<DrareTo.Application.Imports.ICicleWebExport, DrareTo.Infrastructure.Export.CicleWebExport>();

        // Transfert AURA
        services.AddSingleton<DrareTo.Application.Transfert.ITransfertAura, DrareTo.Infrastructure.Transfert.TransfertAura>();

        // Services de l'application WPF.
        services.AddSingleton<DrareTo.App.Hosting.AppSession>();
        services.AddSingleton<DrareTo.App.Hosting.LanguageService>();
        services.AddSingleton<DrareTo.App.Hosting.ChronoService>();
        services.AddSingleton<DrareTo.App.Hosting.UpdateService>();
        services.AddSingleton<DrareTo.App.Hosting.IDialogService, DrareTo.App.Hosting.DialogService>();

        // ViewModels
        services.AddSingleton<LiveViewModel>();
        services.AddSingleton<CoursesViewModel>();
        services.AddSingleton<EngagementsViewModel>();
        services.AddSingleton<DepartViewModel>();
        services.AddTransient<PartantsViewModel>();
        services.AddTransient<DecalageEditViewModel>();
        services.AddTransient<HeureDepartEditViewModel>();
        services.AddTransient<ResultatEditViewModel>();
        services.AddTransient<DistanceEditViewModel>();
        services.AddTransient<SaisiePassageViewModel>();
        services.AddTransient<GrilleCxViewModel>();
        services.AddTransient<RankingCxViewModel>();
        services.AddTransient<SaisieArriveeViewModel>();
        services.AddTransient<ArriveeTempsViewModel>();
        services.AddSingleton<ParametresViewModel>();
        services.AddSingleton<CycloCrossViewModel>();
        services.AddSingleton<ArriveeViewModel>();
        services.AddSingleton<ClassementsViewModel>();
        services.AddSingleton<CommuniqueViewModel>();
        services.AddTransient<FaitsCourseViewModel>();
        services.AddTransient<ImpressionsViewModel>();
        services.AddTransient<DroitsEngagementSaisieViewModel>();
        services.AddTransient<CourseEditViewModel>();
        services.AddTransient<GrillesViewModel>();
        services.AddTransient<TranspondeursViewModel>();
        services.AddTransient<EmailsViewModel>();
        services.AddTransient<GrillesFfcViewModel>();
        services.AddTransient<GrilleEditViewModel>();
        services.AddTransient<PrixEditViewModel>();
        services.AddTransient<TranspondeurEditViewModel>();
        services.AddTransient<EngagementManuelViewModel>();
        services.AddTransient<HeuresDepartViewModel>();
        services.AddSingleton<ArriveeClmViewModel>();
        // A singleton, so every consumer shares the same chrono tag state.
        services.AddSingleton<DrareTo.Timing.Chrono.IChronoTag, DrareTo.Timing.Chrono.ChronoTag>();
        services.AddTransient<EngagementLicenceViewModel>();
        services.AddTransient<FfcImportViewModel>();
        services.AddTransient<AncienImportViewModel>();
        services.AddTransient<CategoriesViewModel>();
        services.AddTransient<SeriesViewModel>();
        services.AddTransient<ParametragesViewModel>();
        services.AddSingleton<ShellViewModel>();
        // Resolved once in OnStartup; being a singleton, its ShellViewModel dependency is also
        // created only once.
        services.AddSingleton<ShellWindow>();
    }

    /// <summary>
    /// Vérifie en arrière-plan si une mise à jour est disponible et propose de l'installer.
    /// </summary>
    private static async Task VerifierMisesAJourAsync(DrareTo.App.Hosting.UpdateService updates)
    {
        // A null result means no update is available, and nothing is shown.
        var disponible = await updates.VerifierAsync();
        if (disponible is null)
        {
            return;
        }

        // Fenêtre de mise à jour : « Installer » applique la mise à jour et redémarre.
        var fenetre = new MiseAJourWindow(DrareTo.App.Hosting.VersionAffichee.Formater(disponible));
        // Current may be null, and MainWindow may be unset or not yet loaded. In those cases the
        // dialog is centred on screen rather than owned.
        var principale = System.Windows.Application.Current?.MainWindow;
        if (principale is not null && principale.IsLoaded)
        {
            fenetre.Owner = principale;
        }
        else
        {
            fenetre.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        // ShowDialog blocks until the window closes, and only then is the Installer choice read.
        fenetre.ShowDialog();
        if (fenetre.Installer)
        {
            // Only reached when the user chose to install in the dialog.
            await updates.AppliquerEtRedemarrerAsync();
        }
    }

    private async Task ExecuterCapturesAsync(string dossier, bool silencieux)
    {
        const string titre = "R-Cycling — captures d'écran";
        try
        {
            // _host is non-null here because this method is only started after the host has been
            // built in OnStartup.
            var fait = await new DrareTo.App.Hosting.ModeCaptures(_host!.Services, dossier).ExecuterAsync();
            // In silent mode, neither success nor failure shows a message box, but a failure is
            // still written to crash.log.
            if (!silencieux)
            {
                MessageBox.Show(fait, titre, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            JournaliserCrash(ex);
            if (!silencieux)
            {
                MessageBox.Show("Échec des captures : " + ex.Message, titre, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        finally
        {
            // Shutdown in finally is required because ShutdownMode is OnExplicitShutdown in this
            // mode. Without it, the process would stay alive after success or failure.
            Shutdown();
        }
    }

    /// <summary>
    /// Static so that both exception handlers and the capture routine can call it. A null exception
    /// writes nothing.
    /// </summary>
    private static void JournaliserCrash(Exception? ex)
    {
        if (ex is null)
        {
            return;
        }

        // Any failure here is swallowed so that logging can never throw from inside an exception
        // handler.
        try
        {
            // Recreates the folders in case they were removed while the app was running.
            DrareToPaths.EnsureDirectories();
            // Each entry is a round-trip ("O") local timestamp followed by ex.ToString(), which
            // includes the stack trace and inner exceptions. A blank line separates entries.
            File.AppendAllText(
                Path.Combine(DrareToPaths.LogsDirectory, "crash.log"),
                $"{DateTime.Now:O}{Environment.NewLine}{ex}{Environment.NewLine}{Environment.NewLine}");
        }
        catch
        {
            // Journalisation best-effort.
        }
    }

    /// <inheritdoc />
    protected override void OnExit(ExitEventArgs e)
    {
        // Point de contrôle de la base avant la fermeture.
        _host?.Services.GetService<DatabaseBootstrapper>()?.Checkpoint();
        // Disposed after the checkpoint, since disposing the host also disposes the singletons,
        // including the DbContext factory. The null-conditional covers an exit before the host
        // exists.
        _host?.Dispose();
        base.OnExit(e);
    }
}

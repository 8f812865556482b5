/*
 * Opens the application's dialog and tool windows. Each method resolves a view model or service
 * from the container, initialises or loads it, builds the matching window owned by the currently
 * active window, and turns the window's outcome into a return value. Most windows are modal and
 * block in ShowDialog until they close. The wait window is modeless, and so are the cyclo-cross,
 * transponder and decoder log windows, which are kept in fields so that a second request reuses
 * the open one. Results are read from the view model or window only after ShowDialog returns true;
 * any other outcome becomes null, false or a flagged tuple for the caller.
 */
using Microsoft.Extensions.DependencyInjection;
using DrareTo.App.ViewModels;
using DrareTo.Application.Reporting;

namespace DrareTo.App.Hosting;

/// <summary>Ouvre les fenêtres de dialogue en résolvant leur ViewModel dans le conteneur.</summary>
public sealed class DialogService : IDialogService
{
    /// <summary>
    /// Container used to resolve a view model or service for every window; a type that is not
    /// registered makes GetRequiredService throw before any window is built.
    /// </summary>
    private readonly IServiceProvider _services;

    public DialogService(IServiceProvider services) => _services = services;

    public async Task<bool> OuvrirCourseAsync()
    {
        var vm = _services.GetRequiredService<CoursesViewModel>();
        // LoadAsync is awaited before the window is created, so the dialog only opens once loading
        // has finished, and if loading throws no window is shown.
        await vm.LoadAsync();
        // ShowDialog returns true only when the window sets a true dialog result; closing it any
        // other way returns false or null, which the caller sees as false.
        return new CoursesWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true;
    }

    public async Task OuvrirParametresAsync()
    {
        new ParametragesWindow(_services.GetRequiredService<ParametragesViewModel>()) { Owner = ActiveOwner() }.ShowDialog();
        // The dialog runs synchronously, so the returned task is already complete when the method
        // returns.
        await Task.CompletedTask;
    }

    public async Task OuvrirEngagementsAsync()
    {
        var vm = _services.GetRequiredService<EngagementsViewModel>();
        await vm.LoadAsync();
        new EngagementsWindow(vm) { Owner = ActiveOwner() }.ShowDialog();
    }

    public async Task OuvrirPartantsAsync()
    {
        var vm = _services.GetRequiredService<PartantsViewModel>();
        await vm.LoadAsync();
        new PartantsWindow(vm) { Owner = ActiveOwner() }.ShowDialog();
    }

    public async Task OuvrirDecalagesAsync()
    {
        var vm = _services.GetRequiredService<DepartViewModel>();
        await vm.LoadAsync();
        new DecalagesWindow(vm) { Owner = ActiveOwner() }.ShowDialog();
    }

    public int? EditerDecalage(int secondesActuel, string? titre = null, string? libelle = null)
    {
        var vm = _services.GetRequiredService<DecalageEditViewModel>();
        vm.Init(secondesActuel, titre, libelle);

        // Resultat is read only after a confirmed close; a cancel returns null whatever the view
        // model holds.
        return new DecalageEditWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true
            ? vm.Resultat
            : null;
    }

    public (TimeSpan? Temps, int ToursDeRetard)? EditerResultat(
        string coureur, TimeSpan? temps, int toursDeRetard)
    {
        var vm = _services.GetRequiredService<ResultatEditViewModel>();
        vm.Init(coureur, temps, toursDeRetard);

        // The tuple is wrapped in a nullable so that a cancel (null) is told apart from a
        // confirmed result whose time is itself null.
        return new ResultatEditWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true
            ? (vm.ResultatTemps, vm.ResultatToursDeRetard)
            : null;
    }

    public TimeSpan? EditerHeureDepart(string coureur, TimeSpan? heureActuelle)
    {
        var vm = _services.GetRequiredService<HeureDepartEditViewModel>();
        vm.Init(coureur, heureActuelle);

        return new HeureDepartEditWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true
            ? vm.Resultat
            : null;
    }

    public (bool Valide, double? Km) EditerDistance(double? kmActuel)
    {
        var vm = _services.GetRequiredService<DistanceEditViewModel>();
        vm.Init(kmActuel);

        // Valide separates a cancel, which gives (false, null), from a confirmed entry whose Km is
        // null, which gives (true, null).
        return new DistanceEditWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true
            ? (true, vm.Resultat)
            : (false, null);
    }

    public TimeSpan? SaisirTempsPassage(TimeSpan defaut, string? coureur)
    {
        var vm = _services.GetRequiredService<SaisiePassageViewModel>();
        vm.Init(defaut, coureur);

        return new SaisiePassageWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true
            ? vm.Resultat
            : null;
    }

    public async Task OuvrirHeuresDepartAsync()
    {
        var vm = _services.GetRequiredService<HeuresDepartViewModel>();
        await vm.LoadAsync();
        new HeuresDepartWindow(vm) { Owner = ActiveOwner() }.ShowDialog();
    }

    public async Task OuvrirGrilleCxAsync()
    {
        var vm = _services.GetRequiredService<GrilleCxViewModel>();
        await vm.LoadAsync();
        new GrilleCxWindow(vm) { Owner = ActiveOwner() }.ShowDialog();
    }

    /// <summary>
    /// Three outcomes: null when the password prompt is cancelled, false when the entered password
    /// is rejected, and true once the ranking window has been shown.
    /// </summary>
    public bool? OuvrirImportRankingCx()
    {
        var motDePasse = new MotDePasseWindow(
            "Import des ranking CX Aura",
            "La publication des rankings modifie les grilles de départ de toutes les installations. Saisissez le mot de passe.")
        { Owner = ActiveOwner() };

        if (motDePasse.ShowDialog() != true)
        {
            return null;
        }
        if (!DrareTo.Application.Depart.RankingCx.MotDePasseValide(motDePasse.MotDePasse))
        {
            return false;
        }

        // The ranking window's own result is ignored, so true only means the password was accepted
        // and the window was displayed.
        new RankingCxWindow(_services.GetRequiredService<RankingCxViewModel>()) { Owner = ActiveOwner() }.ShowDialog();
        return true;
    }

    public void SaisirArriveeTemps(IClassementSink sink, int? dossard, string tempsDefaut, bool focusDossard = false)
    {
        var vm = _services.GetRequiredService<ArriveeTempsViewModel>();
        vm.Init(sink, dossard, tempsDefaut);
        // Nothing is returned here; whatever is entered reaches the caller only through the sink
        // handed to the view model's Init.
        new ArriveeTempsWindow(vm, focusDossard) { Owner = ActiveOwner() }.ShowDialog();
    }

    /// <summary>
    /// The single open cyclo-cross window. It is null before the first opening and again after the
    /// window has closed.
    /// </summary>
    private CycloCrossWindow? _cycloCross;

    public async Task OuvrirCycloCrossAsync()
    {
        // While the window is loaded, a second request only brings it to the front, and no new
        // view model is resolved or loaded.
        if (RamenerAuPremierPlan(_cycloCross))
        {
            return;
        }

        var vm = _services.GetRequiredService<CycloCrossViewModel>();
        await vm.LoadAsync();
        _cycloCross = new CycloCrossWindow(vm, ActiveOwner());
        // Clearing the field on Closed lets the next call build a fresh window instead of trying
        // to reactivate a closed one.
        _cycloCross.Closed += (_, _) => _cycloCross = null;
        // Show returns at once, so the window stays open beside the others and the task completes
        // without waiting for it to close.
        _cycloCross.Show();
    }

    // Une fenêtre déjà ouverte est restaurée si elle est réduite, puis activée.
    private static bool RamenerAuPremierPlan(System.Windows.Window? fenetre)
    {
        // Returns false for a null field or a window whose IsLoaded is false, which tells the
        // caller to create a new one.
        if (fenetre is not { IsLoaded: true })
        {
            return false;
        }

        if (fenetre.WindowState == System.Windows.WindowState.Minimized)
        {
            fenetre.WindowState = System.Windows.WindowState.Normal;
        }
        fenetre.Activate();
        return true;
    }

    private LiveDecodeurWindow? _transpondeurs;

    public async Task OuvrirTranspondeursArriveeAsync()
    {
        if (RamenerAuPremierPlan(_transpondeurs))
        {
            return;
        }

        var vm = _services.GetRequiredService<LiveViewModel>();
        // This view model is prepared with PreparerAsync rather than LoadAsync before its window
        // exists.
        await vm.PreparerAsync();
        _transpondeurs = new LiveDecodeurWindow(vm, ActiveOwner());
        _transpondeurs.Closed += (_, _) => _transpondeurs = null;
        _transpondeurs.Show();
    }

    private JournalDecodeurWindow? _journalDecodeur;

    public void OuvrirJournalDecodeur()
    {
        // Unlike the two modeless windows above, a loaded decoder log is only activated and is not
        // restored from a minimized state.
        if (_journalDecodeur is { IsLoaded: true })
        {
            _journalDecodeur.Activate();
            return;
        }

        // The decoder trace log service is handed straight to the window; this window has no view
        // model.
        var journal = _services.GetRequiredService<DecoderTraceLog>();
        _journalDecodeur = new JournalDecodeurWindow(journal) { Owner = ActiveOwner() };
        _journalDecodeur.Closed += (_, _) => _journalDecodeur = null;
        _journalDecodeur.Show();
    }

    public Task OuvrirImpressionsAsync()
    {
        // Synchronous like the settings dialog: the already completed task is returned after the
        // window closes.
        new ImpressionsWindow(_services.GetRequiredService<ImpressionsViewModel>()) { Owner = ActiveOwner() }.ShowDialog();
        return Task.CompletedTask;
    }

    public async Task OuvrirDroitsEngagementAsync()
    {
        var vm = _services.GetRequiredService<DroitsEngagementSaisieViewModel>();
        await vm.LoadAsync();
        new DroitsEngagementWindow(vm) { Owner = ActiveOwner() }.ShowDialog();
    }

    public async Task OuvrirCommuniqueAsync()
    {
        var vm = _services.GetRequiredService<CommuniqueViewModel>();
        await vm.LoadAsync();
        new CommuniqueWindow(vm) { Owner = ActiveOwner() }.ShowDialog();
    }

    public async Task OuvrirFaitsCourseAsync()
    {
        var vm = _services.GetRequiredService<FaitsCourseViewModel>();
        await vm.LoadAsync();
        new FaitsCourseWindow(vm) { Owner = ActiveOwner() }.ShowDialog();
    }

    public void AfficherApercu(string titre, DocumentApercu document, string nomFichier)
    {
        new ApercuWindow(titre, document, nomFichier) { Owner = ActiveOwner() }.ShowDialog();
    }

    public IDisposable AfficherAttente(string message)
    {
        var window = new WaitWindow(message) { Owner = ActiveOwner() };
        window.Show();
        // The wait window is modeless so the caller's work can go on while it is visible.
        // Disposing the returned object closes it, so a using block around the work closes it when
        // the work ends, even on an exception.
        return new FermetureFenetre(window);
    }

    /// <summary>
    /// Ties a window to IDisposable so that Dispose closes it.
    /// </summary>
    private sealed class FermetureFenetre : IDisposable
    {
        private readonly System.Windows.Window _window;

        public FermetureFenetre(System.Windows.Window window) => _window = window;

        public void Dispose() => _window.Close();
    }

    public void OuvrirAPropos()
    {
        new AProposWindow { Owner = ActiveOwner() }.ShowDialog();
    }

    public (string? Cle, bool Demande, bool Revocation)? SaisirCleActivation()
    {
        var etat = _services.GetRequiredService<DrareTo.Application.Licensing.ILicenseService>().Etat;
        // The current licence state fills the window with its validity, number and holder.
        var window = new LicenceActivationWindow(etat.EstValide, etat.Numero, etat.Titulaire) { Owner = ActiveOwner() };

        if (window.ShowDialog() != true)
        {
            return null;
        }

        // Revocation is checked first, so it wins if the window also reports a request, and the
        // result is then (null, false, true). A licence request gives (null, true, false);
        // otherwise the entered key comes back as (Cle, false, false).
        if (window.RevocationDemandee)
        {
            return (null, false, true);
        }

        return window.DemandeDemandee ? (null, true, false) : (window.Cle, false, false);
    }

    public (string Titulaire, string Email, string Telephone, string Dongle)? SaisirDemandeLicence()
    {
        var window = new LicenceDemandeWindow { Owner = ActiveOwner() };
        // A cancel gives null; otherwise the four values are read from the window after it has
        // closed.
        return window.ShowDialog() == true
            ? (window.TitulaireValeur, window.EmailValeur, window.TelephoneValeur, window.DongleValeur)
            : null;
    }

    public bool ImporterFfc(
        int courseId,
        DrareTo.Application.Imports.FfcImportApercu apercu,
        IEnumerable<string> categories,
        IEnumerable<string> series)
    {
        var vm = _services.GetRequiredService<FfcImportViewModel>();
        vm.Init(courseId, apercu, categories, series);
        return new FfcImportWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true;
    }

    public bool EditerEngagementManuel(
        int courseId,
        DrareTo.Domain.Entities.Engagement? existing,
        int dossardDefaut,
        IEnumerable<string> clubs,
        IEnumerable<string> categories,
        IEnumerable<string> series,
        Func<Task>? apresEnregistrement = null)
    {
        var vm = _services.GetRequiredService<EngagementManuelViewModel>();
        vm.Init(courseId, existing, dossardDefaut, clubs, categories, series);

        if (apresEnregistrement is not null)
        {
            // Subscribed before ShowDialog so that events raised while the dialog is open are
            // caught; the callback is awaited inside the handler each time PretPourSuivant fires.
            vm.PretPourSuivant += async (_, _) => await apresEnregistrement();
        }

        return new EngagementManuelWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true;
    }

    public bool EngagerParLicence(int courseId, int dossardDefaut)
    {
        var vm = _services.GetRequiredService<EngagementLicenceViewModel>();
        vm.Init(courseId, dossardDefaut);
        return new EngagementLicenceWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true;
    }

    public async Task<bool> EditerCourseAsync(int? courseId)
    {
        var vm = _services.GetRequiredService<CourseEditViewModel>();
        await vm.LoadAsync(courseId);
        // Unlike the other dialogs, this one is always owned by the main window rather than by the
        // active window.
        return new CourseEditWindow(vm) { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog() == true;
    }

    public async Task GererGrillesAsync()
    {
        var vm = _services.GetRequiredService<GrillesViewModel>();
        await vm.LoadAsync();
        new GrillesWindow(vm) { Owner = ActiveOwner() }.ShowDialog();
    }

    public bool EditerTranspondeur(
        DrareTo.Domain.Entities.Transpondeur transpondeur,
        int numeroRapideDepart,
        IEnumerable<string> numerosExistants,
        Action? onChange = null)
    {
        var vm = _services.GetRequiredService<TranspondeurEditViewModel>();
        vm.Init(transpondeur, numeroRapideDepart, numerosExistants);

        if (onChange is not null)
        {
            // onChange runs on every Saved event, which can happen several times before the dialog
            // closes, whatever its final result.
            vm.Saved += (_, _) => onChange();
        }

        return new TranspondeurEditWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true;
    }

    public bool EditerGrilleLocale(DrareTo.Domain.Entities.GrilleDePrixFfc grille)
    {
        var vm = _services.GetRequiredService<GrilleEditViewModel>();
        vm.Init(grille);
        return new GrilleEditWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true;
    }

    public bool EditerPrixLocal(DrareTo.Domain.Entities.PrixFederation prix, int grilleId, int placeDepart = 1, int? placesRestantes = null, Action? onChange = null)
    {
        var vm = _services.GetRequiredService<PrixEditViewModel>();
        // placeDepart defaults to 1 and placesRestantes to null, and both are passed to Init
        // unchanged.
        vm.Init(prix, grilleId, placeDepart, placesRestantes);
        if (onChange is not null)
        {
            vm.Saved += (_, _) => onChange();
        }

        return new PrixEditWindow(vm) { Owner = ActiveOwner() }.ShowDialog() == true;
    }

    public async Task GererTranspondeursAsync()
    {
        var vm = _services.GetRequiredService<TranspondeursViewModel>();
        await vm.LoadAsync();
        new TranspondeursWindow(vm) { Owner = ActiveOwner() }.ShowDialog();
    }

    public string? ChoisirImage()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Choisir une image d'entête",
            Filter = "Images (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png|Tous les fichiers (*.*)|*.*",
        };
        // Returns the full path of the chosen file, or null on cancel; the second filter entry
        // lets any file type be picked.
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public string? ChoisirFichierExcel()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Choisir le fichier d'engagés FFC (.xlsx)",
            Filter = "Fichier FFC (*.xlsx)|*.xlsx|Tous les fichiers (*.*)|*.*",
        };
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public string? ChoisirDossier(string titre, string? dossierInitial = null)
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog { Title = titre };

        // An initial folder is used only when it is non-blank and exists on disk; otherwise the
        // dialog opens at its own default location.
        if (!string.IsNullOrWhiteSpace(dossierInitial) && System.IO.Directory.Exists(dossierInitial))
        {
            dialog.InitialDirectory = dossierInitial;
        }

        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }

    public void AfficherAstuceImport()
    {
        var astuce = new AstuceImportWindow { Owner = ActiveOwner() };
        astuce.ShowDialog();

        // The tip window's dialog result is ignored; only its OuvrirImport flag decides whether
        // the legacy import window opens right after it.
        if (astuce.OuvrirImport)
        {
            ImporterAncienneVersion();
        }
    }

    public void ImporterAncienneVersion()
    {
        new AncienImportWindow(_services.GetRequiredService<AncienImportViewModel>())
        { Owner = ActiveOwner() }.ShowDialog();
    }

    public async Task AfficherAccueilAsync()
    {
        var shell = _services.GetRequiredService<ShellViewModel>();
        var window = new BienvenueWindow(shell.LicenceValide, shell.TitulaireLicence) { Owner = ActiveOwner() };
        window.ShowDialog();

        // Only the two licence choices run a command, and they do so after the welcome window has
        // closed; any other choice ends the method.
        switch (window.Choix)
        {
            case BienvenueWindow.Suite.DemanderLicence:
                await shell.DemanderLicenceCommand.ExecuteAsync(null);
                break;

            case BienvenueWindow.Suite.ActiverLicence:
                await shell.InstallerLicenceCommand.ExecuteAsync(null);
                break;
        }
    }

    // Owner resolution: an owner must be the currently active window or WPF throws
    // "a fenêtre parent spécifiée doit être visible". The active window is not necessarily
    // the main one (avenant, import, settings…), so we search among all windows.
    private static System.Windows.Window? ActiveOwner()
    {
        var app = System.Windows.Application.Current;
        // The first active window found becomes the owner. When none is active, for example while
        // the application is in the background, MainWindow is returned instead.
        foreach (System.Windows.Window window in app.Windows)
        {
            if (window.IsActive)
            {
                return window;
            }
        }

        return app.MainWindow;
    }
}

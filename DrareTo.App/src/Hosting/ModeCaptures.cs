/*
 * Picks the course with the most results, then the most engagements, and stores it in AppSession.
 * Then it photographs the main window on several tabs and a series of secondary windows into PNG
 * files. Each window is built by a factory, placed off-screen, shown without activation, given
 * time to render and saved. Any failure is recorded and the run goes on to the next shot. A final
 * pass switches the active course to a time-trial course, so it runs after the shots that use the
 * first course. At the end, the run writes a summary string and a _captures.log file.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.DependencyInjection;
using DrareTo.App.ViewModels;
using DrareTo.Application;
using DrareTo.Application.Classements;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.Application.Reporting;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using WindowsApplication = System.Windows.Application;

namespace DrareTo.App.Hosting;

/// <summary>
/// Fabrique les captures d'écran des écrans du logiciel
/// (<c>--captures [dossier]</c>, éventuellement avec <c>--silencieux</c>).
///
/// Chaque fenêtre est affichée hors des écrans réels, sans être activée, puis
/// rendue dans une image PNG du dossier demandé.
/// </summary>
public sealed partial class ModeCaptures
{
    /// <summary>
    /// 144 dpi is 1.5 times WPF's 96 logical dpi, which matches the scale factor used in
    /// Enregistrer.
    /// </summary>
    private const double Dpi = 144d;
    /// <summary>
    /// Logical size of the main window shots and of some secondary windows.
    /// </summary>
    private const double Largeur = 1280d;
    private const double Hauteur = 760d;

    private readonly IServiceProvider _services;
    private readonly string _dossier;
    /// <summary>
    /// Enregistrer adds an entry for each PNG written, and the catch blocks and the missing
    /// time-trial case add to _echecs; both lists feed the summary and the log.
    /// </summary>
    private readonly List<string> _faits = new();
    private readonly List<string> _echecs = new();

    /// <summary>
    /// Nothing is created here; ExecuterAsync creates the folder.
    /// </summary>
    public ModeCaptures(IServiceProvider services, string dossier)
    {
        _services = services;
        _dossier = dossier;
    }

    /// <summary>Vrai si le mode silencieux est demandé au lancement.</summary>
    public static bool Silencieux(string[] args)
        => args.Any(a => a.Equals("--silencieux", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Le dossier demandé en paramètre, ou le dossier par défaut si l'option est
    /// présente sans valeur. Nul si l'option n'est pas là.
    /// </summary>
    public static string? DossierDemande(string[] args)
    {
        const string option = "--captures";
        // The option name is matched case-insensitively, and only its first occurrence counts.
        var i = Array.FindIndex(args, a => a.Equals(option, StringComparison.OrdinalIgnoreCase));
        if (i < 0) return null;
        // The value is the argument right after the option, if there is one.
        var valeur = i + 1 < args.Length ? args[i + 1] : null;
        // A blank value, or one starting with '-', counts as absent. For example, "--captures
        // --silencieux" gives the default folder R-Cycling-captures under the user's Pictures
        // folder.
        return !string.IsNullOrWhiteSpace(valeur) && !valeur.StartsWith('-')
            ? valeur
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                "R-Cycling-captures");
    }

    /// <summary>Fabrique toutes les captures et renvoie le résumé.</summary>
    public async Task<string> ExecuterAsync()
    {
        // The folder is created if needed and must exist before any PNG or the log is written.
        Directory.CreateDirectory(_dossier);
        Journal.Ecrire($"Captures : demarrage vers {_dossier}");

        // La course la plus fournie en résultats sert de support aux captures.
        await OuvrirUneCourseAsync();

        // Index is the tab position in the main window's TabControl, and Cible is passed to the
        // navigation command; two steps share tab 3 with different targets.
        var etapes = new (string Nom, int Index, string? Cible)[]
        {
            ("01-accueil", 0, null),
            ("04-engagements", 1, "engagements"),
            ("07-partants", 2, "partants"),
            ("09-saisie-arrivee", 3, "arrivee"),
            ("10-classements", 3, "classements"),
            ("18-parametres", 5, "parametres"),
        };
        // Each step is awaited in turn, so one shot is finished before the next window is touched.
        foreach (var (nom, index, cible) in etapes)
            await ShellAsync(nom, index, cible);

        // The factory loads the view model's data before the window is built, so the shot shows
        // filled lists.
        await FenetreAsync("02-gestion-courses", async () =>
        {
            var vm = _services.GetRequiredService<CoursesViewModel>();
            await vm.LoadAsync();
            return new CoursesWindow(vm);
        }, 900, 600);

        await FenetreAsync("03-import-ancien", () =>
            Task.FromResult<Window>(new AncienImportWindow(
                _services.GetRequiredService<AncienImportViewModel>())), 1100, 660);

        await FenetreAsync("08-decalages", async () =>
        {
            var vm = _services.GetRequiredService<DepartViewModel>();
            await vm.LoadAsync();
            return new DecalagesWindow(vm);
        }, 1000, 640);

        await FenetreAsync("11-communique", async () =>
        {
            var vm = _services.GetRequiredService<CommuniqueViewModel>();
            await vm.LoadAsync();
            return new CommuniqueWindow(vm);
        }, 900, 620);

        await FenetreAsync("12-faits-de-course", async () =>
        {
            var vm = _services.GetRequiredService<FaitsCourseViewModel>();
            await vm.LoadAsync();
            return new FaitsCourseWindow(vm);
        }, 1000, 640);

        await FenetreAsync("13-cyclo-cross", async () =>
        {
            var vm = _services.GetRequiredService<CycloCrossViewModel>();
            await vm.LoadAsync();
            return new CycloCrossWindow(vm, null);
        }, Largeur, 720);

        await FenetreAsync("14-transpondeurs", async () =>
        {
            var vm = _services.GetRequiredService<LiveViewModel>();
            await vm.PreparerAsync();
            return new LiveDecodeurWindow(vm, null);
        }, Largeur, 720);

        await FenetreAsync("15-impressions", () =>
            Task.FromResult<Window>(new ImpressionsWindow(
                _services.GetRequiredService<ImpressionsViewModel>())), 720, 520);

        await FenetreAsync("16-parametrages", () =>
            Task.FromResult<Window>(new ParametragesWindow(
                _services.GetRequiredService<ParametragesViewModel>())), 1100, 700);

        // The key and club shown are fixed sample text, not read from any configuration.
        await FenetreAsync("17-licence", () =>
            Task.FromResult<Window>(new LicenceActivationWindow(true, "RC-XXXX-XXXX-XXXX",
                "Club organisateur")), 460, 320);

        await FenetreAsync("19-edition-epreuve", async () =>
        {
            var vm = _services.GetRequiredService<CourseEditViewModel>();
            // This reads the course chosen by OuvrirUneCourseAsync.
            await vm.LoadAsync(_services.GetRequiredService<AppSession>().ActiveCourseId);
            return new CourseEditWindow(vm);
        }, 1100, 720);

        await FenetreAsync("20-apercu-impression", async () =>
        {
            // With an empty database no course was made active, so this throws and FenetreAsync
            // records the shot as a failure.
            var apercu = await ClassementAsync();
            return new ApercuWindow("Classement", apercu, "classement.pdf");
        }, 1000, 720);

        // Une course en contre-la-montre individuel exerce l'écran des heures de
        // départ et la saisie d'arrivée en CLM. On retient, s'il y en a une, la
        // course la plus fournie en engagements.
        if (await OuvrirUneCourseClmAsync())
        {
            await FenetreAsync("21-heures-depart", async () =>
            {
                var vm = _services.GetRequiredService<HeuresDepartViewModel>();
                await vm.LoadAsync();
                return new HeuresDepartWindow(vm);
            }, 1100, 700);
            // The shell reloads the newly active time-trial course before its arrival tab is
            // photographed.
            await _services.GetRequiredService<ShellViewModel>().RafraichirCourseAsync();
            await ShellAsync("22-arrivee-clm", 3, "arrivee");
        }
        else
        {
            // The absence is logged as a failure so the summary shows why the two shots are
            // missing.
            _echecs.Add("21-heures-depart et 22-arrivee-clm : aucune course en contre-la-montre " +
                "dans la base.");
        }

        // For example, 17 PNGs and 1 failure give "17 capture(s) dans <folder>", a blank line, "1
        // échec(s) :" and the failure text.
        var resume = $"{_faits.Count} capture(s) dans {_dossier}"
                     + (_echecs.Count > 0
                         ? $"\n\n{_echecs.Count} échec(s) :\n" + string.Join("\n", _echecs)
                         : string.Empty);
        // The log lists the successes first, then each failure prefixed with "ÉCHEC".
        File.WriteAllLines(Path.Combine(_dossier, "_captures.log"),
            _faits.Concat(_echecs.Select(e => "ÉCHEC " + e)));
        return resume;
    }

    /// <summary>
    /// Picks the time-trial course with the most engagements. Starting at -1 lets a course with
    /// zero engagements still qualify, and on a tie the earlier course stays.
    /// </summary>
    private async Task<bool> OuvrirUneCourseClmAsync()
    {
        var courses = await _services.GetRequiredService<ICourseRepository>()
            .GetAllAsync();
        var engagements = _services.GetRequiredService<IEngagementRepository>();

        Course? meilleure = null;
        var meilleurNombre = -1;
        foreach (var c in courses.Where(c => c.Format == FormatCourse.ContreLaMontre))
        {
            // This runs one repository query per time-trial course.
            var n = (await engagements.GetByCourseAsync(c.Id)).Count;
            if (n <= meilleurNombre) continue;
            meilleurNombre = n;
            meilleure = c;
        }
        // When there is no time-trial course, the session is left as OuvrirUneCourseAsync set it.
        if (meilleure is null) return false;

        var session = _services.GetRequiredService<AppSession>();
        session.ActiveCourseId = meilleure.Id;
        session.ActiveCourseNom = $"{meilleure.Nom} — {meilleure.Date:dd/MM/yyyy}";
        return true;
    }

    /// <summary>
    /// Désigne la course que les captures montrent : la plus fournie en résultats,
    /// puis en engagements.
    /// </summary>
    private async Task OuvrirUneCourseAsync()
    {
        var courses = await _services.GetRequiredService<ICourseRepository>()
            .GetAllAsync();
        // With no courses, the session is left untouched and later shots that need a course fail
        // on their own.
        if (courses.Count == 0) return;

        var resultats = _services.GetRequiredService<IResultatEtapeRepository>();
        var engagements = _services.GetRequiredService<IEngagementRepository>();
        // courses[0] is only a seed; any real score beats (-1, -1), so the first course is always
        // replaced by the loop.
        Course meilleure = courses[0];
        (int Resultats, int Engagements) meilleurScore = (-1, -1);
        foreach (var c in courses)
        {
            var score = ((await resultats.GetByCourseAsync(c.Id)).Count,
                (await engagements.GetByCourseAsync(c.Id)).Count);
            // Tuples compare field by field: (12, 40) beats (12, 35), and (11, 90) loses to (12,
            // 35). A strict comparison keeps the earlier course on a tie.
            if (score.CompareTo(meilleurScore) <= 0) continue;
            meilleurScore = score;
            meilleure = c;
        }

        var session = _services.GetRequiredService<AppSession>();
        session.ActiveCourseId = meilleure.Id;
        session.ActiveCourseNom = $"{meilleure.Nom} — {meilleure.Date:dd/MM/yyyy}";
    }

    /// <summary>
    /// Le document de la capture 20 : le vrai classement de la course active, mis
    /// en page par le même service que l'écran « Impressions ».
    /// </summary>
    private async Task<DocumentApercu> ClassementAsync()
    {
        var session = _services.GetRequiredService<AppSession>();
        var course = await _services.GetRequiredService<ICourseRepository>()
            .GetAsync(session.ActiveCourseId) ?? throw new InvalidOperationException("Aucune course active.");
        var classement = await _services.GetRequiredService<IClassementService>()
            .CalculerAsync(course.Id);
        var entete = new EnTeteClassement(course.Nom, course.Lieu, course.Date, course.CodeEpreuve,
            course.Type.ToString(), course.ClubOrganisateur?.Nom);
        var references = _services.GetRequiredService<IReferenceRepository>();
        // The abbreviation table is built from the category and series reference lists.
        var abrev = AbreviationsReference.Construire(await references.GetCategoriesAsync(),
            await references.GetSeriesAsync());
        return _services.GetRequiredService<IClassementReport>().Generer(entete, classement,
            false, SectionsClassement.Tout, false, false, false, abrev);
    }

    /// <summary>
    /// Une capture de la fenêtre principale, sur l'onglet demandé après navigation
    /// vers la cible.
    /// </summary>
    private async Task ShellAsync(string nom, int onglet, string? cible)
    {
        try
        {
            var vm = _services.GetRequiredService<ShellViewModel>();
            vm.OuvrirCourseAuDemarrage = false;
            if (cible is not null)
                await vm.NaviguerCommand.ExecuteAsync(cible);
            // A fixed status text is shown in every main window shot.
            vm.StatutDroite = "Logiciel activé";

            var fenetre = _services.GetRequiredService<ShellWindow>();
            // A maximised window would ignore the Width and Height set just after, so the state is
            // reset to Normal first.
            fenetre.WindowState = WindowState.Normal;
            Positionner(fenetre, Largeur, Hauteur);
            // The window is shown only the first time; later steps reuse the already loaded
            // window.
            if (!fenetre.IsLoaded)
                fenetre.Show();
            // The dispatcher is flushed so the TabControl exists in the visual tree before
            // Chercher looks for it.
            await ViderFileAsync();

            var onglets = Chercher<TabControl>(fenetre);
            // An index past the last tab is ignored, and the shot shows whatever tab is current.
            if (onglets is not null && onglet < onglets.Items.Count)
                onglets.SelectedIndex = onglet;
            await ViderFileAsync();
            Enregistrer(fenetre, nom, Largeur, Hauteur);
        }
        catch (Exception ex)
        {
            // The failure is recorded, and ExecuterAsync goes on to the next step.
            _echecs.Add(nom + " : " + Journal.Cause(ex));
        }
    }

    /// <summary>
    /// Une capture d'une fenêtre secondaire, fermée après la photo.
    /// La construction passe par un Func : certains écrans ne peuvent être
    /// construits qu'une fois leurs données chargées.
    /// </summary>
    private async Task FenetreAsync(string nom, Func<Task<Window>> construire,
        double largeur, double hauteur)
    {
        // The window is declared outside the try block so that finally can close it even after a
        // failure.
        Window? fenetre = null;
        try
        {
            // If the factory throws, fenetre stays null and there is nothing to close.
            fenetre = await construire();
            Positionner(fenetre, largeur, hauteur);
            fenetre.Show();
            await ViderFileAsync();
            Enregistrer(fenetre, nom, largeur, hauteur);
        }
        catch (Exception ex)
        {
            _echecs.Add(nom + " : " + Journal.Cause(ex));
        }
        finally
        {
            try
            {
                // An InvalidOperationException from Close is swallowed so that cleanup cannot end
                // the run.
                fenetre?.Close();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    private static void Positionner(Window fenetre, double largeur, double hauteur)
    {
        // Hors des écrans réels du bureau, sans activation : la fenêtre ne gêne
        // pas l'utilisateur.
        fenetre.WindowStartupLocation = WindowStartupLocation.Manual;
        // A position of -30000 lies far outside any desktop screen.
        fenetre.Left = -30000;
        fenetre.Top = -30000;
        fenetre.Width = largeur;
        fenetre.Height = hauteur;
        fenetre.ShowActivated = false;
    }

    private void Enregistrer(Window fenetre, string nom, double largeur, double hauteur)
    {
        // Layout is forced so that the new size is applied before the render.
        fenetre.UpdateLayout();

        // A 144 dpi, soit 1,5 fois la taille logique de la fenêtre.
        const double echelle = 1.5;
        // For example, 1280 by 760 logical units give a 1920 by 1140 pixel image, and 460 by 320
        // give 690 by 480.
        var bitmap = new RenderTargetBitmap((int)(largeur * echelle), (int)(hauteur * echelle),
            Dpi, Dpi, PixelFormats.Pbgra32);
        bitmap.Render(fenetre);

        var encodeur = new PngBitmapEncoder();
        encodeur.Frames.Add(BitmapFrame.Create(bitmap));
        // A file with the same name from an earlier run is overwritten.
        using var flux = File.Create(Path.Combine(_dossier, nom + ".png"));
        encodeur.Save(flux);
        // The actual pixel size of the bitmap is logged.
        _faits.Add($"{nom}.png ({bitmap.PixelWidth}x{bitmap.PixelHeight})");
        Journal.Ecrire($"Captures : {nom}.png");
    }

    /// <summary>
    /// Each call waits at least 750 ms: three dispatcher flushes, each followed by a 250 ms delay.
    /// </summary>
    private static async Task ViderFileAsync()
    {
        // Laisse passer la mise en page et le rendu : sans cela la capture part
        // avant que les listes des onglets ne soient peuplées.
        for (var i = 0; i < 3; i++)
        {
            // An empty callback queued at ContextIdle only runs after higher-priority work such as
            // layout and rendering has been processed.
            await WindowsApplication.Current.Dispatcher.InvokeAsync(() =>
            {
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            await Task.Delay(250);
        }
    }
}

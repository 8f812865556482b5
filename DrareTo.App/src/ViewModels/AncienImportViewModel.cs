/*
 * Drives the dialog that imports races from an older database folder: a folder is chosen
 * (pre-filled when the default one exists), analysed into a preview, and races are ticked before
 * the import runs. AnalyserAsync fills Courses and keeps the preview in _apercu. ImporterAsync
 * needs that preview and sends the ticked ids with the three option flags. Occupe and Analysee
 * feed the computed properties Disponible and PeutImporter. The preview is handed back to Nettoyer
 * before a new analysis, on closing and on Dispose.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.Application.Imports;

namespace DrareTo.App.ViewModels;

/// <summary>
/// VM de la boîte « Import de l'ancienne version » : l'utilisateur désigne le dossier de l'ancienne
/// base, l'analyse pour voir les courses trouvées, coche celles à reprendre, choisit s'il reprend
/// passages, transpondeurs et grilles de prix, puis lance l'import ; un compte‑rendu résume ce qui
/// a été repris.
/// </summary>
public partial class AncienImportViewModel : ObservableObject, IDisposable
{
    private readonly IAncienneVersionImport _import;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Preview from the last successful analysis; ImporterAsync refuses to run while it is null.
    /// </summary>
    private AncienneBaseApercu? _apercu;
    private const string DossierParDefaut = @"C:\R-Cycling";

    public AncienImportViewModel(IAncienneVersionImport import, IDialogService dialogs)
    {
        _import = import;
        _dialogs = dialogs;
        // The default folder is pre-filled only when it exists on this machine; otherwise
        // DossierSource stays empty.
        if (Directory.Exists(DossierParDefaut))
        {
            DossierSource = DossierParDefaut;
        }

        // The opening hint depends on whether the default folder was found.
        Message = DossierSource.Length > 0
            ? "Ancienne version détectée — lancez l'analyse, ou changez de dossier si besoin."
            : "Choisissez le dossier de l'ancienne version (celui qui contient les fichiers .fic), puis analysez-le.";
    }

    /// <summary>Demandée à la fermeture de la boîte.</summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>
    /// Disponible and PeutImporter are computed from this flag, so they must be re-announced
    /// whenever it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Disponible))]
    [NotifyPropertyChangedFor(nameof(PeutImporter))]
    private bool _occupe;

    public bool Disponible => !Occupe;

    [ObservableProperty] private string _dossierSource = string.Empty;
    [ObservableProperty] private string _message = string.Empty;
    [ObservableProperty] private bool _importerPassages = true;
    [ObservableProperty] private bool _importerTranspondeurs = true;
    [ObservableProperty] private bool _importerGrilles = true;
    [ObservableProperty] private string _compteRendu = string.Empty;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PeutImporter))]
    private bool _analysee;

    /// <summary>
    /// Import is allowed only after an analysis that found races, and never while an operation
    /// runs.
    /// </summary>
    public bool PeutImporter => Analysee && !Occupe;

    /// <summary>Courses trouvées dans l'ancienne base (cochées pour l'import).</summary>
    public ObservableCollection<AncienCourseRow> Courses { get; } = [];

    [RelayCommand]
    private void ChoisirDossier()
    {
        // The picker opens on the current folder, or on the default one when none is set yet.
        string? dossier = _dialogs.ChoisirDossier(
            "Dossier de l'ancienne version (fichiers .fic)",
            DossierSource.Length > 0 ? DossierSource : DossierParDefaut);
        // Null means the picker was cancelled, so the previous folder and list are kept.
        if (dossier is null)
        {
            return;
        }

        DossierSource = dossier;
        Analysee = false;
        Courses.Clear();
        Message = "Dossier sélectionné — lancez l'analyse.";
    }

    [RelayCommand]
    private async Task AnalyserAsync()
    {
        if (string.IsNullOrWhiteSpace(DossierSource))
        {
            Message = "Choisissez d'abord le dossier de l'ancienne base.";
            return;
        }

        // Clears the list, report and analysed state up front, so a failed analysis leaves nothing
        // from the previous run.
        Occupe = true;
        Message = "Lecture de l'ancienne base en cours…";
        Courses.Clear();
        Analysee = false;
        CompteRendu = string.Empty;
        try
        {
            // The previous preview is handed to Nettoyer before it is replaced.
            LibererApercu();
            // The analysis runs on the thread pool, and the await resumes on the caller's context,
            // where Courses is filled.
            _apercu = await Task.Run(() => _import.AnalyserAsync(DossierSource));
            foreach (AncienneCourseApercu c in _apercu.Courses)
            {
                Courses.Add(new AncienCourseRow
                {
                    IdAncien = c.IdAncien,
                    Nom = c.Nom,
                    DateAffichee = c.Date?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? string.Empty,
                    Lieu = c.Lieu,
                    TypeAffiche = c.Type switch { DrareTo.Domain.Enums.TypeCourse.CycloCross => "Cyclo-cross", DrareTo.Domain.Enums.TypeCourse.VTT => "VTT", _ => "Route" },
                    CodeEpreuve = c.CodeEpreuve,
                    NbEngagements = c.NbEngagements,
                    NbResultats = c.NbResultats,
                    NbPassages = c.NbPassages,
                    DejaPresente = c.DejaPresente,
                    Selectionnee = !c.DejaPresente
                });
            }

            // An analysis that finds zero races leaves import disabled.
            Analysee = Courses.Count > 0;
            Message = $"{Courses.Count} course(s) trouvée(s) — {_apercu.NbTranspondeurs} transpondeur(s), {_apercu.NbGrillesDePrix} grille(s) de prix. Cochez les courses à reprendre.";
            if (_apercu.Avertissements.Count > 0)
            {
                // Analysis warnings are shown in the report area, one per line.
                CompteRendu = string.Join(Environment.NewLine, _apercu.Avertissements);
            }
        }
        catch (Exception ex)
        {
            // On failure only the exception message is shown; Occupe is still reset by the finally
            // block.
            Message = ex.Message;
        }
        finally
        {
            Occupe = false;
        }
    }

    [RelayCommand]
    private void ToutCocher() => Cocher(true);

    [RelayCommand]
    private void ToutDecocher() => Cocher(false);

    private void Cocher(bool valeur)
    {
        foreach (AncienCourseRow c in Courses)
        {
            c.Selectionnee = valeur;
        }
    }

    [RelayCommand]
    private async Task ImporterAsync()
    {
        if (_apercu is null)
        {
            Message = "Analysez d'abord l'ancienne base.";
            return;
        }

        // Only rows ticked at this moment are sent; with none ticked, nothing starts.
        var ids = Courses.Where(c => c.Selectionnee).Select(c => c.IdAncien).ToList();
        if (ids.Count == 0)
        {
            Message = "Cochez au moins une course à importer.";
            return;
        }

        // Option flags are captured now, so toggles changed during the import have no effect on
        // it.
        var options = new AncienneImportOptions { Passages = ImporterPassages, Transpondeurs = ImporterTranspondeurs, GrillesDePrix = ImporterGrilles };
        Occupe = true;
        CompteRendu = string.Empty;
        // Progress is created on the calling thread, so reports raised from the background task
        // update Message through that thread's context.
        var progression = new Progress<string>(m => Message = m);
        try
        {
            AncienneImportResult resultat = await Task.Run(() => _import.ImporterAsync(_apercu, ids, options, progression));
            var lignes = new List<string>
            {
                $"{resultat.Courses} course(s) importée(s), {resultat.Engagements} engagement(s) " +
                $"({resultat.Licencies} nouveau(x) licencié(s)), {resultat.Resultats} résultat(s)."
            };
            // Passages, transponders and price grids get a line only when their count is above
            // zero; the races line is always written.
            if (resultat.Passages > 0)
            {
                lignes.Add($"{resultat.Passages} temps de passage repris.");
            }
            if (resultat.Transpondeurs > 0)
            {
                lignes.Add($"{resultat.Transpondeurs} transpondeur(s) ajouté(s) au parc.");
            }
            if (resultat.GrillesDePrix > 0)
            {
                lignes.Add($"{resultat.GrillesDePrix} grille(s) de prix reprise(s).");
            }

            lignes.AddRange(resultat.Avertissements);
            CompteRendu = string.Join(Environment.NewLine, lignes);
            Message = $"Import terminé — {resultat.Courses} course(s).";
            // Imported rows are unticked, so a second import click does not send them again unless
            // re-ticked.
            foreach (AncienCourseRow c in Courses.Where(c => ids.Contains(c.IdAncien)))
            {
                c.Selectionnee = false;
            }
        }
        catch (Exception ex)
        {
            // The report was cleared before the import started, so after a failure it stays empty.
            Message = "Échec de l'import : " + ex.Message;
        }
        finally
        {
            Occupe = false;
        }
    }

    [RelayCommand]
    private void Fermer()
    {
        LibererApercu();
        // Closing always reports true to the listener.
        CloseRequested?.Invoke(this, true);
    }

    private void LibererApercu()
    {
        if (_apercu is null)
        {
            return;
        }

        // The field is cleared after Nettoyer, so later calls from Fermer or Dispose do nothing.
        _import.Nettoyer(_apercu);
        _apercu = null;
    }

    public void Dispose()
    {
        LibererApercu();
        GC.SuppressFinalize(this);
    }
}

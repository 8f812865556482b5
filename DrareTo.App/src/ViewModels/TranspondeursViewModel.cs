/*
 * Shows the transponder table and keeps it in step with the repository. Every change (dialog edit,
 * delete, import) is followed by LoadAsync, which refills the observable collection and restores
 * the selection by Id. Import turns an Excel or JSON file into the same tuple rows, removes blank
 * or repeated numbers, then saves them in one batch. Export writes the current collection back out
 * as Excel or JSON. Results and errors are reported through Message rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using DrareTo.App.Hosting;
using DrareTo.Application.Transpondeurs;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Table de correspondance des puces : n° rapide ↔ n° de transpondeur.
/// Import JSON : liste d'objets { "NumeroRapide": n, "Numero": "……" }.
/// </summary>
public partial class TranspondeursViewModel : ObservableObject
{
    private readonly ITranspondeurRepository _repo;
    private readonly IDialogService _dialogs;
    private readonly ITranspondeurImport _import;
    private readonly ITranspondeurExport _export;

    public ObservableCollection<Transpondeur> Transpondeurs { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PeutModifier))]
    private Transpondeur? _selection;

    [ObservableProperty] private string _message = string.Empty;

    public event EventHandler? CloseRequested;
    public bool PeutModifier => Selection is not null;

    public TranspondeursViewModel(ITranspondeurRepository repo, IDialogService dialogs,
        ITranspondeurImport import, ITranspondeurExport export)
    {
        _repo = repo;
        _dialogs = dialogs;
        _import = import;
        _export = export;
    }

    public async Task LoadAsync()
    {
        // The Id is captured before Clear because the new objects are different instances; if that
        // Id no longer exists, for example after a delete, Selection becomes null and PeutModifier
        // turns false.
        var selId = Selection?.Id;
        Transpondeurs.Clear();
        foreach (var t in await _repo.GetAllAsync()) Transpondeurs.Add(t);
        Selection = Transpondeurs.FirstOrDefault(t => t.Id == selId);
    }

    [RelayCommand]
    private async Task Ajouter()
    {
        // A null quick number counts as 0, so quick numbers 3, null and 7 give max 7 and propose
        // 8; an empty table proposes 1.
        var prochain = Transpondeurs.Count == 0 ? 1 : Transpondeurs.Max(t => t.NumeroRapide ?? 0) + 1;
        // The callback reloads without awaiting after each save inside the dialog, so chained
        // additions show up at once; a true dialog result triggers a final awaited reload.
        if (_dialogs.EditerTranspondeur(null, prochain,
            Transpondeurs.Select(t => t.Numero), () => _ = LoadAsync()))
            await LoadAsync();
    }

    [RelayCommand]
    private async Task Modifier()
    {
        if (Selection is null) return;
        // A transponder without a quick number is offered 1; the existing-number list passed here
        // still contains the selection's own number.
        if (_dialogs.EditerTranspondeur(Selection, Selection.NumeroRapide ?? 1,
            Transpondeurs.Select(t => t.Numero), () => _ = LoadAsync()))
            await LoadAsync();
    }

    [RelayCommand]
    private async Task Supprimer()
    {
        if (Selection is null) { Message = "Sélectionnez un transpondeur."; return; }
        await _repo.DeleteAsync(Selection.Id);
        await LoadAsync();
        Message = "Transpondeur supprimé.";
    }

    [RelayCommand]
    private async Task Importer()
    {
        var dlg = new OpenFileDialog { Filter = "Transpondeurs (*.json;*.xlsx)|*.json;*.xlsx|JSON (*.json)|*.json|Excel (*.xlsx)|*.xlsx|Tous (*.*)|*.*" };
        if (dlg.ShowDialog() != true) return;

        IReadOnlyList<Transpondeur> liste;
        try
        {
            // The extension test ignores case, and anything that is not .xlsx, including files
            // picked through the "all" filter, is parsed as JSON.
            IEnumerable<(int? NumeroRapide, string? Numero)> rows =
                Path.GetExtension(dlg.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase)
                    ? _import.LireXlsx(dlg.FileName).Select(r => (r.NumeroRapide, r.Numero))
                    : await LireJsonAsync(dlg.FileName);
            // The Select projections are lazy, so rows are only read here; keeping this call
            // inside the try lets read errors become a message.
            liste = ConstruireListe(rows);
        }
        catch (Exception ex)
        {
            Message = "Fichier illisible : " + ex.Message;
            return;
        }
        if (liste.Count == 0) { Message = "Aucune donnée valide dans le fichier."; return; }

        await _repo.SaveAllAsync(liste);          // upsert : remplace les n° d'usine éventuels
        await LoadAsync();
        Message = $"{liste.Count} transpondeur(s) importé(s).";
    }

    /// <summary>Extrait les lignes d'un JSON d'import : [{ "NumeroRapide": n, "Numero": "…" }].</summary>
    private static async Task<IEnumerable<(int? NumeroRapide, string? Numero)>> LireJsonAsync(string chemin)
    {
        // A JSON document that is literally null becomes an empty list, which ends as "no valid
        // data". Malformed JSON throws and is caught by Importer.
        var dtos = JsonSerializer.Deserialize<List<LigneTranspondeur>>(await File.ReadAllTextAsync(chemin), JsonOptions)
                   ?? new List<LigneTranspondeur>();
        return dtos.Select(d => (d.NumeroRapide, d.Numero));
    }

    /// <summary>Construit la liste à persister : lignes au n° vide ou dupliqué ignorées.</summary>
    private static List<Transpondeur> ConstruireListe(IEnumerable<(int? NumeroRapide, string? Numero)> rows)
    {
        var liste = new List<Transpondeur>();
        var vus = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (numeroRapide, numeroBrut) in rows)
        {
            var numero = numeroBrut?.Trim();
            // Numbers are trimmed and compared ignoring case, so the first occurrence wins: "ab12"
            // then " AB12 " keeps only the first. Blank rows are skipped even when they carry a
            // quick number.
            if (string.IsNullOrWhiteSpace(numero) || !vus.Add(numero)) continue;
            // Id is left at its default, so the repository receives these as new rows.
            liste.Add(new Transpondeur { Numero = numero, NumeroRapide = numeroRapide });
        }
        return liste;
    }

    /// <summary>
    /// Only indentation is set, which affects writing alone; reading matches property names with
    /// the serializer's default rules.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>Forme JSON d'un transpondeur d'import/export.</summary>
    private sealed record TranspondeurDto(int? NumeroRapide, string Numero);

    [RelayCommand]
    private async Task Exporter()
    {
        var dlg = new SaveFileDialog
        {
            Filter = "Classeur Excel (*.xlsx)|*.xlsx|JSON (*.json)|*.json",
            DefaultExt = ".xlsx",
            AddExtension = true,
            FileName = "transpondeurs"
        };
        if (dlg.ShowDialog() != true) return;

        try
        {
            if (Path.GetExtension(dlg.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                // Both branches build the same line objects from the in-memory collection, not
                // from a fresh repository read.
                var lignes = Transpondeurs.Select(t => new LigneTranspondeur(t.NumeroRapide, t.Numero)).ToList();
                _export.EcrireXlsx(dlg.FileName, lignes);
            }
            else
            {
                var dtos = Transpondeurs.Select(t => new LigneTranspondeur(t.NumeroRapide, t.Numero)).ToList();
                await File.WriteAllTextAsync(dlg.FileName, JsonSerializer.Serialize(dtos, JsonOptions));
            }
        }
        catch (Exception ex)
        {
            Message = "Export impossible : " + ex.Message;
            return;
        }
        Message = $"{Transpondeurs.Count} transpondeur(s) exporté(s) : {dlg.FileName}";
    }

    [RelayCommand]
    private void Fermer() => CloseRequested?.Invoke(this, EventArgs.Empty);
}

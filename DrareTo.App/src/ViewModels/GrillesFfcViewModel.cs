/*
 * Lets the user browse price grids and their prices, and edit only grids marked local. LoadAsync
 * reloads the grids and the full price list from the repository and caches the prices in
 * _tousPrix. It then reselects a grid, and the selection change filters the cached prices into
 * Prix. Each command checks for a selected local grid, opens a dialog or deletes through the
 * repository, and then reloads. PeutAjouterPrix reads Prix.Count, so it is re-raised by hand
 * whenever Prix is rebuilt.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.App.Hosting;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

public partial class GrillesFfcViewModel : ObservableObject, IAsyncLoad
{
    private readonly IReferenceRepository _repo;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Holds every price across all grids, while Prix shows only the selected grid's share; each
    /// load or refresh replaces it.
    /// </summary>
    private List<PrixFederation> _tousPrix = new();

    public ObservableCollection<GrilleDePrixFfc> Grilles { get; } = new();
    public ObservableCollection<PrixFederation> Prix { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GrilleModifiable), nameof(PrixModifiable), nameof(PeutAjouterPrix))]
    private GrilleDePrixFfc? selection;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PrixModifiable))]
    private PrixFederation? prixSelection;

    [ObservableProperty]
    private string message = string.Empty;

    public GrillesFfcViewModel(IReferenceRepository repo, IDialogService dialogs)
    {
        _repo = repo;
        _dialogs = dialogs;
    }

    partial void OnSelectionChanged(GrilleDePrixFfc? value)
    {
        Prix.Clear();
        if (value is null)
        {
            OnPropertyChanged(nameof(PeutAjouterPrix));
            return;
        }

        // Prices with no place sort as int.MaxValue, so they appear after all numbered places.
        foreach (var p in _tousPrix.Where(p => p.GrilleId == value.Id).OrderBy(p => p.Place ?? int.MaxValue))
            Prix.Add(p);
        // Raised again because the attribute-driven notification fired before Prix was refilled.
        OnPropertyChanged(nameof(PeutAjouterPrix));
        Message = value.EstLocal ? string.Empty : "Grille serveur (lecture seule).";
    }

    public bool GrilleModifiable => Selection?.EstLocal == true;
    public bool PrixModifiable => GrilleModifiable && PrixSelection is not null;
    /// <summary>
    /// A NombrePrix that is null, zero or negative means no limit. For example, a limit of 3 with 2
    /// prices gives true, and with 3 prices gives false.
    /// </summary>
    public bool PeutAjouterPrix => GrilleModifiable && (Selection?.NombrePrix is not > 0 || Prix.Count < Selection.NombrePrix);

    public async Task LoadAsync()
    {
        // Captured before reloading so the same grid can be reselected by id afterwards.
        var selId = Selection?.Id;

        Grilles.Clear();
        foreach (var g in await _repo.GetGrillesAsync())
            Grilles.Add(g);

        var prix = await _repo.GetPrixAsync();
        // Must be cached before Selection is assigned below, because OnSelectionChanged filters
        // _tousPrix.
        _tousPrix = prix.ToList();

        // If the previous grid no longer exists, the first grid is chosen, or null when the list
        // is empty.
        Selection = Grilles.FirstOrDefault(g => g.Id == selId) ?? Grilles.FirstOrDefault();
    }

    [RelayCommand]
    private async Task NouvelleGrille()
    {
        if (_dialogs.EditerGrilleLocale(null))
            await LoadAsync();
    }

    [RelayCommand]
    private async Task ModifierGrille()
    {
        if (Selection is null) return;
        if (!Selection.EstLocal)
        {
            Message = "Grille serveur : modification interdite.";
            return;
        }
        if (_dialogs.EditerGrilleLocale(Selection))
            await LoadAsync();
    }

    [RelayCommand]
    private async Task SupprimerGrille()
    {
        if (Selection is null) return;
        if (!Selection.EstLocal)
        {
            Message = "Seules les grilles locales sont supprimables.";
            return;
        }
        // Only a Yes answer continues; any other answer leaves everything unchanged.
        if (MessageBox.Show($"Supprimer la grille « {Selection.Nom} » et ses prix ?",
                "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;
        await _repo.DeleteGrilleLocaleAsync(Selection.Id);
        await LoadAsync();
        Message = "Grille supprimée.";
    }

    [RelayCommand]
    private async Task NouveauPrix()
    {
        if (Selection is null) return;
        if (!Selection.EstLocal)
        {
            Message = "Ajout de prix possible uniquement sur une grille locale.";
            return;
        }

        var nombrePrix = Selection.NombrePrix;
        if (nombrePrix is > 0 && Prix.Count >= nombrePrix)
        {
            Message = $"Cette grille est limitée à {nombrePrix} prix.";
            return;
        }

        // The next place is one above the highest, with missing places counted as 0. For example,
        // places 1, 2 and null give 3, and an empty list gives 1.
        var prochainePlace = Prix.Count == 0 ? 1 : Prix.Max(p => p.Place ?? 0) + 1;
        // The number of free slots, or null when there is no limit. For example, NombrePrix 5 with
        // 3 prices gives 2.
        var nbRestant = nombrePrix is > 0 ? nombrePrix - Prix.Count : null;
        // The dialog can call RefreshPrixAsync while it is open, and a true result triggers a full
        // reload.
        if (_dialogs.EditerPrixLocal(null, Selection.Id, prochainePlace, nbRestant, () => RefreshPrixAsync()))
            await LoadAsync();
    }

    [RelayCommand]
    private async Task ModifierPrix()
    {
        if (PrixSelection is null || Selection is null) return;
        if (!Selection.EstLocal)
        {
            Message = "Grille serveur : modification interdite.";
            return;
        }
        // Editing keeps the existing place, defaulting to 1, and passes no remaining count.
        if (_dialogs.EditerPrixLocal(PrixSelection, Selection.Id, PrixSelection.Place ?? 1, null, () => RefreshPrixAsync()))
            await LoadAsync();
    }

    /// <summary>
    /// Refreshes only the prices, leaving Grilles and Selection as they are.
    /// </summary>
    private async Task RefreshPrixAsync()
    {
        if (Selection is null) return;
        var selId = Selection.Id;
        var prix = await _repo.GetPrixAsync();
        _tousPrix = prix.ToList();
        Prix.Clear();
        foreach (var p in _tousPrix.Where(p => p.GrilleId == selId).OrderBy(p => p.Place ?? int.MaxValue))
            Prix.Add(p);
        OnPropertyChanged(nameof(PeutAjouterPrix));
    }

    [RelayCommand]
    private async Task SupprimerPrix()
    {
        if (PrixSelection is null || Selection is null) return;
        if (!Selection.EstLocal)
        {
            Message = "Grille serveur : suppression interdite.";
            return;
        }
        await _repo.DeletePrixLocalAsync(PrixSelection.Id);
        await LoadAsync();
        Message = "Prix supprimé.";
    }
}

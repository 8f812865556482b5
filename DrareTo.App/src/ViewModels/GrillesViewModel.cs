/*
 * Lets a window list, create, edit and delete price grids stored through the repository. LoadAsync
 * refills Grilles from the repository. Selecting a grid copies its name into NomGrille and its
 * prices, sorted by place, into Prix, where the price commands edit them. Enregistrer builds a
 * grid from NomGrille and Prix, saves it, reloads the list and reselects the grid by the returned
 * id. Delete and save are enabled only while a grid is selected.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Courses;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>Gestion des grilles de prix (résultats généraux).</summary>
public partial class GrillesViewModel : ObservableObject
{
    private readonly IGrilleDePrixRepository _repo;

    public ObservableCollection<GrilleDePrix> Grilles { get; } = new();
    public ObservableCollection<PrixGrille> Prix { get; } = new();

    [ObservableProperty] private GrilleDePrix? _grilleSelectionnee;
    [ObservableProperty] private PrixGrille? _prixSelectionne;
    [ObservableProperty] private string _nomGrille = string.Empty;
    [ObservableProperty] private string _message = string.Empty;

    public GrillesViewModel(IGrilleDePrixRepository repo) => _repo = repo;

    public event EventHandler? CloseRequested;

    public async Task LoadAsync()
    {
        // The current id is kept so the same grid is reselected after the reload; otherwise the
        // first grid is selected, or null when the list is empty.
        var selectedId = GrilleSelectionnee?.Id;
        Grilles.Clear();
        foreach (var g in await _repo.GetAllAsync())
            Grilles.Add(g);
        GrilleSelectionnee = Grilles.FirstOrDefault(g => g.Id == selectedId)
            ?? Grilles.FirstOrDefault();
    }

    [RelayCommand]
    private void NouvelleGrille()
    {
        // The new grid exists only in Grilles until Enregistrer saves it.
        var grille = new GrilleDePrix { Nom = "Nouvelle grille" };
        Grilles.Add(grille);
        GrilleSelectionnee = grille;
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task SupprimerGrille()
    {
        if (GrilleSelectionnee is null) return;
        if (MessageBox.Show(
            $"Supprimer la grille « {GrilleSelectionnee.Nom} » ?",
            "Confirmation",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

        // A grid whose Id is not above zero has never been saved, so it is only removed from the
        // list.
        if (GrilleSelectionnee.Id > 0)
            await _repo.DeleteAsync(GrilleSelectionnee.Id);

        Grilles.Remove(GrilleSelectionnee);
        // The first remaining grid is selected, or null when none is left, which disables delete
        // and save.
        GrilleSelectionnee = Grilles.FirstOrDefault();
        Message = "Grille supprimée.";
    }

    [RelayCommand]
    private void AjouterPrix()
    {
        // The next place follows the highest one, not the count: places 1, 2 and 5 give 6, and an
        // empty list gives 1.
        var place = Prix.Count == 0 ? 1 : Prix.Max(p => p.Place) + 1;
        // New rows go into Prix only and reach a grid when Enregistrer copies Prix.
        Prix.Add(new PrixGrille { Place = place, Montant = 0 });
    }

    [RelayCommand]
    private void SupprimerPrix()
    {
        if (PrixSelectionne is not null)
            Prix.Remove(PrixSelectionne);
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task Enregistrer()
    {
        if (GrilleSelectionnee is null) return;
        if (string.IsNullOrWhiteSpace(NomGrille))
        {
            Message = "Le nom de la grille est obligatoire.";
            return;
        }

        // The selected grid's Id is kept with the edited name and rows.
        var grille = new GrilleDePrix
        {
            Id = GrilleSelectionnee.Id,
            Nom = NomGrille.Trim(),
        };
        foreach (var p in Prix)
            grille.Prix.Add(p);

        var id = await _repo.SaveAsync(grille);
        await LoadAsync();
        GrilleSelectionnee = Grilles.FirstOrDefault(g => g.Id == id);
        Message = "Grille enregistrée.";
    }

    [RelayCommand]
    private void Fermer() => CloseRequested?.Invoke(this, EventArgs.Empty);

    private bool HasSelection() => GrilleSelectionnee is not null;

    partial void OnGrilleSelectionneeChanged(GrilleDePrix? value)
    {
        NomGrille = value?.Nom ?? string.Empty;
        // Prix holds the grid's own PrixGrille objects, so edits to existing rows change them
        // directly.
        Prix.Clear();
        if (value is not null)
            foreach (var p in value.Prix.OrderBy(p => p.Place))
                Prix.Add(p);
        // HasSelection depends on the selection, so both commands must re-check whether they can
        // run.
        SupprimerGrilleCommand.NotifyCanExecuteChanged();
        EnregistrerCommand.NotifyCanExecuteChanged();
    }
}

/*
 * Edits one prize grid in a dialog. Init loads a grid's values, or blanks for a new one. Valider
 * saves a trimmed copy through the local repository and closes with true. Annuler closes with
 * false and saves nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>Dialogue d'édition d'une grille de prix, en local.</summary>
public partial class GrilleEditViewModel : ObservableObject
{
    private readonly IReferenceRepository _repo;
    /// <summary>
    /// Zero marks a new grid. Titre depends on it, and it is sent back as Id on save.
    /// </summary>
    private int _id;

    public event EventHandler<bool>? CloseRequested;
    public string Titre => _id == 0 ? "Nouvelle grille de prix" : "Modifier la grille de prix";

    public GrilleEditViewModel(IReferenceRepository repo)
    {
        _repo = repo;
    }

    public void Init(GrilleDePrixFfc? g)
    {
        if (g is null)
        {
            _id = 0;
            Nom = string.Empty;
            NombrePrix = null;
            OrdreClassement = null;
        }
        else
        {
            _id = g.Id;
            Nom = g.Nom ?? string.Empty;
            NombrePrix = g.NombrePrix;
            OrdreClassement = g.OrdreClassement;
        }
        Message = string.Empty;
        // Titre is computed from _id and raises no change by itself, so it is notified here after
        // each Init.
        OnPropertyChanged(nameof(Titre));
    }

    [ObservableProperty] private string _nom = string.Empty;
    [ObservableProperty] private int? _nombrePrix;
    [ObservableProperty] private int? _ordreClassement;
    [ObservableProperty] private string _message = string.Empty;

    [RelayCommand]
    private async Task Valider()
    {
        // A blank or whitespace-only name keeps the dialog open with a message instead of saving.
        if (string.IsNullOrWhiteSpace(Nom))
        {
            Message = "Le nom de la grille est obligatoire.";
            return;
        }
        await _repo.SaveGrilleLocaleAsync(new GrilleDePrixFfc
        {
            Id = _id,
            Nom = Nom.Trim(),
            NombrePrix = NombrePrix,
            OrdreClassement = OrdreClassement,
        });
        CloseRequested?.Invoke(this, true);
    }

    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, false);
}

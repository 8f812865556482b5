/*
 * Drives the modal form for one prize of a grid, either editing an existing entry or adding new
 * ones one place after another. Init sets the mode and must be called before the form is used.
 * Each validation saves through the repository and raises Saved; an edit then closes, while an add
 * moves to the next place until the remaining count runs out. Cancelling reports whether anything
 * was added.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>Formulaire modal d'un prix de grille — place et prix.</summary>
public partial class PrixEditViewModel : ObservableObject
{
    private readonly IReferenceRepository _repo;
    private int _id;
    private int _grilleId;
    /// <summary>
    /// Places still to enter in an add sequence; null means no limit, and edits always set it to
    /// null.
    /// </summary>
    private int? _restantes;
    /// <summary>
    /// Becomes true once a new prize has been saved, so cancelling after some additions still
    /// reports them as saved.
    /// </summary>
    private bool _ajout;

    public PrixEditViewModel(IReferenceRepository repo)
    {
        _repo = repo;
    }

    public event EventHandler<bool>? CloseRequested; // true = enregistré
    public event EventHandler? FocusPrixRequested;
    public event EventHandler? Saved;

    [ObservableProperty] private int? _place;
    [ObservableProperty] private decimal? _prix;
    [ObservableProperty] private string _message = string.Empty;

    public string Titre => _id == 0 ? "Nouveau prix" : "Modifier le prix";

    public void Init(PrixFederation? p, int grilleId, int placeDepart, int? placesRestantes)
    {
        _grilleId = grilleId;
        _ajout = false;
        // A null prize means creation: id 0, starting at placeDepart with an empty amount.
        if (p == null)
        {
            _id = 0;
            Place = placeDepart;
            Prix = null;
            _restantes = placesRestantes;
        }
        else
        {
            _id = p.Id;
            Place = p.Place;
            Prix = p.Prix;
            _restantes = null;
        }

        Message = string.Empty;
        OnPropertyChanged(nameof(Titre));
    }

    [RelayCommand]
    private async Task Valider()
    {
        // Prize amount may stay empty; only the place is required.
        if (Place == null)
        {
            Message = "La place est obligatoire.";
            return;
        }

        await _repo.SavePrixLocalAsync(new PrixFederation
        {
            Id = _id,
            GrilleId = _grilleId,
            Place = Place,
            Prix = Prix
        });
        Saved?.Invoke(this, EventArgs.Empty);

        if (_id != 0)
        {
            // Modification : retour à la grille — pas de création.
            CloseRequested?.Invoke(this, true);
            return;
        }

        // Nouveau : validation consécutive — la place suivante apparaît.
        _ajout = true;
        // For example, with 2 remaining, the first save leaves 1 and advances the place; the
        // second leaves 0 and closes.
        if (_restantes != null)
        {
            _restantes--;
            if (_restantes <= 0)
            {
                CloseRequested?.Invoke(this, true);
                return;
            }
        }

        // An empty place would count as 0, so the next one is 1.
        Place = (Place ?? 0) + 1;
        Prix = null;
        Message = $"Prix ajouté. Place suivante : {Place}.";
        FocusPrixRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, _ajout);
}

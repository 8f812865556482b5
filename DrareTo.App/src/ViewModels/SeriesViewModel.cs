/*
 * Shows the series list from the repository and an edit form filled from the selected entry. Only
 * local entries (`EstLocal`) may be modified or deleted. `EnEdition` marks an ongoing create or
 * edit: while it is set, a change of selection leaves the form alone and `PeutActions` is false.
 * Every save or delete reloads the list and then clears `EnEdition`.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

public partial class SeriesViewModel : ObservableObject, IAsyncLoad
{
    private readonly IReferenceRepository _repo;

    public ObservableCollection<SeriePossible> Series { get; } = new();

    [ObservableProperty]
    private SeriePossible? _selection;

    // Formulaire d'édition.
    [ObservableProperty]
    private int _id;

    [ObservableProperty]
    private string _nom = string.Empty;

    [ObservableProperty]
    private string? _abrev1;

    [ObservableProperty]
    private string? _abrev2;

    [ObservableProperty]
    private int? _ordre;

    [ObservableProperty]
    private bool _estActif = true;

    [ObservableProperty]
    private string _message = string.Empty;

    /// <summary>
    /// Besides driving `PeutActions`, this flag makes `OnSelectionChanged` return early, so a list
    /// click cannot overwrite a form being edited.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PeutActions))]
    private bool _enEdition;

    public SeriesViewModel(IReferenceRepository repo)
    {
        _repo = repo;
    }

    /// <summary>
    /// Les actions CRUD sont désactivées pendant une saisie (créer/modifier)
    /// pour éviter de perdre le formulaire. L'annulation les rétablit.
    /// </summary>
    public bool PeutActions => !EnEdition;

    /// <summary>
    /// Clears before refilling so entries are not duplicated across reloads; `Selection` is not
    /// reset here.
    /// </summary>
    public async Task LoadAsync()
    {
        Series.Clear();
        foreach (var s in await _repo.GetSeriesAsync())
        {
            Series.Add(s);
        }
    }

    /// <summary>
    /// Charge la sélection dans le formulaire (entrée locale ou serveur).
    /// Sans effet pendant une saisie : la sélection ne doit pas écraser le
    /// formulaire.
    /// </summary>
    partial void OnSelectionChanged(SeriePossible? value)
    {
        if (EnEdition || value is null)
        {
            return;
        }

        Id = value.Id;
        Nom = value.Nom;
        Abrev1 = value.Abrev1;
        Abrev2 = value.Abrev2;
        Ordre = value.Ordre;
        EstActif = value.EstActif;
        Message = value.EstLocal ? string.Empty : "Entrée serveur (lecture seule).";
    }

    [RelayCommand]
    private void Nouveau()
    {
        // Clearing the selection first is harmless: `EnEdition` is still false, but the null value
        // makes `OnSelectionChanged` return before touching the form.
        Selection = null;
        Id = 0;
        Nom = string.Empty;
        Abrev1 = null;
        Abrev2 = null;
        Ordre = null;
        EstActif = true;
        EnEdition = true;
        Message = "Nouvelle série locale.";
    }

    [RelayCommand]
    private void Modifier()
    {
        if (Selection is null)
        {
            Message = "Sélectionnez une série.";
            return;
        }

        if (!Selection.EstLocal)
        {
            Message = "Entrée serveur : modification interdite.";
            return;
        }

        Id = Selection.Id;
        Nom = Selection.Nom;
        Abrev1 = Selection.Abrev1;
        Abrev2 = Selection.Abrev2;
        Ordre = Selection.Ordre;
        EstActif = Selection.EstActif;
        EnEdition = true;
        Message = "Modification de la série.";
    }

    [RelayCommand]
    private async Task Enregistrer()
    {
        // An `Id` of 0 means a new entry and is always allowed. A nonzero `Id` needs a selected
        // local entry; for example, `Id` 5 with no selection or with a server selection is
        // refused.
        if (Id != 0 && Selection?.EstLocal != true)
        {
            Message = "Entrée serveur : modification interdite.";
            return;
        }

        if (string.IsNullOrWhiteSpace(Nom))
        {
            Message = "Le nom est obligatoire.";
            return;
        }

        // Only `Nom` is trimmed; the abbreviations are saved exactly as typed.
        await _repo.SaveSerieLocaleAsync(new SeriePossible
        {
            Id = Id,
            Nom = Nom.Trim(),
            Abrev1 = Abrev1,
            Abrev2 = Abrev2,
            Ordre = Ordre,
            EstActif = EstActif
        });
        // Reloads first so the list reflects what the repository stored, then leaves edit mode.
        await LoadAsync();
        EnEdition = false;
        Message = "Série enregistrée.";
    }

    [RelayCommand]
    private async Task Supprimer()
    {
        if (Selection is null || !Selection.EstLocal)
        {
            Message = "Seules les entrées locales sont supprimables.";
            return;
        }

        // Deletes by the selected entry's id, reloads, then empties the form.
        await _repo.DeleteSerieLocaleAsync(Selection.Id);
        await LoadAsync();
        EnEdition = false;
        Id = 0;
        Nom = string.Empty;
        Abrev1 = null;
        Abrev2 = null;
        Ordre = null;
        EstActif = true;
        Message = "Série supprimée.";
    }

    [RelayCommand]
    private void Annuler()
    {
        EnEdition = false;
        if (Selection is not null)
        {
            // Must run after `EnEdition` is set to false; otherwise the handler's guard would
            // return and the form would keep the abandoned edits.
            OnSelectionChanged(Selection);
        }
        else
        {
            Id = 0;
            Nom = string.Empty;
            Abrev1 = null;
            Abrev2 = null;
            Ordre = null;
            EstActif = true;
        }

        Message = "Saisie annulée.";
    }
}

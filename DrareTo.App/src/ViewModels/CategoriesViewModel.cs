/*
 * Shows the category list and edits its entries. LoadAsync refills Categories from the repository.
 * Picking an entry copies its fields into the editable properties, unless an edit is in progress.
 * Nouveau and Modifier enter edit mode, and Enregistrer and Supprimer write through the
 * repository, then reload the list. Only entries whose EstLocal is true can be changed or deleted;
 * other entries stay read-only. EnEdition drives PeutActions and stops a selection change from
 * overwriting the form.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Sync;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>Catégories possibles : lecture du dictionnaire synchronisé + saisie des entrées locales uniquement.</summary>
public partial class CategoriesViewModel(IReferenceRepository repo) : ObservableObject, IAsyncLoad
{
    public ObservableCollection<CategoriePossible> Categories { get; } = [];

    /// <summary>
    /// Assigning Selection runs OnSelectionChanged, which fills the form fields below from the
    /// chosen entry.
    /// </summary>
    [ObservableProperty] private CategoriePossible? _selection;
    /// <summary>
    /// An Id of 0 marks a new entry; any other value refers to an existing one and is checked
    /// against Selection when saving.
    /// </summary>
    [ObservableProperty] private int _id;
    [ObservableProperty] private string _nom = string.Empty;
    [ObservableProperty] private string? _abrev1;
    [ObservableProperty] private string? _abrev2;
    [ObservableProperty] private int? _ordre;
    [ObservableProperty] private bool _estActif = true;
    [ObservableProperty] private string _message = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PeutActions))]
    private bool _enEdition;

    public bool PeutActions => !EnEdition;

    public async Task LoadAsync()
    {
        Categories.Clear();
        foreach (var c in await repo.GetCategoriesAsync(CancellationToken.None))
            Categories.Add(c);
    }

    [RelayCommand]
    private void Nouveau()
    {
        // Selection is cleared while EnEdition is still false, but OnSelectionChanged returns
        // early on null, so the fields are reset by hand below.
        Selection = null;
        Id = 0;
        Nom = string.Empty;
        Abrev1 = null;
        Abrev2 = null;
        Ordre = null;
        EstActif = true;
        EnEdition = true;
        Message = "Nouvelle catégorie locale.";
    }

    [RelayCommand]
    private void Modifier()
    {
        if (Selection is null) { Message = "Sélectionnez une catégorie."; return; }
        // Server entries are rejected before any field is copied, so the form keeps showing
        // read-only values.
        if (!Selection.EstLocal) { Message = "Entrée serveur : modification interdite."; return; }
        Id = Selection.Id;
        Nom = Selection.Nom;
        Abrev1 = Selection.Abrev1;
        Abrev2 = Selection.Abrev2;
        Ordre = Selection.Ordre;
        EstActif = Selection.EstActif;
        EnEdition = true;
        Message = "Modification de la catégorie.";
    }

    [RelayCommand]
    private async Task Enregistrer()
    {
        // A nonzero Id is only accepted when the current selection is local; for example, Id 5
        // with Selection null is refused, while Id 0 always passes as a new entry.
        if (Id != 0 && Selection?.EstLocal != true)
        {
            Message = "Entrée serveur : modification interdite.";
            return;
        }
        if (string.IsNullOrWhiteSpace(Nom)) { Message = "Le nom est obligatoire."; return; }
        // Only the name is trimmed; the abbreviations are stored exactly as typed.
        await repo.SaveCategorieLocaleAsync(
            new CategoriePossible { Id = Id, Nom = Nom.Trim(), Abrev1 = Abrev1, Abrev2 = Abrev2, Ordre = Ordre, EstActif = EstActif },
            CancellationToken.None);
        // The list is reloaded before edit mode ends, so it reflects what the repository now
        // holds.
        await LoadAsync();
        EnEdition = false;
        Message = "Catégorie enregistrée.";
    }

    [RelayCommand]
    private async Task Supprimer()
    {
        if (Selection is null || !Selection.EstLocal) { Message = "Seules les entrées locales sont supprimables."; return; }
        await repo.DeleteCategorieLocaleAsync(Selection.Id, CancellationToken.None);
        await LoadAsync();
        EnEdition = false;
        // The deleted entry no longer exists, so the form goes back to the defaults used by
        // Nouveau.
        Id = 0;
        Nom = string.Empty;
        Abrev1 = null;
        Abrev2 = null;
        Ordre = null;
        EstActif = true;
        Message = "Catégorie supprimée.";
    }

    [RelayCommand]
    private void Annuler()
    {
        EnEdition = false;
        // EnEdition is already false here, so calling the handler directly refills the form from
        // the selection and discards the typed values.
        if (Selection is not null) OnSelectionChanged(Selection); // recharge du courant
        else { Id = 0; Nom = string.Empty; Abrev1 = null; Abrev2 = null; Ordre = null; EstActif = true; }
        Message = "Saisie annulée.";
    }

    partial void OnSelectionChanged(CategoriePossible? value)
    {
        // While editing, clicking another entry must not overwrite the fields being typed.
        if (EnEdition || value is null) return;
        Id = value.Id;
        Nom = value.Nom;
        Abrev1 = value.Abrev1;
        Abrev2 = value.Abrev2;
        Ordre = value.Ordre;
        EstActif = value.EstActif;
        Message = value.EstLocal ? string.Empty : "Entrée serveur (lecture seule).";
    }
}

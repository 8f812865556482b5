/*
 * Holds one rider read from an FFC import for an editable grid. Identity, licence, age, imported
 * category and amount are fixed at creation. Categorie and Serie raise change notifications so the
 * user can reassign them, while CategorieImport keeps the category as imported.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Ligne modifiable de l'import FFC : la catégorie et la série d'un coureur
/// peuvent être requalifiées.
/// </summary>
public class FfcImportRow : ObservableObject
{
    public string Nom { get; init; } = string.Empty;
    public string Prenom { get; init; } = string.Empty;
    public string Club { get; init; } = string.Empty;
    public string LicenceFfc { get; init; } = string.Empty;
    public string? UciId { get; init; }
    public int? Age { get; init; }
    public string? CategorieImport { get; init; }
    public decimal? Montant { get; init; }

    private string? _categorie;
    public string? Categorie
    {
        get => _categorie;
        set => SetProperty(ref _categorie, value);
    }

    private string? _serie;
    public string? Serie
    {
        get => _serie;
        set => SetProperty(ref _serie, value);
    }
}

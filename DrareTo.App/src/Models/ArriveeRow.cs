namespace DrareTo.App.Models;

/// <summary>
/// Ligne d'arrivée pour la grille WPF. Propriétés init-only renseignées par l'appelant.
/// </summary>
public sealed class ArriveeRow
{
    public int Rang { get; init; }
    public int Dossard { get; init; }
    public string Nom { get; init; } = string.Empty;
    public string Club { get; init; } = string.Empty;
    public string Categorie { get; init; } = string.Empty;
    public string Temps { get; init; } = string.Empty;
    public string Ecart { get; init; } = string.Empty;
}

using System.Collections.ObjectModel;

namespace DrareTo.App.Models;

/// <summary>
/// Ligne de classement individuel pour l'affichage WPF.
/// </summary>
public sealed class ClassementRow
{
    public int Rang { get; init; }
    public int Dossard { get; init; }
    public string Nom { get; init; } = string.Empty;
    public string Club { get; init; } = string.Empty;
    public string Categorie { get; init; } = string.Empty;
    /// <summary>
    /// Serie is shown as given, and an empty string means no series.
    /// </summary>
    public string Serie { get; init; } = string.Empty;
    public string Temps { get; init; } = string.Empty;
    public string Ecart { get; init; } = string.Empty;
}

/// <summary>
/// Un groupe de classement individuel : une clé d'entête et la collection
/// observable de ses lignes.
/// </summary>
public sealed class GroupeClassementRow
{
    public string Cle { get; init; } = string.Empty;
    /// <summary>
    /// Lignes is get-only and created once, so callers fill it in place and bindings keep the same
    /// collection.
    /// </summary>
    public ObservableCollection<ClassementRow> Lignes { get; } = new();
}

/// <summary>Une ligne de classement par équipe (club).</summary>
public sealed class EquipeRow
{
    public int Rang { get; init; }
    public string Club { get; init; } = string.Empty;
    /// <summary>
    /// Total is a display string, so ranking order has to be fixed before the rows are built.
    /// </summary>
    public string Total { get; init; } = string.Empty;
    public string Coureurs { get; init; } = string.Empty;
}

/*
 * A starters-list row whose only observable field, EstPartant, backs the checkbox; every other
 * field is set once through init.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DrareTo.App.Models;

/// <summary>Une ligne du tableau des partants (coché = partant).</summary>
public partial class PartantRow : ObservableObject
{
    public int EngagementId { get; init; }
    public int Dossard { get; init; }
    public string Nom { get; init; } = string.Empty;
    public string Club { get; init; } = string.Empty;
    [ObservableProperty] private bool _estPartant;
}

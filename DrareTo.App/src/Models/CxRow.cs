/*
 * A row of the intermediate ranking table. Identity fields are fixed through init, while rank,
 * laps, times and gaps are generated observable properties that notify bound views when they are
 * reassigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DrareTo.App.Models;

/// <summary>Une ligne du tableau des classements intermédiaires.</summary>
public partial class CxRow : ObservableObject
{
    public int EngagementId { get; init; }
    public int Dossard { get; init; }
    public string Nom { get; init; } = string.Empty;
    public string Club { get; init; } = string.Empty;
    public string Categorie { get; init; } = string.Empty;
    [ObservableProperty] private int _rang;
    [ObservableProperty] private int _tours;
    [ObservableProperty] private string _dernierTemps = string.Empty;
    [ObservableProperty] private string _tempsReel = string.Empty;
    [ObservableProperty] private string _ecart = string.Empty;
    [ObservableProperty] private string _ecartRelatif = string.Empty;
    /// <summary>
    /// These raw TimeSpan values sit beside the display strings and raise no change notification.
    /// </summary>
    public TimeSpan DernierTempsValeur { get; set; }
    public TimeSpan DernierTempsReel { get; set; }
}

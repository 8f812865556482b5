/*
 * A mutable row of the live table. Every column except EngagementId and the two TimeSpan values is
 * a generated observable property, so assigning it raises PropertyChanged for the bound grid.
 * Unlike CxRow, the identity columns such as dossard, nom and club are observable too and can be
 * rewritten in place.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DrareTo.App.Models;

/// <summary>Une ligne du tableau du direct (CX·Timer-LIVE d'un manche).</summary>
public partial class LiveRow : ObservableObject
{
    /// <summary>Engagement (<c>Engagement.Id</c>) du coureur visé.</summary>
    public int EngagementId { get; set; }
    [ObservableProperty] private int _rang;
    [ObservableProperty] private int _dossard;
    [ObservableProperty] private string _puce = string.Empty;
    [ObservableProperty] private string _nom = string.Empty;
    [ObservableProperty] private string _club = string.Empty;
    [ObservableProperty] private string _categorie = string.Empty;
    [ObservableProperty] private string _serie = string.Empty;
    [ObservableProperty] private int _tours;
    [ObservableProperty] private string _dernierTemps = string.Empty;
    [ObservableProperty] private string _tempsReel = string.Empty;
    /// <summary>Valeurs triables (temps réel / soustraction / écart relatif en secondes).</summary>
    public TimeSpan DernierTempsValeur { get; set; }
    /// <summary>
    /// Plain properties like this one raise no notification, so a view sorting on them only sees a
    /// new value when it reads the row again.
    /// </summary>
    public TimeSpan DernierTempsReel { get; set; }
    [ObservableProperty] private string _ecart = string.Empty;
    [ObservableProperty] private int _signal;
    [ObservableProperty] private int _batterie;
    [ObservableProperty] private bool _connu;
}

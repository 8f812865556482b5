/*
 * Holds one start-list row. The runner fields are plain properties, and only HeureDepart raises
 * change notifications, which also refresh HeureAffichee.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Depart;
using DrareTo.Application.Engagements;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>Ligne de la liste de départ : coureur + heure éditable.</summary>
public partial class LigneDepart : ObservableObject
{
    public int EngagementId { get; set; }
    public int Dossard { get; set; }
    public string Nom { get; set; } = string.Empty;
    public string Prenom { get; set; } = string.Empty;
    public string? Categorie { get; set; }
    public string? Serie { get; set; }
    public string Club { get; set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HeureAffichee))]
    private TimeSpan? _heureDepart;

    /// <summary>
    /// Trim drops the trailing space when Prenom is empty.
    /// </summary>
    public string NomComplet => $"{Nom} {Prenom}".Trim();
    /// <summary>
    /// A missing time shows as empty. Milliseconds are dropped, so 9:05:30.250 shows as "09:05:30".
    /// </summary>
    public string HeureAffichee =>
        HeureDepart is { } h ? h.ToString(@"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
}

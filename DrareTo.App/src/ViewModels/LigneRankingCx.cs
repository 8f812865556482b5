using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using DrareTo.App.Hosting;
using DrareTo.Application.Depart;
using DrareTo.Domain.Enums;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Ligne d'une fenêtre — le fichier fixe du ranking, ce qu'il contient pour la
/// course locale, et le bouton de sélection du fichier proposé.
/// </summary>
public sealed partial class LigneRankingCx : ObservableObject
{
    public LigneRankingCx(FichierRankingCx fichier)
    {
        Fichier = fichier;
    }

    public FichierRankingCx Fichier { get; }

    /// <summary>
    /// APublier depends on both the analysis and the status, so a change to either one notifies it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(APublier))]
    private AnalyseRankingCx? _analyse;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(APublier))]
    private StatutRankingCx _statut;

    [ObservableProperty] private bool _estSelectionnee;
    /// <summary>Chemin local du fichier choisi pour ce slot.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(NomLocal))]
    private string _cheminLocal = string.Empty;

    /// <summary>Texte du bouton de choix du fichier.</summary>
    [ObservableProperty] private string _etat = "Cliquer pour choisir le fichier";

    /// <summary>Texte d'état du fichier côté serveur.</summary>
    [ObservableProperty] private string _surServeur = "Sur le serveur : …";

    /// <summary>Date/heure du dernier import appliqué pour cette discipline.</summary>
    [ObservableProperty] private string _dernierImport = string.Empty;

    /// Le nom court du fichier local (affiché à côté du chooser).
    public string NomLocal => string.IsNullOrEmpty(CheminLocal) ? string.Empty : System.IO.Path.GetFileName(CheminLocal);

    /// <summary>Vrai si l'analyse contient des entrées et que le statut permet la publication.</summary>
    public bool APublier => Analyse?.Entrees is { Count: >0 }
        && Statut is StatutRankingCx.Pret;
}

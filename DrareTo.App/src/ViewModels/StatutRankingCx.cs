namespace DrareTo.App.ViewModels;

/// <summary>État de l'import des ranking CX Aura.</summary>
public enum StatutRankingCx
{
    /// <summary>Aucun fichier choisi.</summary>
    AChoisir,

    /// <summary>Fichier analysé, aucun blocage.</summary>
    Pret,

    /// <summary>Fichier analysé avec remarques.</summary>
    Remarques,

    /// <summary>Fichier rejeté.</summary>
    Erreur,

    /// <summary>Import confirmé.</summary>
    Publie,
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Où un poste de classement publie une ligne (place, dossard, temps).
/// </summary>
public interface IClassementSink
{
    /// <summary>Place suivante à attribuer.</summary>
    int PlaceSuivante { get; }

    /// <summary>Référentiel dossard → (coureur, club) de la session.</summary>
    IReadOnlyDictionary<int, (string Coureur, string Club)> PartantsParDossard { get; }

    /// <summary>Temps du premier classé.</summary>
    TimeSpan? TempsVainqueur { get; }

    /// <summary>Publie une ligne de classement.</summary>
    Task<bool> ClasserAsync(int dossard, TimeSpan temps, int place, int toursDeRetard);
}

using System;
using System.Threading.Tasks;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Poste de chronométrage individuel (CLM) qui reçoit les passages des coureurs.
/// </summary>
public interface IPassageClmSink
{
    /// <summary>Nombre de tours.</summary>
    int NombreDeTours { get; }

    /// <summary>Passages d'un coureur du poste, ou <c>null</c>.</summary>
    ClmEnCourse? Trouver(int dossard);

    /// <summary>Enregistre un passage au dossard donné ; renvoie l'état et un éventuel message d'erreur.</summary>
    Task<(bool Enregistre, string? Erreur)> EnregistrerPassageAsync(int dossard, int numeroPassage, TimeSpan heure);
}

using DrareTo.Domain.Entities;

namespace DrareTo.Application.Sync;

/// <summary>Cache local des clubs organisateurs (référentiel central).</summary>
public interface IClubOrganisateurRepository
{
    /// <summary>Synchronise le cache local depuis le serveur central : UPSERT. Renvoie (inséré, mis à jour, supprimés) ; supprime un club absent du serveur.</summary>
    Task<(int inserees, int misAJour, int supprimes)> SynchroniserAsync(IReadOnlyCollection<ClubOrganisateur> clubs, CancellationToken ct = default);
    /// <summary>Clubs du cache local, filtrés en option sur le comité (comme _c_clubs WHERE CodeComite in ..).</summary>
    Task<IReadOnlyList<ClubOrganisateur>> GetAsync(int? codeComite = null, CancellationToken ct = default);
}

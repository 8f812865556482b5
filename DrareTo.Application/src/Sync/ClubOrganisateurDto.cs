namespace DrareTo.Application.Sync;

/// <summary>Club organisateur tel que le serveur le publie (GET /api/clubs-organisateurs).</summary>
public sealed record ClubOrganisateurDto(int Id, string Nom, int? Comite, string? Pays);

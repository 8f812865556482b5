namespace DrareTo.Application.Transfert;

/// <summary>La course transférée, telle que l'avis de transfert la décrit.</summary>
public sealed record InfosCourseTransfert(
    DateOnly Date, string Nom, string? Lieu, string Discipline, string? CodeEpreuve,
    string? ClubOrganisateur, int? ComiteCode, string? ComiteNom);

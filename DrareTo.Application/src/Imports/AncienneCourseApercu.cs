using DrareTo.Domain.Enums;

namespace DrareTo.Application.Imports;

/// <summary>
/// Une course de l'ancienne base, avec ce qu'elle apporterait : le nombre de lignes par table (engagements,
/// résultats, passages) - l'opérateur sait ainsi quelles courses portent un temps réel complet.
/// </summary>
public sealed record AncienneCourseApercu(int IdAncien, string Nom, DateOnly? Date, string? Lieu, TypeCourse Type,
    string? CodeEpreuve, int NbEngagements, int NbResultats, int NbPassages, bool DejaPresente);

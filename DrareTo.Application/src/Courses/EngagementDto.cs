using DrareTo.Domain.Enums;

namespace DrareTo.Application.Courses;

/// <summary>Projection client d'une participation avec inscrit du licencié associé.</summary>
public sealed record EngagementDto(
    int            Dossard,
    string         NumeroTranspondeur,
    string         Categorie,
    string         Serie,
    decimal?       Montant,
    bool           Paye,
    bool           Internet,
    string         HeureDepart,
    StatutCoureur  Statut,
    LicencieDto    Licencie);

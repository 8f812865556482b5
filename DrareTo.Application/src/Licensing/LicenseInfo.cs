namespace DrareTo.Application.Licensing;

/// <summary>
/// Résultat de la lecture de la licence signée (addendum, section 4.5) : exposée par
/// <see cref="ILicenseService.Etat"/> elle pilote le bandeau de l'interface.
/// </summary>
public sealed record LicenseInfo(
    bool EstValide,
    string? Titulaire,
    string Message,
    DateOnly? Expiration = null,
    string? Numero = null)
{
    /// <summary>État « pas de licence installée » — le mode limité de la version libre.</summary>
    public static LicenseInfo Absente { get; } = new(
        false, null, "Version libre — limitée à 3 courses et 10 engagés (épreuves hors AURA).");
}

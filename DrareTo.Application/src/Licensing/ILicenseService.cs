namespace DrareTo.Application.Licensing;

/// <summary>
/// Service applicatif de la licence (addendum) : vérifie via <c>FileLicenseService</c> le
/// fichier posé dans le dossier de l'application ou le secret de poste, expose l'état, le jeton
/// et les garde-fous de la version libre (3 courses, 10 engagés, épreuves hors AURA).
/// </summary>
public interface ILicenseService
{
    /// <summary>Nombre maximal d'engagés de la version libre.</summary>
    public const int LimiteEngages = 10;

    /// <summary>Nombre maximal de courses de la version libre.</summary>
    public const int LimiteCourses = 3;

    /// <summary>État courant (absente si aucun jeton valide).</summary>
    LicenseInfo Etat { get; }

    /// <summary>Jeton brut courant (local) ; null si aucune licence.</summary>
    string? Jeton { get; }

    /// <summary>Vrai si l'épreuve est hors France/AURA (code comité hors C41/41 ou absent).</summary>
    bool Debride(string? codeEpreuve);

    /// <summary>Peut-on ajouter un engagement, compte tenu du nombre actuel ?</summary>
    bool AutoriseEngage(int nbActuels, string? codeEpreuve);

    /// <summary>Relit le jeton de licence.</summary>
    LicenseInfo Recharger();

    /// <summary>Importe un .lic choisi au disque : le valide et le pose dans la data dir.</summary>
    LicenseInfo Installer(string cheminFichierSource);

    /// <summary>Importe un contenu de licence signé existant (saisie ou presse-papiers).</summary>
    LicenseInfo InstallerContenu(string contenuJeton);

    /// <summary>Révoque la licence courante et relit l'état (retour à la version libre).</summary>
    LicenseInfo Revoquer();

    /// <summary>Vrai pour un code comité AURA (C41… ou commençant par 41), épreuves comprises.</summary>
    public static bool CodeComiteAura(string? codeEpreuve)
    {
        // Null, empty or blank codes are not AURA, which per Debride makes the event unrestricted.
        if (string.IsNullOrWhiteSpace(codeEpreuve)) { return false; }
        // Trimmed before testing, so " C41…" matches; the "41" form is case-sensitive only because
        // digits have no case.
        var code = codeEpreuve.Trim();
        // "C41" is prefix-only, so "C410" or "C41X" also count as AURA.
        return code.StartsWith("C41", StringComparison.OrdinalIgnoreCase)
            || code.StartsWith("41", StringComparison.Ordinal);
    }
}

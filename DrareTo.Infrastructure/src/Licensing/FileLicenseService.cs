using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using DrareTo.Application.Licensing;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.Infrastructure.Licensing;

/// <summary>
/// Installation de la licence <b>hors-ligne</b> (cf. ADR 0008) : depuis un fichier de licence
/// <c>{base64 du JSON}.{signature base64}</c>, vérifie la signature RSA (SHA-256) avec la clé publique
/// embarquée puis l'installe à l'emplacement de licence. Aucun envoi de données, aucun mouchard.
/// <para/>
/// <b>Clé publique</b> : uniquement la clé embarquée (<see cref="PublicKeyPem"/>), épinglée. Aucun
/// repli sur un fichier posé à côté du binaire : “le binaire fait foi, pas le serveur”, et un fichier
/// accessible en écriture sans droits elevés permettrait de faire accepter une licence forgée
/// (cf. docs/SECURITE.md §3.1).
/// </summary>
public sealed class FileLicenseService : ILicenseService
{
    /// <summary>
    /// Clé publique du signataire officiel, épinglée dans le binaire — pendant public de
    /// <c>licence-keys/licence-private.pem</c> (jamais dans le dépôt).
    /// </summary>
    private const string PublicKeyPem = """
        -----BEGIN PUBLIC KEY-----
        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAxvA2NV5iIuz+UHTLozmT
        RBP+qeeI8XkE/b+YbhRvioU3LzZmdKWaefMMFk6rwwHw+F6eaSQ1b4TwQdw5vUrA
        CmtWl/YjvaTBbv9X8qSe3qjf8rIGMNYE6SKWoCyxoQwXamk2ExYzfCiQsgcQA5A1
        6RcIzfmi+Mtx2uj1bq9UBf31S7Om9gDoTX2bc8P+dRWfSTahUE1LiQdNZzXGcRf4
        3g7yA12EEG5PnK0eBsNvTzXmO/PN7wCpiZpkoO5bb2RGmM2ALC8kceLfcOaN+h13
        YwpdBYkYxfKW3CTFGQGYv6szvgFpxWTnOe8/omiW86/EYZYN0YZncQQRTQe0bn/R
        mQIDAQAB
        -----END PUBLIC KEY-----
        """;

    private readonly string _path;
    private readonly string _publicKeyPem;
    /// <summary>Empreinte de CETTE machine (<c>null</c> ⇒ non vérifiée).</summary>
    private readonly string? _machine;

    public FileLicenseService(string? path = null, string? publicKeyPem = null,
        string? empreinteMachine = null)
    {
        // Tests can inject another path and key; production uses the standard path and the
        // embedded key.
        _path = path ?? DrareToPaths.LicensePath;
        _publicKeyPem = publicKeyPem ?? PublicKeyPem;
        _machine = empreinteMachine;
        // State is computed once at construction; later changes on disk are seen only through
        // Recharger, Installer or Revoquer.
        Etat = Valider();
    }

    public LicenseInfo Etat { get; private set; }

    public string? Jeton
    {
        get
        {
            try
            {
                // The file is read on every access and never cached, so this can differ from Etat
                // if the file changed since the last validation.
                return File.Exists(_path) ? File.ReadAllText(_path).Trim() : null;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }

    public bool Debride(string? codeEpreuve)
        => Etat.EstValide || ILicenseService.CodeComiteAura(codeEpreuve);

    /// <summary>
    /// Without an unlocked event, the limit is strict: with 9 entries a tenth is allowed, with 10
    /// it is refused.
    /// </summary>
    public bool AutoriseEngage(int nbActuels, string? codeEpreuve)
        => Debride(codeEpreuve) || nbActuels < 10;

    public LicenseInfo Recharger() => Etat = Valider();

    public LicenseInfo Installer(string cheminFichierSource)
    {
        try
        {
            return InstallerContenu(File.ReadAllText(cheminFichierSource));
        }
        catch (Exception ex)
        {
            return Etat = new LicenseInfo(false, null, "Licence illisible : " + ex.Message);
        }
    }

    public LicenseInfo InstallerContenu(string contenuJeton)
    {
        try
        {
            // The token is verified before it is written, so an invalid token never overwrites a
            // good licence file.
            var verif = Verifier(contenuJeton);
            if (!verif.EstValide)
            {
                return Etat = verif;
            }
            // The path always has a directory part here, so the null-forgiving operator holds for
            // absolute paths.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, contenuJeton);
            return Etat = verif;
        }
        catch (Exception ex)
        {
            return Etat = new LicenseInfo(false, null, "Licence illisible : " + ex.Message);
        }
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Volontairement indépendant de la signature du jeton : un jeton expiré, falsifié ou laissé
    /// sur un autre poste doit pouvoir être déposé — <see cref="File.Delete"/> ne requiert pas
    /// la clé embarquée (<see cref="PublicKeyPem"/>).
    /// </remarks>
    public LicenseInfo Revoquer()
    {
        // Suppression idempotente ; un poste en écoute seule (pas de droits d'écriture sur le
        // fichier) reste affiché comme actif.
        try
        {
            if (File.Exists(_path))
            {
                File.Delete(_path);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Reloading shows the real state after a failed delete, which is still active if the
            // file remains; the invalid-state message is replaced to explain why.
            Recharger();
            return new LicenseInfo(Etat.EstValide, Etat.Titulaire,
                "Révocation impossible : " + ex.Message, Etat.Expiration, Etat.Numero);
        }
        return Recharger();
    }

    private LicenseInfo Valider()
    {
        if (!File.Exists(_path))
        {
            return LicenseInfo.Absente;
        }

        try
        {
            return Verifier(File.ReadAllText(_path));
        }
        catch (Exception ex)
        {
            return new LicenseInfo(false, null, "Licence illisible : " + ex.Message);
        }
    }

    /// <summary>Vérifie la signature et le contenu du jeton (<c>base64(json).base64(signature)</c>),
    /// sans l'installer (ADR 0008).</summary>
    private LicenseInfo Verifier(string contenu)
    {
        // Exactly one dot is required; base64 never contains '.', so a token with two dots is
        // rejected.
        var parties = contenu.Trim().Split('.');
        if (parties.Length != 2)
        {
            return new LicenseInfo(false, null, "Format de licence invalide.");
        }

        byte[] donnees, signature;
        try
        {
            donnees = Convert.FromBase64String(parties[0]);
            signature = Convert.FromBase64String(parties[1]);
        }
        catch (FormatException)
        {
            return new LicenseInfo(false, null, "Encodage de licence invalide.");
        }

        using var rsa = RSA.Create();
        // The key comes from configuration or the embedded constant; ImportFromPem throws on a bad
        // PEM, and the callers catch that as an unreadable licence.
        rsa.ImportFromPem(_publicKeyPem.AsSpan());
        if (!rsa.VerifyData(donnees, signature, HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1))
        {
            return new LicenseInfo(false, null, "Signature de licence invalide.");
        }

        // Signature valide → le contenu signé fait foi.
        string? titulaire = null, machine = null, exp = null, cle = null;
        try
        {
            // The signature covers the raw bytes, not the parsed JSON, so any change to the
            // content invalidates the token.
            using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(donnees));
            if (doc.RootElement.TryGetProperty("titulaire", out var t))
            {
                // GetString throws if a field is not a string, and that escapes this catch to the
                // callers' general handlers.
                titulaire = t.GetString();
            }
            if (doc.RootElement.TryGetProperty("machine", out var m))
            {
                machine = m.GetString();
            }
            if (doc.RootElement.TryGetProperty("expiration", out var e))
            {
                exp = e.GetString();
            }
            if (doc.RootElement.TryGetProperty("cle", out var k))
            {
                cle = k.GetString();
            }
        }
        catch (JsonException)
        {
            // Contenu inlisible : licence non identifiée (titulaire/expiration absents).
        }

        // Licence liée à un poste ⇒ elle ne sert QUE sur ce poste (la signature empêche
        // d'effacer le champ). Une licence sans champ `machine` est attachée à la clé matérielle.
        if (!string.IsNullOrEmpty(machine) && _machine is not null
            && !string.Equals(machine, _machine, StringComparison.OrdinalIgnoreCase))
        {
            return new LicenseInfo(false, titulaire, "Licence valide pour un autre poste (activation liée à la machine).");
        }

        // An absent or unparsable date means no expiry, and DateOnly.TryParse depends on the
        // current culture.
        DateOnly? expiration = DateOnly.TryParse(exp, out var d) ? d : null;
        // The expiry day itself is still valid; the licence fails only from the following day.
        if (expiration is { } e2 && e2 < DateOnly.FromDateTime(DateTime.Today))
        {
            return new LicenseInfo(false, titulaire, $"Licence expirée le {e2:dd/MM/yyyy}.", e2, cle);
        }

        return new LicenseInfo(true, titulaire,
            titulaire is null ? "Licence valide." : $"Licence valide — {titulaire}.", expiration, cle);
    }
}

using DrareTo.Domain.Entities;

namespace DrareTo.Application.Licencies;

/// <summary>Abstraction de persistance des licenciés (SQLite, éventuellement chiffré).</summary>
public interface ILicencieRepository
{
    /// <summary>
    /// Returns null when no licence holder has this id.
    /// </summary>
    Task<Licencie?> GetAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Lookup by licence number alone; null when none matches.
    /// </summary>
    Task<Licencie?> GetByNumeroAsync(string numeroLicence, CancellationToken ct = default);
    /// <summary>
    /// Returns at most max matches, 50 unless the caller asks for more.
    /// </summary>
    Task<IReadOnlyList<Licencie>> SearchAsync(string terme, int max = 50, CancellationToken ct = default);
    /// <summary>
    /// Returns the stored licence holder, which the caller should use from then on rather than the
    /// object passed in.
    /// </summary>
    Task<Licencie> AddAsync(Licencie licencie, CancellationToken ct = default);
    /// <summary>
    /// Changing a licence holder updates its local modification time, so it is picked up by the
    /// next sync upload.
    /// </summary>
    Task UpdateAsync(Licencie licencie, CancellationToken ct = default);

    /// <summary>Identification d'un engagé par son identifiant UCI ou son numéro de licence.</summary>
    Task<Licencie?> GetByUciOuLicenceAsync(string terme, CancellationToken ct = default);

    /// <summary>
    /// Lookup by UCI id only, the key used to upsert on the central server.
    /// </summary>
    Task<Licencie?> GetByUciIdAsync(string uciId, CancellationToken ct = default);

    // synchronisation MySQL (cf. SynchroLicencies.cs)
    /// <summary>Licenciés modifiés depuis la dernière synchro réussie (encore jamais synchronisés si null).</summary>
    Task<IReadOnlyList<Licencie>> GetASynchroniserAsync(int max = 2000, CancellationToken ct = default);

    /// <summary>Amorçage du premier envoi : marque comme synchronisés tous les licenciés existants (l'utilisateur
    /// part du principe que son fichier actuel fait foi) — évite de pousser un gros historique d'un coup la
    /// première fois. Renvoie le nombre de licenciés marqués.</summary>
    Task<int> AmorcerEnvoiInitialAsync(CancellationToken ct = default);

    /// <summary>Marque les licenciés comme synchronisés (toujours >= à leur dernière modif locale, posée par le
    /// trigger SQLite `Licencie_TouchModifieA_*`).</summary>
    Task MarquerSynchronisesAsync(IReadOnlyList<string> uciIds, CancellationToken ct = default);

    /// <summary>Intègre (INSERT ou UPDATE) les licenciés reçus du serveur central — V2, en supposant l'identifiant
    /// UCI comme clé primaire côté serveur. Par défaut "le dernier modifié gagne" (V2) : schéma sans compteur de
    /// modification, donc le plus récent (`ModifieA`) l'emporte en cas de conflit — ce n'est pas le mode du client
    /// MySQL local (qui fait, lui, un compteur + résolution de conflit). Les licenciés déjà modifiés localement
    /// depuis la dernière synchro sont écrasés par la version centrale. **Deux exceptions** (consentement RGPD) :
    /// (1) un licencié local déjà marqué "ne pas transmettre" (`IgnorerTransfert`) n'est jamais écrasé par un
    /// retour central — ce consentement-là est de la décision locale, pas un drapeau technique de synchro ; (2) une
    /// revue RGPD émanant directement du *club* (flux annuaire MySQL, heure serveur passée en paramètre) prime
    /// toujours sur la revue propagée en V2 — la V2 n'a aucun espace de nommage de source et n'envoie pas
    /// d'intention de revue, donc son heure seule ne peut pas départager les deux. Renvoie (créés, mis à jour)
    /// (additif, suit le pattern ICourseRepository.IntegrerDepuisCentralAsync).</summary>
    Task<(int crees, int misAJour)> IntegrerDepuisCentralAsync(IReadOnlyList<LicencieCentral> licencies, CancellationToken ct = default);
}

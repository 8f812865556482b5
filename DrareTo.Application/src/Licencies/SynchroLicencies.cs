using DrareTo.Application.Sync;

namespace DrareTo.Application.Licencies;

/// <summary>
/// Orchestre la synchronisation des licenciés avec le serveur central : amorçage initial (reprise de
/// votre base existante), réception du flux incrémental, puis envoi des modifications locales.
/// </summary>
public sealed class SynchroLicencies : ISynchroLicencies
{
    private readonly IClubsServerApi _serveur;
    private readonly ILicencieRepository _licencies;
    private readonly Parametres.IParametresRepository _parametres;

    public SynchroLicencies(IClubsServerApi serveur, ILicencieRepository licencies, Parametres.IParametresRepository parametres)
    {
        _serveur = serveur;
        _licencies = licencies;
        _parametres = parametres;
    }

    /// <inheritdoc />
    public async Task<ResultatSynchroLicencies> SynchroniserAsync(CancellationToken ct = default)
    {
        // The same settings object is saved after seeding and again after the cursor moves, so the
        // second save keeps the seeding flag.
        var reglages = await _parametres.GetAsync(ct).ConfigureAwait(false);

        // 1) Amorçage : première fois, on pousse toute la base locale vers le central.
        if (!reglages.AmorcageLicenciesFait)
        {
            await _licencies.AmorcerEnvoiInitialAsync(ct).ConfigureAwait(false);
            // The flag is saved right after the full upload, so a later failure while receiving
            // does not repeat the upload.
            reglages.AmorcageLicenciesFait = true;
            await _parametres.SaveAsync(reglages, ct).ConfigureAwait(false);
        }

        // 2) Réception du flux à partir du curseur.
        var recus = await _serveur.GetLicenciesAsync(reglages.DerniereSyncLicencies, ct).ConfigureAwait(false);
        var lot = recus.Select(Convertir).ToList();
        var (ajoutes, modifies) = await _licencies.IntegrerDepuisCentralAsync(lot, ct).ConfigureAwait(false);

        // Nouveau curseur = plus grand horodatage serveur vu (ou laissé inchangé à défaut).
        if (recus.Count > 0)
        {
            // Max on nullable dates skips nulls. If every timestamp is null, the cursor stays
            // where it was and the same changes are fetched again.
            var max = recus.Max(l => l.MisAJourLe);
            if (max.HasValue)
            {
                reglages.DerniereSyncLicencies = max;
                await _parametres.SaveAsync(reglages, ct).ConfigureAwait(false);
            }
        }

        // 3) Envoi : vos licenciés jamais poussés, ou modifiés depuis le dernier envoi.
        var envoyes = await EnvoyerAsync(ct).ConfigureAwait(false);

        return new ResultatSynchroLicencies(recus.Count, ajoutes, modifies, envoyes);
    }

    /// <inheritdoc />
    public async Task<int> EnvoyerSiPossibleAsync(CancellationToken ct = default)
    {
        // On these failures nothing is marked as synchronised, so the same records are picked up
        // again on the next call.
        try { return await EnvoyerAsync(ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
            return 0; // central injoignable : on retentera plus tard, sans casser la ressaisie
        }
    }

    private async Task<int> EnvoyerAsync(CancellationToken ct)
    {
        // At most 2000 records are sent per call. Any others wait for a later call.
        var lot = await _licencies.GetASynchroniserAsync(2000, ct).ConfigureAwait(false);
        if (lot.Count == 0)
        {
            return 0;
        }
        // Records without a UciId are neither sent nor marked, so they stay pending on every call.
        var dto = lot.Where(l => !string.IsNullOrWhiteSpace(l.UciId))
            .Select(l => new LicencieCentralDto(l.UciId, l.NumeroLicence, l.Nom, l.Prenom, l.DateNaissance,
                l.Sexe, l.Nationalite, l.Categorie, l.Club?.Nom, null))
            .ToList();
        if (dto.Count == 0)
        {
            return 0;
        }
        await _serveur.PousserLicenciesAsync(dto, ct).ConfigureAwait(false);
        // Records are marked only after the push returns. If the push throws, they are sent again
        // next time.
        await _licencies.MarquerSynchronisesAsync(dto.Select(l => l.UciId).ToList(), ct).ConfigureAwait(false);
        return dto.Count;
    }

    private static LicencieCentral Convertir(LicencieCentralDto d)
        => new(d.UciId, d.NumeroLicence, d.Nom, d.Prenom, d.DateNaissance, d.Sexe, d.Nationalite, d.Categorie, d.Club);
}

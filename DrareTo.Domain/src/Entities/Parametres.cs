namespace DrareTo.Domain.Entities;

/// <summary>
/// Paramètres globaux de l'application (singleton). Remplace les Registres de XPCoureurForm
/// + personnalisation.ini + blobs BIG_BIN.
/// </summary>
public class Parametres
{
    /// <summary>
    /// Single settings row: Id defaults to 1 so every read and write hits the same record.
    /// </summary>
    public int Id { get; set; } = 1;

    // PersonnalisationForm
    public bool VoirLogoUci { get; set; }
    public bool VoirLogoFfc { get; set; } = true;
    public string? PiedDePage { get; set; } = "Retrouvez tous ces classements sur www.votrecourse.com";
    public double HauteurEmargementMm { get; set; } = 8.0;

    // XPCoureurForm
    public bool ChronoTagActif { get; set; } = true;
    public bool LogsActives { get; set; } = true;

    // ProcesForm2 (cyclo-cross)
    public bool CxValidationTroisEntrees { get; set; } = true;

    // Décodeur logiciel (remplace m7connexion.ini + signal RS232 pour la compat rétroactive)
    public string DecoderMode { get; set; } = "Simule";
    public string DecoderHost { get; set; } = "192.168.0.10";
    public int DecoderPort { get; set; } = 2008;

    // Comité régional pour la synchro des licenciés. Null = importer tous les comités
    // mappables, sinon restreindre à un seul comité (clé CODE numérique).
    public int? ComiteRegionalCode { get; set; }

    // Remplace le Registre HKCU\Software\DrareTo\Config\SynchroParcours_GetLicencies :
    // UTC de début de la dernière synchro réussie (null = jamais synchronisé).
    public DateTimeOffset? DerniereSyncLicencies { get; set; }

    // Drapeau d'amorçage des licenciés, posé une seule fois au premier démarrage.
    public bool AmorcageLicenciesFait { get; set; }
}

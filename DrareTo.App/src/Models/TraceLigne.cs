using System.Globalization;

namespace DrareTo.App.Models;

/// <summary>Une ligne du protocole : ce qui a été reçu (RX), envoyé (TX) ou un évènement système.</summary>
public sealed class TraceLigne
{
    public required DateTime Horodatage { get; init; }
    public required SensTrame Sens { get; init; }
    /// <summary>Trame au format XML (peut être long) ou libellé de l'évènement.</summary>
    public string Details { get; init; } = string.Empty;
    /// <summary>Résumé lisible de la ligne (tag + lignetemps, ou texte système).</summary>
    public required string Libelle { get; init; }

    /// <summary>
    /// Invariant culture keeps the separators fixed whatever the machine's regional settings.
    /// </summary>
    public string HeureTexte => Horodatage.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);

    /// <summary>
    /// Any value other than Rx or Tx, including Systeme, shows as "SYS".
    /// </summary>
    public string SensTexte => Sens switch
    {
        SensTrame.Rx => "RX",
        SensTrame.Tx => "TX",
        _ => "SYS"
    };
}

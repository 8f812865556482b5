namespace DrareTo.Application.Reporting;

/// <summary>
/// Données du :droitsBordereau (récapitulatif des inscrits par type,
/// V-refonte.md §4-4).
/// </summary>
public sealed record DroitsBordereauData(
    DroitInternetLigne InternetU1517,
    DroitInternetLigne InternetU19Sen,
    DroitInternetLigne InternetEcoles,
    int U1517,
    int U19Sen,
    int Access,
    int Ecoles)
{
    /// <summary>Fabrique l'ensemble depuis une répartition des droits.</summary>
    public static DroitsBordereauData Depuis(RepartitionDroits r) =>
        new(
            new DroitInternetLigne(r.InternetU1517, r.TarifU1517),
            new DroitInternetLigne(r.InternetU19Sen, r.TarifU19Sen),
            new DroitInternetLigne(r.InternetEcoles, r.TarifEcoles),
            r.U1517,
            r.U19Sen,
            r.Access,
            r.Ecoles);
}

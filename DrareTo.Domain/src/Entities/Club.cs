namespace DrareTo.Domain.Entities;

/// <summary>
/// Club (référentiel, alimenté par sync ffc.fr/ffsport.fr). Migre depuis la colonne
/// texte CoureurMessage.ClubQualident, normalisée vers cette table avec référentiel.
/// </summary>
public class Club
{
    /// <summary>
    /// Club; CodeFFC and the regional committee are optional, so a club can exist with a name only.
    /// </summary>
    public int Id { get; set; }
    public string Nom { get; set; } = string.Empty;
    public string? CodeFFC { get; set; }
    public int? ComiteRegionalId { get; set; }
    public ComiteRegional? ComiteRegional { get; set; }
}

namespace DrareTo.Domain.Entities;

/// <summary>
/// Adresse mail de notification. Migre depuis la table ADRMail.
/// </summary>
public class AdresseMail
{
    /// <summary>
    /// Notification address; Type is optional while Nom and Mail default to empty strings.
    /// </summary>
    public int Id { get; set; }
    public string? Type { get; set; }
    public string Nom { get; set; } = string.Empty;
    public string Mail { get; set; } = string.Empty;
}

/*
 * Holds a transponder's number, an optional NumeroRapide and an availability flag that defaults to
 * true.
 */
namespace DrareTo.Domain.Entities;

public class Transpondeur
{
    public int Id { get; set; }
    public string Numero { get; set; } = string.Empty;
    public int? NumeroRapide { get; set; }
    public bool Disponible { get; set; } = true;
}

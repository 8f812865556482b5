/*
 * Immutable record with value equality, in which Ordre and NombrePrix may be null.
 */
namespace DrareTo.Application.Sync;

public sealed record GrilleDto(int Id, string Nom, int? Ordre, int? NombrePrix, string Pays);

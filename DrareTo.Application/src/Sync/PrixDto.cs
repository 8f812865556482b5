/*
 * Immutable record with value equality, in which every field except Id is nullable.
 */
namespace DrareTo.Application.Sync;

public sealed record PrixDto(int Id, int? Grille, int? Place, decimal? Prix);

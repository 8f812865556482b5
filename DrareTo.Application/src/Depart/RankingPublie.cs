/*
 * Pairs a count of riders with an optional, nullable deposit timestamp.
 */
namespace DrareTo.Application.Depart;

public sealed record RankingPublie(int Coureurs, DateTimeOffset? DeposeLe);

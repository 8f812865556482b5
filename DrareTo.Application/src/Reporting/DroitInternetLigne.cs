namespace DrareTo.Application.Reporting;

/// <summary>Récapitulatif d'un type de «droits internet» (V-refonte.md §4-4).</summary>
public sealed record DroitInternetLigne(int Nombre, decimal? Tarif);

namespace DrareTo.Application.Reporting;

/// <summary>Une ligne «droit engagement» du récapitulatif des droits.</summary>
public sealed record DroitEngagementLigne(string Categorie, decimal? Montant);

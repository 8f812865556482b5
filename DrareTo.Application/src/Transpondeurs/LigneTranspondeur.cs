namespace DrareTo.Application.Transpondeurs;

/// <summary>Une ligne du tableau des transpondeurs : numéro rapide facultatif et numéro de puce.</summary>
public sealed record LigneTranspondeur(int? NumeroRapide, string Numero);

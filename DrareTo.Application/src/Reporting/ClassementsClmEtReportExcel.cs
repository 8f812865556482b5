using System.Collections.Generic;

namespace DrareTo.Application.Reporting;

/// <summary>Ligne du classement général CLM (tableau rang › dossard › … › temps › écart + temps par inter).</summary>
public sealed record LigneClassementClmXlsx(
    string Rang, int Dossard, string Nom, string Prenom, string Club, string UciId, string NumeroLicence,
    string Categorie, string Serie, IReadOnlyList<TempsInterXlsx> Inters, string Temps, string Ecart);

/// <summary>Un temps et un classement intermédiaire (un des points de passage d'un coureur CLM).</summary>
public sealed record TempsInterXlsx(string Temps, int? Rang);

/// <summary>Une ligne d'officiel pour le tableau du dossier officiel.</summary>
public sealed record OfficielLigne(string Role, string NomPrenom, string ComiteRegional, string Qualification);

/// <summary>Un fait notable alimentant le dossier officiel.</summary>
public sealed record FaitDossier(bool Penalite, string UciId, string NomPrenom, string Commentaire);

/// <summary>
/// Données de la section officielle du dossier officiel.
/// </summary>
/// <param name="Officiels">Composition du jury et du collège.</param>
/// <param name="Categories">Catégories disputées par l'épreuve.</param>
/// <param name="Series">Séries disputées par l'épreuve.</param>
/// <param name="ControleMedical">Vrai si un contrôle médical a été jugé utile.</param>
/// <param name="ComiteRegional">Comité régional officiel, facultatif.</param>
/// <param name="Faits">Faits marquants et commentaires du dossier officiel, facultatifs.</param>
public sealed record DossierOfficielData(
    IReadOnlyList<OfficielLigne> Officiels,
    IReadOnlyList<string> Categories,
    IReadOnlyList<string> Series,
    bool ControleMedical,
    string? ComiteRegional = null,
    IReadOnlyList<FaitDossier>? Faits = null);

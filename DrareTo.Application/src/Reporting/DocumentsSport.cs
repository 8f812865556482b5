using System.Collections.Generic;

namespace DrareTo.Application.Reporting;

/// <summary>Une ligne de la place de grille (CX uniquement).</summary>
public sealed record PlaceGrilleCx(int Place, int Ligne, int Dossard, string NomPrenom, string Club, string Origine);

/// <summary>Une ligne d'engagement. Nom et Prénom sont exposés séparément.</summary>
public sealed record EngageLigne(int Dossard, string Nom, string Prenom, string Club, string Categorie, string Serie, string? Heure = null);

/// <summary>Document produit pour la file d'impression, avec son aperçu (PDF + pages PNG).</summary>
public sealed record DocumentApercu(byte[] Pdf, IReadOnlyList<byte[]> PagesPng);

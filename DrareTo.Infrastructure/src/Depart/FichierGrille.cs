namespace DrareTo.Infrastructure.Depart;

/// <summary>Fichier lu sur le serveur : son contenu et sa date de dépôt.</summary>
public sealed record FichierGrille(byte[] Contenu, DateTime DeposeLe);

namespace DrareTo.App.ViewModels;

/// <summary>Ligne d'un tableau de classement d'une classe : rang, dossard, nom, club, temps</summary>
public sealed record ClmClasse(
    string Rang,
    int Dossard,
    string NomComplet,
    string Club,
    string Temps,
    string Ecart = "",
    string Moyenne = "");

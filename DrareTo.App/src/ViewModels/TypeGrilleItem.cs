using DrareTo.Application.Depart;

namespace DrareTo.App.ViewModels;

/// <summary>Type de grille de départ proposé dans l'accueil. La valeur est le type RÉEL stocké
/// (TypeGrilleCx), le libellé est celui présenté à l'utilisateur.</summary>
public sealed record TypeGrilleItem(TypeGrilleCx Valeur, string Libelle);

using DrareTo.Application.Reporting;
namespace DrareTo.Application.Classements;

/// <summary>Document de classement par équipes clubs (affichage et impression).</summary>
public interface IClassementEquipeReport
{
    /// <param name="auxPoints">mode points ET comptages réglés ⇒ « Sur points FFC » ; sinon arrivée.</param>
    DocumentApercu Generer(EnTeteClassement entete, IReadOnlyList<LigneClassementEquipe> equipes,
        bool auxPoints, byte[]? logo = null, bool officieux = false);
}

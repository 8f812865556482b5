namespace DrareTo.Application.Reporting;

/// <summary>Manuel d'utilisation PDF généré par l'application (DOCUMENTATION.md R073,
/// DrareTo.Documentation.Reporting) — alternative .NET pour ce rapport spécifique seulement, **pas** pour
/// tous les rapports/mails du client Delphi d'origine (cf. DOCUMENTATION.md "Trace de construction")
/// — le reste se fait, et continuera de se faire, côté WELNEZO/QuestPDF, pas côté .NET/Avalonia.</summary>
public interface IManuelUtilisateurReport
{
    /// <summary>
    /// The version string is printed in the manual, which the application generates itself.
    /// </summary>
    DocumentApercu Generer(string version);
}

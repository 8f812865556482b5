/*
 * Immutable positional record holding one section's number, title, path, paragraphs, optional
 * image and points, compared by value.
 */
namespace DrareTo.Reporting;

internal sealed record ManuelSection(
    string Numero,
    string Titre,
    string Chemin,
    IReadOnlyList<string> Paragraphes,
    string? Image,
    IReadOnlyList<string> Points);

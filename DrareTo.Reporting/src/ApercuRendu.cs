using DrareTo.Application.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace DrareTo.Reporting;

/// <summary>
/// Génère l'aperçu écran d'un document QuestPDF : le PDF (téléchargement) plus ses
/// images PNG par page (affichage) — garantissant que l'aperçu est fidèle au PDF.
/// </summary>
internal static class ApercuRendu
{
    public static DocumentApercu Rendre(IDocument document)
    {
        // The images and the PDF both come from the same document, so each PNG matches its PDF
        // page. ToList renders the images immediately.
        var images = document
            .GenerateImages(new ImageGenerationSettings
            {
                ImageFormat = ImageFormat.Png,
                RasterDpi = 150
            })
            .ToList();

        return new DocumentApercu(document.GeneratePdf(), images);
    }
}

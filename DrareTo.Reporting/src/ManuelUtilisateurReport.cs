/*
 * Builds a user-manual PDF with QuestPDF from the content returned by ManuelSource.Charger, then
 * passes the document to ApercuRendu.Rendre to produce the result. The document has a cover page,
 * a table of contents, and one page per section. The three page builders add their pages to the
 * same document container in that order, and they share the colour constants and the font family.
 * Section pages can also embed an optional PNG screenshot, which Image reads from the assembly's
 * embedded resources.
 */
using System;
using System.Globalization;
using System.IO;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>
/// Manuel d emploi au format PDF, produit par QuestPDF a partir de <see cref="ManuelSource"/>.
/// Couverture, sommaire, puis une page par section ; les captures d ecran quand elles existent
/// (<c>Assets/manuel/*.png</c>) sont incorporees.
/// </summary>
public sealed class ManuelUtilisateurReport : IManuelUtilisateurReport
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

    /// <summary>
    /// Hex colours passed to QuestPDF Background, FontColor and LineColor; Filet is used for every
    /// thin rule and border.
    /// </summary>
    private const string Navy = "#1B2A3A";
    private const string Accent = "#2E86D6";
    private const string Texte = "#1C2733";
    private const string Doux = "#5C6877";
    private const string Filet = "#DCE2E9";

    /// <summary>
    /// Runs once, before the type is first used; the QuestPDF settings are static, so they hold for
    /// every later Generer call and for any other QuestPDF document built in the process.
    /// </summary>
    static ManuelUtilisateurReport()
    {
        QuestPDF.Settings.License = LicenseType.Professional;
        // "Segoe UI" is a system font: QuestPDF 2026.9 no longer reads system fonts by default and
        // stops on a missing family; as before, use it where installed, else the default font.
        QuestPDF.Settings.UseSystemFonts = true;
        QuestPDF.Settings.ThrowOnMissingFontFamilies = false;
    }

    /// <summary>
    /// The content is reloaded on every call; version appears only in the cover page footer.
    /// </summary>
    public DocumentApercu Generer(string version)
    {
        ManuelContenu manuel = ManuelSource.Charger();
        // Pages come out in call order: cover, contents, then sections in the order of
        // manuel.Sections. A section whose content overflows continues on further pages that
        // repeat its header and footer.
        Document document = Document.Create(conteneur =>
        {
            PageDeGarde(conteneur, manuel, version);
            Sommaire(conteneur, manuel);
            foreach (ManuelSection section in manuel.Sections)
            {
                Page(conteneur, manuel, section);
            }
        });
        return ApercuRendu.Rendre(document);
    }

    private static void PageDeGarde(IDocumentContainer conteneur, ManuelContenu manuel, string version)
    {
        conteneur.Page(page =>
        {
            page.Size(PageSizes.A4);
            // Zero margin lets the navy band reach the page edges; the Padding(48) calls supply
            // the inner spacing.
            page.Margin(0);
            page.DefaultTextStyle(t => t.FontFamily("Segoe UI").FontColor(Texte));

            page.Content().Column(col =>
            {
                col.Item().Background(Navy).Padding(48).Column(bandeau =>
                {
                    bandeau.Item().Text(manuel.Titre).FontSize(42).Bold().FontColor(Colors.White);
                    bandeau.Item().PaddingTop(6).Text(manuel.SousTitre).FontSize(22).FontColor(Accent);
                    bandeau.Item().PaddingTop(24).Text(manuel.Accroche).FontSize(11).FontColor("#CFE7D8").LineHeight(1.5f);
                });
                col.Item().Height(4).Background(Accent);
                col.Item().Padding(48).Column(corps =>
                {
                    corps.Item().Text(manuel.IntroTitre).FontSize(15).Bold().FontColor(Navy);
                    corps.Item().PaddingTop(10).Text(manuel.Intro).FontSize(11).LineHeight(1.6f);
                });
            });

            page.Footer().Padding(24).Row(ligne =>
            {
                ligne.RelativeItem().Text($"Version {version}").FontSize(9).FontColor(Doux);
                // The year comes from the local clock at generation time, so regenerating in a new
                // year changes the cover.
                ligne.RelativeItem().AlignRight().Text($"{manuel.Auteur} — {DateTime.Now.Year}").FontSize(9).FontColor(Doux);
            });
        });
    }

    private static void Sommaire(IDocumentContainer conteneur, ManuelContenu manuel)
    {
        conteneur.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(40);
            page.DefaultTextStyle(t => t.FontFamily("Segoe UI").FontSize(10.5f).FontColor(Texte));

            page.Header().PaddingBottom(16).Column(col =>
            {
                col.Item().Text("Sommaire").FontSize(20).Bold().FontColor(Navy);
                col.Item().PaddingTop(8).LineHorizontal(1.5f).LineColor(Accent);
            });

            page.Content().Column(col =>
            {
                foreach (ManuelSection section in manuel.Sections)
                {
                    // Each row has a 30-point number column, a 190-point right-aligned path
                    // column, and a title that takes the rest. On A4 (about 595 points wide) minus
                    // 2×40 margins, the title gets about 515 − 30 − 190 = 295 points.
                    col.Item().PaddingVertical(5).Row(ligne =>
                    {
                        ligne.ConstantItem(30).Text(section.Numero).Bold().FontColor(Accent);
                        ligne.RelativeItem().Text(section.Titre);
                        ligne.ConstantItem(190).AlignRight().Text(section.Chemin).FontSize(9).FontColor(Doux);
                    });
                    // A separator follows every row, including the last one.
                    col.Item().LineHorizontal(0.5f).LineColor(Filet);
                }
            });
        });
    }

    private static void Page(IDocumentContainer conteneur, ManuelContenu manuel, ManuelSection section)
    {
        conteneur.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(28);
            page.DefaultTextStyle(t => t.FontFamily("Segoe UI").FontSize(10.5f).FontColor(Texte));

            page.Header().PaddingBottom(14).Column(entete =>
            {
                entete.Item().Row(ligne =>
                {
                    ligne.ConstantItem(40).Text(section.Numero).FontSize(20).Bold().FontColor(Accent);
                    ligne.RelativeItem().Column(titre =>
                    {
                        titre.Item().Text(section.Titre).FontSize(18).Bold().FontColor(Navy);
                        titre.Item().Text(section.Chemin).FontSize(9.5f).FontColor(Doux);
                    });
                });
                entete.Item().PaddingTop(10).LineHorizontal(1.5f).LineColor(Accent);
            });

            page.Content().Column(col =>
            {
                foreach (string paragraphe in section.Paragraphes)
                {
                    col.Item().PaddingBottom(6).Text(paragraphe).LineHeight(1.55f).Justify();
                }

                // Null when the section names no image, the resource is absent or reading fails;
                // in each case the image block is skipped.
                byte[]? image = Image(section.Image);
                if (image is not null)
                {
                    // FitWidth scales the screenshot to the column width, keeping its proportions.
                    col.Item().PaddingVertical(14).Border(1).BorderColor(Filet)
                        .Image(image).FitWidth();
                }

                // The "À retenir" heading is written only when there is at least one point.
                if (section.Points.Count > 0)
                {
                    col.Item().PaddingTop(4).Text("À retenir").FontSize(11).Bold().FontColor(Navy);
                    foreach (string point in section.Points)
                    {
                        col.Item().PaddingTop(5).Row(ligne =>
                        {
                            ligne.ConstantItem(14).PaddingTop(3).Text("•").Bold().FontColor(Accent);
                            ligne.RelativeItem().Text(point).LineHeight(1.45f);
                        });
                    }
                }
            });

            page.Footer().BorderTop(1).BorderColor(Filet).PaddingTop(6).Row(ligne =>
            {
                ligne.RelativeItem().Text(manuel.PiedDePage).FontSize(8.5f).FontColor(Doux);
                // Page numbers count the whole document, so the cover and contents pages are
                // included. For example, the first section page shows 3 when the contents fit on
                // one page.
                ligne.RelativeItem().AlignRight().Text(t =>
                {
                    t.DefaultTextStyle(s => s.FontSize(8.5f).FontColor(Doux));
                    t.CurrentPageNumber();
                    t.Span(" / ");
                    t.TotalPages();
                });
            });
        });
    }

    /// <summary>
    /// La capture associee a une section, si elle existe ; sinon null.
    /// </summary>
    private static byte[]? Image(string? nom)
    {
        if (nom is null)
        {
            return null;
        }
        // The manifest name is built by concatenation: nom "accueil" looks up
        // "DrareTo.Reporting.Assets.manuel.accueil.png". It must match the embedded name exactly,
        // including case.
        try
        {
            using Stream? flux = typeof(ManuelUtilisateurReport).Assembly.GetManifestResourceStream(
                "DrareTo.Reporting.Assets.manuel." + nom + ".png");
            // A missing resource gives a null stream, not an exception.
            if (flux is null)
            {
                return null;
            }
            using MemoryStream memoire = new();
            // The stream is copied into a byte array because the image is passed to QuestPDF as
            // bytes; both streams are disposed when the method returns.
            flux.CopyTo(memoire);
            return memoire.ToArray();
        }
        catch (IOException)
        {
            // Only IOException is turned into null; any other exception propagates to Generer.
            return null;
        }
    }
}

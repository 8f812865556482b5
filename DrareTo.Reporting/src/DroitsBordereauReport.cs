/*
 * Builds a one-page A4 PDF form, with QuestPDF, that settles a race's entry fees from a race
 * header and the entry counts. Generer computes the totals first: Total A from the online entries
 * and their supplied fees, Total B from all entries at the fixed fees declared below, and the
 * balance as B minus A. The same values are then passed to the section builders, which are stacked
 * in one column: header, tables A and B side by side, balance, signature block. The logo bytes are
 * read once and shared by every call. The finished document goes to ApercuRendu.Rendre.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>Génère les <c>Fiches de réglement de droits d'engagement</c> depuis la grille des engagements imposés.</summary>
public sealed class DroitsBordereauReport : IDroitsBordereauReport
{
    private static readonly System.Globalization.CultureInfo Fr = ReportElements.Fr;
    /// <summary>
    /// Loaded once when the type is initialised and reused by every document. Null means the header
    /// is drawn without a logo.
    /// </summary>
    private static readonly byte[]? LogoFfc = ChargerLogo();

    // Tarifs des engagements imposés.
    private const decimal TarifBU1517 = 3.00m;
    /// <summary>
    /// Together with the other fees, this value is used both in Total B and in the printed rows of
    /// table B, so changing it changes both at once.
    /// </summary>
    private const decimal TarifBU19Sen = 8.50m;
    private const decimal TarifBAccess = 3.00m;
    private const decimal TarifBEcoles = 0.00m;

    // Nombre de lignes vierges du tableau B.
    private const int LignesBlanchesB = 11;

    /// <summary>
    /// Runs once, before the type is first used, so the library's license setting is in place
    /// before Generer builds any document.
    /// </summary>
    static DroitsBordereauReport()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// Returns null when the embedded resource is missing or when reading it throws. Nothing is
    /// raised, so a missing logo never stops a report from being produced.
    /// </summary>
    private static byte[]? ChargerLogo()
    {
        try
        {
            using var flux = typeof(DroitsBordereauReport).Assembly.GetManifestResourceStream("DrareTo.Reporting.Assets.logo_ffc.jpg");
            if (flux is null)
            {
                return null;
            }

            using var memoire = new MemoryStream();
            flux.CopyTo(memoire);
            return memoire.ToArray();
        }
        catch
        {
            return null;
        }
    }

    /// <inheritdoc />
    public DocumentApercu Generer(EnTeteClassement entete, DroitsBordereauData data)
    {
        var actives = new[] { data.InternetU1517, data.InternetU19Sen, data.InternetEcoles };
        // Total A is unknown (null) when any line has entries but no fee, and it is then printed
        // blank. Lines with zero entries never block it. Example: 4 U15/U17 at 3.00 and 2 U19/SEN
        // at 8.50, with 0 school entries and no fee, give 12.00 + 17.00 = 29.00.
        var totalA = actives.Any(l => l.Nombre > 0 && l.Tarif is null) ? null : (decimal?)actives.Sum(l => l.Nombre * (l.Tarif ?? 0m));
        // TableauB prints its lines with the same fees, so the printed lines add up to Total B.
        var totalB = data.U1517 * TarifBU1517 + data.U19Sen * TarifBU19Sen + data.Access * TarifBAccess + data.Ecoles * TarifBEcoles;
        // The balance is null whenever Total A is null. Example: 10, 5, 2 and 7 entries in table B
        // give 30.00 + 42.50 + 6.00 + 0.00 = 78.50; minus 29.00 this leaves 49.50.
        var bilan = totalA is { } a ? totalB - a : (decimal?)null;

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontSize(8));

                page.Content().Column(col =>
                {
                    EnteteFiche(col, entete);
                    // Relative widths 4 and 6 split the row 40/60 between tables A and B, after
                    // the 10-point gap between them.
                    col.Item().PaddingTop(10).Row(row =>
                    {
                        row.RelativeItem(4).Element(c => TableauA(c, data, totalA));
                        row.ConstantItem(10);
                        row.RelativeItem(6).Element(c => TableauB(c, data, totalB));
                    });
                    col.Item().PaddingTop(14).Element(c => Bilan(c, totalA, totalB, bilan));
                    col.Item().PaddingTop(14).Element(SignatureComite);
                });

                page.Footer().AlignCenter().Text(texte =>
                {
                    texte.Span("Copyright © SelriRel - 2026 - Contacts informations : SelriRel - 01.02.03.04.05 - info@selrirel.example\n").FontSize(7).FontColor(Colors.Grey.Darken1);
                    texte.Span("Imprimé par R-Cycling").FontSize(7).FontColor(Colors.Grey.Darken1);
                });
            });
        });

        return ApercuRendu.Rendre(document);
    }

    // ----- En-tête de la fiche -----

    private static void EnteteFiche(ColumnDescriptor col, EnTeteClassement e)
    {
        col.Item().Row(row =>
        {
            row.RelativeItem().Column(c =>
            {
                // The season printed is the calendar year of the race date.
                c.Item().Background(Colors.Grey.Lighten3).PaddingVertical(4).Text($"FICHE DE REGLEMENT DROITS D'ENGAGEMENT\nSAISON {e.Date.Year}")
                    .FontSize(13).Bold().AlignCenter();
            });
            if (LogoFfc is { Length: > 0 })
            {
                row.ConstantItem(90).AlignTop().AlignRight().Height(40).Image(LogoFfc).FitHeight();
            }
        });
        col.Item().PaddingTop(4).Text("Comité régional de cyclisme - 1 rue de l'Exemple - 00000 Exempleville").FontSize(8).AlignCenter();
        col.Item().PaddingTop(8).Border(1).BorderColor(Colors.Black).Padding(8).Column(c =>
        {
            c.Spacing(4);
            // A null organiser prints as an empty value rather than failing.
            c.Item().Text(t => { t.Span("L'ORGANISATEUR : ").Bold(); t.Span(e.Organisateur ?? string.Empty); });
            c.Item().Text(t => { t.Span("DATE DE L'EPREUVE : ").Bold(); t.Span(e.Date.ToString("dd/MM/yy", Fr)); });
            c.Item().Text(t => { t.Span("NOM DE LA COURSE : ").Bold(); t.Span(e.NomCourse); });
            c.Item().Text(t => { t.Span("CATEGORIE EPREUVE : ").Bold(); });
        });
    }

    // ----- Tableau A : engagés Internet -----

    private static void TableauA(IContainer container, DroitsBordereauData data, decimal? totalA)
    {
        container.Border(1).BorderColor(Colors.Grey.Darken1).Column(outer =>
        {
            outer.Item().Background(Colors.Blue.Lighten4).Padding(3).Text(t =>
            {
                t.Span("A/ Reçu par cicle www.ffc.fr ").Bold();
                t.Span("MONTANT A REMPLIR").Bold().FontColor(Colors.Red.Medium);
            });
            outer.Item().Table(table =>
            {
                // The table has four columns. Every row helper below adds exactly four cells,
                // because the table fills cells in order; an extra or missing cell would shift
                // every following row.
                table.ColumnsDefinition(c =>
                {
                    c.RelativeColumn();
                    c.ConstantColumn(46);
                    c.ConstantColumn(54);
                    c.ConstantColumn(52);
                });

                table.Header(h =>
                {
                    EnTete(h, "Course");
                    EnTete(h, "Nombre d'engagés par internet");
                    EnTete(h, "Montant engagements");
                    EnTete(h, string.Empty);
                });

                LigneA(table, "U15/U17", data.InternetU1517);
                LigneA(table, "U19/SEN", data.InternetU19Sen);
                LigneA(table, "Ecole de vélo", data.InternetEcoles);

                // The total row fills all four cells, but only the last one holds a value. It
                // stays blank when Total A is unknown.
                Cell(table).Text("TOTAL A").Bold().AlignRight();
                Cell(table).Text(string.Empty);
                Cell(table).Text(string.Empty);
                Cell(table).AlignRight().Text(Euros(totalA)).Bold();
            });
        });
    }

    // ----- Tableau B : engagés divers -----

    private static void TableauB(IContainer container, DroitsBordereauData data, decimal totalB)
    {
        container.Border(1).BorderColor(Colors.Grey.Darken1).Column(outer =>
        {
            outer.Item().Background(Colors.Blue.Lighten4).Padding(3).Text(t =>
            {
                t.Span("B/ Part FFC/CR à reverser sur ").Bold();
                t.Span("total").Bold().FontColor(Colors.Red.Medium);
                t.Span(" des engagés").Bold();
            });
            outer.Item().Table(table =>
            {
                table.ColumnsDefinition(c =>
                {
                    c.RelativeColumn();
                    c.ConstantColumn(40);
                    c.ConstantColumn(54);
                    c.ConstantColumn(56);
                });

                table.Header(h =>
                {
                    EnTete(h, "Course");
                    EnTete(h, "Engagés par cicle + engagés sur place");
                    EnTete(h, string.Empty);
                    EnTete(h, "Montant");
                });

                LigneB(table, "U15/U17 Rte/Piste/CC", data.U1517, TarifBU1517);
                LigneB(table, "U19/Sen master Rte/Piste/CC", data.U19Sen, TarifBU19Sen);
                LigneB(table, "Access route", data.Access, TarifBAccess);
                // These blank rows are left for hand-written entries. They print only the "x ="
                // template, add nothing to Total B and sit before the school row.
                for (var i = 0; i < LignesBlanchesB; i++)
                {
                    Cell(table).Text(string.Empty);
                    Cell(table).Text(string.Empty);
                    Cell(table).AlignRight().Text("x            =");
                    Cell(table).Text(string.Empty);
                }
                LigneB(table, "Ecole de vélo", data.Ecoles, TarifBEcoles);

                Cell(table).Text("TOTAL B").Bold().AlignRight();
                Cell(table).Text(string.Empty);
                Cell(table).Text(string.Empty);
                Cell(table).AlignRight().Text(Euros(totalB)).Bold();
            });
        });
    }

    // ----- Bilan de reversement -----

    private static void Bilan(IContainer container, decimal? totalA, decimal totalB, decimal? bilan)
    {
        container.Border(1).BorderColor(Colors.Grey.Darken1).Column(outer =>
        {
            outer.Item().Background(Colors.Blue.Lighten4).Padding(3).Text("Bilan de reversement").Bold();
            outer.Item().Padding(8).Row(row =>
            {
                row.RelativeItem();
                row.ConstantItem(220).Column(c =>
                {
                    c.Spacing(3);
                    LigneBilan(c, "TOTAL B", Euros(totalB), false);
                    LigneBilan(c, "- TOTAL A", Euros(totalA), false);
                    LigneBilan(c, "= TOTAL", Euros(bilan), true);
                });
                row.ConstantItem(16);
                row.RelativeItem().Column(c =>
                {
                    c.Spacing(6);
                    // With a null balance, both lifted comparisons are false, so neither box is
                    // ticked. A balance of exactly zero ticks the second box.
                    Choix(c, bilan > 0m, "Total positif : faire un chèque du montant correspondant au comité régional");
                    Choix(c, bilan <= 0m, "Total négatif : le comité régional virera le montant sur le compte club.");
                });
            });
        });
    }

    // ----- Signature -----

    private static void SignatureComite(IContainer container)
    {
        container.Border(1).BorderColor(Colors.Black).Column(col =>
        {
            col.Item().Padding(6).Row(row =>
            {
                row.RelativeItem().Text(t => { t.Span("Signature du Président ou responsable :").Bold(); });
                row.ConstantItem(160).Text(t => { t.Span("Nom :").Bold(); });
            });
            col.Item().BorderTop(0.5f).BorderColor(Colors.Grey.Medium).Padding(3)
                .Text("Cadres réservés au comité régional").Italic().FontSize(7).AlignCenter();
            col.Item().Row(row =>
            {
                row.RelativeItem().BorderRight(0.5f).BorderColor(Colors.Grey.Medium).Padding(6).Column(c =>
                {
                    c.Item().Text("REGLEMENT CLUB :").Bold();
                    c.Item().Text("A préciser").FontSize(7);
                    c.Item().PaddingTop(10).Text("C.B. N° : ____________________");
                    c.Item().PaddingTop(6).Text("C.C.P. N° : __________________");
                    c.Item().PaddingTop(6).Text("Date d'envoi : ________________");
                });
                row.RelativeItem().BorderRight(0.5f).BorderColor(Colors.Grey.Medium).Padding(6).Column(c =>
                {
                    c.Item().Text("RECEPTION\nAU CTE REGIONAL :").Bold();
                    c.Item().PaddingTop(10).Text("Reçu le : _______________");
                    c.Item().PaddingTop(6).Text("Remarques : ____________");
                });
                row.RelativeItem().Padding(6).Column(c =>
                {
                    c.Item().Text("COMPTABLE\nVENTILLATION :").Bold();
                });
            });
        });
    }

    // ----- Aides -----

    private static string Euros(decimal? montant) => montant is null ? string.Empty : ((decimal)montant).ToString("0.00", Fr) + " €";

    private static void LigneA(TableDescriptor t, string libelle, DroitInternetLigne ligne)
    {
        // A line with no entries drops its fee, so it shows the blank multiplication template and
        // no amount. The with-expression builds a new value, leaving the caller's data unchanged.
        if (ligne.Nombre == 0)
        {
            ligne = ligne with { Tarif = null };
        }
        Cell(t).Text(libelle);
        Cell(t).AlignCenter().Text(ligne.Nombre.ToString(Fr));
        Cell(t).AlignRight().Text(ligne.Tarif is { } a ? "x " + a.ToString("0.00", Fr) + " € =" : "x            € =");
        // The amount is printed only when a fee is known; otherwise the cell is left empty for
        // hand entry.
        Cell(t).AlignRight().Text(ligne.Tarif is { } b ? Euros(ligne.Nombre * b) : string.Empty);
    }

    /// <summary>
    /// Prints count × fixed fee = amount. Because each printed product uses the same fee as Total
    /// B, the printed amounts add up to that total.
    /// </summary>
    private static void LigneB(TableDescriptor t, string libelle, int nombre, decimal tarif)
    {
        Cell(t).Text(libelle);
        Cell(t).AlignCenter().Text(nombre.ToString(Fr));
        Cell(t).AlignRight().Text("x " + tarif.ToString("0.00", Fr) + " € =");
        Cell(t).AlignRight().Text(Euros(nombre * tarif));
    }

    /// <summary>
    /// The fort flag enlarges the figure from 9 to 11 points. It is used for the final total line.
    /// </summary>
    private static void LigneBilan(ColumnDescriptor c, string libelle, string valeur, bool fort)
    {
        c.Item().Row(r =>
        {
            r.RelativeItem().AlignRight().PaddingRight(8).Text(libelle).Bold().FontSize(9);
            r.ConstantItem(90).Border(1).BorderColor(Colors.Grey.Darken1).Padding(3)
                .AlignRight().Text(valeur).Bold().FontSize(fort ? 11 : 9);
        });
    }

    /// <summary>
    /// Draws an 11-point box inside a 16-point slot and marks it with X when coche is true. Bilan
    /// calls this twice, so that at most one of the two boxes is marked.
    /// </summary>
    private static void Choix(ColumnDescriptor c, bool coche, string texte)
    {
        c.Item().Row(r =>
        {
            r.ConstantItem(16).Height(11).Width(11).Border(1).BorderColor(Colors.Black).AlignCenter().AlignMiddle()
                .Text(coche ? "X" : string.Empty).Bold().FontSize(8);
            r.RelativeItem().PaddingLeft(4).Text(texte).Bold().FontSize(8);
        });
    }

    private static void EnTete(TableCellDescriptor h, string texte) =>
        h.Cell().Border(0.5f).BorderColor(Colors.Grey.Darken1).Background(Colors.Grey.Lighten3).Padding(2).Text(texte).Bold().FontSize(7);

    /// <summary>
    /// Returns the styled next cell of the table for the caller to fill. Each call takes up the
    /// next cell position in order.
    /// </summary>
    private static IContainer Cell(TableDescriptor table) =>
        table.Cell().Border(0.5f).BorderColor(Colors.Grey.Lighten1).PaddingVertical(3).PaddingHorizontal(3).AlignMiddle();
}

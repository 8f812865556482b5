/*
 * Writes a start list to an xlsx sheet "Départs", either to a new file at a path or to a given
 * stream. The sheet has a bold title row, then one row per start from row 2 with the start time,
 * bib, rider name and club.
 */
using ClosedXML.Excel;
using DrareTo.Application.Depart;

namespace DrareTo.Infrastructure.Export;

/// <summary>Adaptateur XLSX de <see cref="IPenduleXlsxExport"/> : cellules d'heure en fraction de
/// journée (format hh:mm:ss, arrondi à la seconde).</summary>
public sealed class PenduleXlsxExport : IPenduleXlsxExport
{
    public void Ecrire(string chemin, IReadOnlyList<DepartPendule> departs)
    {
        // File.Create overwrites any existing file at the path, and the stream is disposed when
        // this method returns.
        using var fichier = File.Create(chemin);
        Ecrire(fichier, departs);
    }

    /// <summary>Écrit dans un flux.</summary>
    public static void Ecrire(Stream flux, IReadOnlyList<DepartPendule> departs)
    {
        using var wb = new XLWorkbook();
        var ws = wb.Worksheets.Add("Départs");
        ws.Cell(1, 1).Value = "Heure de départ";
        ws.Cell(1, 2).Value = "Dossard";
        ws.Cell(1, 3).Value = "Coureur";
        ws.Cell(1, 4).Value = "Club";
        ws.Row(1).Style.Font.Bold = true;

        for (int i = 0; i < departs.Count; i++)
        {
            var d = departs[i];
            var r = i + 2;
            // For example, 3725.5 seconds rounds to 3726, which is stored as 3726/86400 of a day
            // and shown as 01:02:06. Midpoints round away from zero.
            double arrondi = Math.Round(d.Heure.TotalSeconds, MidpointRounding.AwayFromZero);
            ws.Cell(r, 1).Value = arrondi / 86400.0;
            ws.Cell(r, 1).Style.NumberFormat.Format = "hh:mm:ss";
            ws.Cell(r, 2).Value = d.Dossard;
            ws.Cell(r, 3).SetValue(d.NomCoureur);
            ws.Cell(r, 4).SetValue(d.Club ?? string.Empty);
        }

        ws.Columns(1, 4).AdjustToContents();
        wb.SaveAs(flux);
    }
}

using ClosedXML.Excel;
using DrareTo.Application.Transpondeurs;

namespace DrareTo.Infrastructure.Export;

/// <summary>Adaptateur XLSX de <see cref="ITranspondeurExport"/> : génération via ClosedXML.
/// Colonne transpondeur en texte : les numéros sont de longs codes-barres, Excel les
/// afficherait en notation scientifique.</summary>
public sealed class TranspondeurXlsxExport : ITranspondeurExport
{
    public void EcrireXlsx(string chemin, IReadOnlyList<LigneTranspondeur> transpondeurs)
    {
        using var wb = new XLWorkbook();
        var ws = wb.AddWorksheet("Transpondeurs");
        ws.Cell(1, 1).Value = "N° rapide";
        ws.Cell(1, 2).Value = "N° Transpondeur";
        ws.Row(1).Style.Font.Bold = true;

        for (int i = 0; i < transpondeurs.Count; i++)
        {
            var r = i + 2;
            // A missing quick number leaves column A empty.
            if (transpondeurs[i].NumeroRapide is int rapide) ws.Cell(r, 1).Value = rapide;
            // The text format must be in place before the value is written, or a numeric-looking
            // string would be shown in scientific notation.
            ws.Cell(r, 2).Style.NumberFormat.Format = "@";
            ws.Cell(r, 2).SetValue(transpondeurs[i].Numero);
        }

        ws.Columns(1, 2).AdjustToContents();
        wb.SaveAs(chemin);
    }
}

/*
 * Builds a semicolon-separated CSV with three header rows (course, code, ISO date), a blank line,
 * a column header row and one row per scratch line, passing every text field through Echappe. The
 * text is returned as UTF-8 bytes preceded by the byte-order mark.
 */
using System.Globalization;
using System.Text;
using DrareTo.Application.Classements;
using DrareTo.Application.Reporting;

namespace DrareTo.Reporting;

/// <summary>Export CSV tableur du classement scratch (séparateur ";", UTF-8 BOM pour Excel).</summary>
public sealed class CicleExport : ICicleExport
{
    private static readonly CultureInfo Fr = ReportElements.Fr;

    public byte[] Generer(EnTeteClassement entete, ClassementCourse classement)
    {
        var sb = new StringBuilder();
        sb.Append("Course;").AppendLine(Echappe(entete.NomCourse));
        sb.Append("Code;").AppendLine(Echappe(entete.CodeEpreuve));
        sb.Append("Date;").AppendLine(entete.Date.ToString("yyyy-MM-dd", Fr));
        sb.AppendLine();
        sb.AppendLine("Rang;Dossard;Coureur;Club;Categorie;Temps");

        foreach (var ligne in classement.Scratch)
        {
            // The time shows hours, minutes, seconds and tenths, so 01:02:03.45 is written as
            // 01:02:03.4.
            sb.Append(ligne.Rang.ToString(Fr)).Append(';')
              .Append(ligne.Coureur.Dossard.ToString(Fr)).Append(';')
              .Append(Echappe(ligne.Coureur.Nom)).Append(';')
              .Append(Echappe(ligne.Coureur.Club)).Append(';')
              .Append(Echappe(ligne.Coureur.Categorie)).Append(';')
              .Append(ligne.Coureur.Temps.ToString("hh\\:mm\\:ss\\.f", Fr)).Append('\n');
        }

        var utf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: true);
        // The preamble bytes come first so that the mark sits at the very start of the file.
        return [.. utf8.GetPreamble(), .. utf8.GetBytes(sb.ToString())];
    }

    private static string Echappe(string? valeur)
    {
        // Null becomes an empty field.
        var texte = valeur ?? string.Empty;
        // Values holding a separator, quote or line feed are quoted with inner quotes doubled, so
        // a"b becomes "a""b".
        if (texte.Contains(';') || texte.Contains('"') || texte.Contains('\n'))
            return "\"" + texte.Replace("\"", "\"\"") + "\"";
        return texte;
    }
}

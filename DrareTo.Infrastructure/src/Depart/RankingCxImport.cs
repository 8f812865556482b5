using ClosedXML.Excel;
using DrareTo.Application.Depart;
using DrareTo.Infrastructure.Import;

namespace DrareTo.Infrastructure.Depart;

/// <summary>
/// Import des rankings CX : lecture d'un classeur (ClosedXML) et
/// publication sur le serveur par <see cref="IServeurGrillesCx"/>, sous le nom fixe du fichier.
/// En-têtes repérées par leur libellé (rang, UCI ID, nom, points) dans les 15 premières lignes ;
/// le fichier publié est un classeur à ces quatre colonnes, relu de la même façon.
/// </summary>
public sealed class RankingCxImport(IServeurGrillesCx serveur) : IRankingCxImport
{
    /// <inheritdoc />
    public AnalyseRankingCx Analyser(string chemin)
    {
        using var flux = File.OpenRead(chemin);
        return Lire(flux);
    }

    /// <inheritdoc />
    public async Task PublierAsync(FichierRankingCx fichier, IReadOnlyList<EntreeRankingCx> entrees, CancellationToken ct = default)
    {
        using var flux = new MemoryStream();
        using (var wb = new XLWorkbook())
        {
            var ws = wb.Worksheets.Add("Ranking");
            ws.Cell(1, 1).Value = "Rang";
            ws.Cell(1, 2).Value = "UCI ID";
            ws.Cell(1, 3).Value = "Nom";
            ws.Cell(1, 4).Value = "Points";
            for (int i = 0; i < entrees.Count; i++)
            {
                ws.Cell(i + 2, 1).Value = entrees[i].Rang;
                // SetValue garde l'identifiant et les points en texte.
                ws.Cell(i + 2, 2).SetValue(entrees[i].UciId);
                ws.Cell(i + 2, 3).SetValue(entrees[i].Nom);
                ws.Cell(i + 2, 4).SetValue(entrees[i].Points);
            }
            wb.SaveAs(flux);
        }
        flux.Position = 0;
        await serveur.EnvoyerAsync(fichier.NomFichier, flux, ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    /// <exception cref="InvalidDataException">Le fichier publié existe mais ne se lit pas.</exception>
    public async Task<RankingPublie?> LirePublieAsync(FichierRankingCx fichier, CancellationToken ct = default)
    {
        FichierGrille publie;
        try
        {
            publie = await serveur.LireAsync(fichier.NomFichier, ct).ConfigureAwait(false);
        }
        catch (FileNotFoundException)
        {
            return null;
        }
        using var flux = new MemoryStream(publie.Contenu);
        return new RankingPublie(Lire(flux).Entrees.Count, publie.DeposeLe);
    }

    /// <inheritdoc />
    public Task ViderAsync(FichierRankingCx fichier, CancellationToken ct = default)
        // Un ranking vidé reste publié, sans coureur : les grilles de la catégorie se tirent au sort.
        => PublierAsync(fichier, [], ct);

    /// <summary>Lit un classeur de ranking.</summary>
    /// <exception cref="InvalidDataException">Classeur illisible ou colonnes introuvables.</exception>
    public static AnalyseRankingCx Lire(Stream flux)
    {
        XLWorkbook wb;
        try { wb = new XLWorkbook(flux); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new InvalidDataException("Classeur Excel illisible : " + ex.Message, ex);
        }
        using (wb)
        {
            var ws = wb.Worksheets.First();
            var (entete, colRang, colUci, colNom, colPoints) = TrouverEntetes(ws);
            if (entete == 0)
                throw new InvalidDataException("Colonnes « Rang » et « UCI ID » introuvables dans les 15 premières lignes.");

            var entrees = new List<EntreeRankingCx>();
            var alertes = new List<string>();
            var vus = new Dictionary<string, int>(StringComparer.Ordinal);
            var ignorees = 0;
            var derniere = ws.LastRowUsed()?.RowNumber() ?? entete;
            for (int r = entete + 1; r <= derniere; r++)
            {
                // Les lignes entièrement vides ne comptent pas.
                if (ws.Row(r).IsEmpty()) continue;
                var rang = TranspondeurXlsxImport.LireEntier(ws.Cell(r, colRang));
                var uci = string.Concat(TranspondeurXlsxImport.LireTexte(ws.Cell(r, colUci)).Where(c => !char.IsWhiteSpace(c)));
                if (rang is not > 0 || uci.Length == 0)
                {
                    ignorees++;
                    alertes.Add($"Ligne {r} ignorée : " + (rang is not > 0 ? "rang absent ou invalide." : "UCI ID absent."));
                    continue;
                }
                if (vus.TryGetValue(uci, out var premiere))
                {
                    ignorees++;
                    alertes.Add($"Ligne {r} ignorée : UCI ID {uci} déjà lu ligne {premiere}.");
                    continue;
                }
                vus[uci] = r;
                var nom = colNom > 0 ? ws.Cell(r, colNom).GetString().Trim() : string.Empty;
                var points = colPoints > 0 ? TranspondeurXlsxImport.LireTexte(ws.Cell(r, colPoints)) : string.Empty;
                entrees.Add(new EntreeRankingCx(rang.Value, uci, nom, points));
            }
            return new AnalyseRankingCx(entrees, ignorees, alertes);
        }
    }

    /// <summary>Ligne d'en-têtes et colonnes (1-based, 0 = absente) ; rang et UCI ID obligatoires.</summary>
    private static (int EnTete, int Rang, int Uci, int Nom, int Points) TrouverEntetes(IXLWorksheet ws)
    {
        var max = Math.Min(ws.LastRowUsed()?.RowNumber() ?? 1, 15);
        for (int r = 1; r <= max; r++)
        {
            int rang = 0, uci = 0, nom = 0, points = 0;
            var lastCol = ws.Row(r).LastCellUsed()?.Address.ColumnNumber ?? 0;
            for (int c = 1; c <= lastCol; c++)
            {
                var h = Application.NormalisationTexte.Cle(ws.Cell(r, c).GetString());
                if (uci == 0 && h.Contains("uci", StringComparison.Ordinal)) uci = c;
                else if (rang == 0 && (h is "rang" or "rank" or "place" or "position" or "classement")) rang = c;
                else if (nom == 0 && (h.StartsWith("nom", StringComparison.Ordinal) || h.StartsWith("name", StringComparison.Ordinal) || h == "coureur")) nom = c;
                else if (points == 0 && (h.StartsWith("point", StringComparison.Ordinal) || h == "pts")) points = c;
            }
            if (rang != 0 && uci != 0) return (r, rang, uci, nom, points);
        }
        return (0, 0, 0, 0, 0);
    }
}

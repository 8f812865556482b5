/*
 * Imports riders and their race entries from a parsed Excel workbook in two phases. AnalyserAsync
 * only reads: it builds a preview, drops unnamed rows and repeated licence numbers, and flags when
 * the file's race number differs from the course's event code. ImporterAsync takes the confirmed
 * rows and matches each one to a licensee, or creates one. It resolves clubs through a per-call
 * cache and gives out consecutive bib numbers that skip those already used. Each method opens its
 * own context from the factory, and all writes happen in one final save.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Imports;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.Infrastructure.Import;

/// <summary>Import des licenciés et engagements depuis un Excel exporté de la FFC.</summary>
public sealed class EfFfcImportService : IFfcImportService
{
    private readonly IDbContextFactory<DrareToDbContext> _factory;
    public EfFfcImportService(IDbContextFactory<DrareToDbContext> factory) { _factory = factory; }

    public async Task<FfcImportApercu> AnalyserAsync(Stream xlsx, int courseId, CancellationToken ct = default)
    {
        var parsed = FfcXlsxParser.Parse(xlsx);
        await using var db = await _factory.CreateDbContextAsync(ct);
        // No tracking is needed, because the preview only reads the course.
        var course = await db.Courses.AsNoTracking().FirstOrDefaultAsync(c => c.Id == courseId, ct)
            ?? throw new InvalidOperationException($"Course {courseId} introuvable.");
        var num = parsed.NumeroCourse?.Trim();
        var cod = course.CodeEpreuve?.Trim();
        // The warning is raised only when both values are non-blank and differ ignoring case. For
        // example, " 123" against "123" gives no warning after trimming.
        var avert = !string.IsNullOrWhiteSpace(num) && !string.IsNullOrWhiteSpace(cod)
                    && !string.Equals(num, cod, StringComparison.OrdinalIgnoreCase);

        var lignes = new List<FfcEngageApercu>();
        var vus = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var l in parsed.Lignes)
        {
            if (string.IsNullOrWhiteSpace(l.Nom)) continue;
            var key = l.Licence?.Trim();
            // Rows without a licence are never deduplicated. For a repeated licence, only the
            // first row is kept.
            if (!string.IsNullOrWhiteSpace(key) && !vus.Add(key)) continue;     // doublon dans le fichier
            lignes.Add(new FfcEngageApercu(
                l.Nom!.Trim(), l.Prenom?.Trim() ?? string.Empty, l.Club?.Trim(), key, l.UciId?.Trim(),
                l.CategorieComplete, l.Age, l.Sexe?.Trim(), l.Montant));
        }
        return new FfcImportApercu(avert, num, cod, lignes);
    }

    public async Task<FfcImportResult> ImporterAsync(int courseId, IReadOnlyList<FfcEngageImport> lignes,
                                                     int dossardDepart, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var course = await db.Courses.FirstOrDefaultAsync(c => c.Id == courseId, ct)
            ?? throw new InvalidOperationException($"Course {courseId} introuvable.");

        // déjà engagés pour cette course (par dossard / par licencié)
        var existants = await db.Engagements.Where(e => e.CourseId == courseId)
            .Select(e => new { e.Dossard, e.LicencieId }).ToListAsync(ct);
        var dossardsPris = new HashSet<int>(existants.Select(e => e.Dossard));
        var licenciesEngages = new HashSet<int>(existants.Select(e => e.LicencieId));
        // Only entries still lacking an amount are kept, one per licensee, so that a re-imported
        // row can fill in the amount.
        var engageParLic = (await db.Engagements.Where(e => e.CourseId == courseId && e.Montant == null).ToListAsync(ct))
                          .GroupBy(e => e.LicencieId).ToDictionary(g => g.Key, g => g.First());

        var depart = Math.Max(1, dossardDepart);
        var totalDossards = lignes.Count(l => !string.IsNullOrWhiteSpace(l.Nom));
        // For example, a start of 0 and three named rows give the guarded range 1..3. If an
        // existing entry holds bib 2, the import returns the conflict and writes nothing.
        var garde = new HashSet<int>(Enumerable.Range(depart, totalDossards));
        var dossardsEnConflit = dossardsPris.Where(garde.Contains).Distinct().OrderBy(d => d).ToList();
        if (dossardsEnConflit.Count > 0)
            return new FfcImportResult { Importes = 0, Ignores = 0, DossardsEnConflit = dossardsEnConflit };

        // caches de résolution (licenciés / clubs)
        var avecNumero = lignes.Select(l => l.LicenceFfc).OfType<string>().Select(s => s.Trim()).Where(s => s.Length > 0).Distinct().ToList();
        var clubsNoms = lignes.Select(l => l.Club).OfType<string>().Select(s => s.Trim()).Where(s => s.Length > 0).Distinct().ToList();
        // ToDictionaryAsync throws if two stored licensees share a number.
        var parNum = (await db.Licencies.Where(l => avecNumero.Contains(l.NumeroLicence)).ToDictionaryAsync(l => l.NumeroLicence, ct));
        var clubsCache = await db.Clubs.Where(c => clubsNoms.Contains(c.Nom)).ToDictionaryAsync(c => c.Nom, ct);

        var dossard = Math.Max(1, dossardDepart);
        int importes = 0, ignores = 0, completes = 0;
        foreach (var ligne in lignes)
        {
            if (string.IsNullOrWhiteSpace(ligne.Nom)) { ignores++; continue; }

            var num = ligne.LicenceFfc?.Trim();
            Licencie? lic = null;
            // Matching tries the licence number first and then falls back to one UciId query per
            // row.
            if (!string.IsNullOrWhiteSpace(num) && parNum.TryGetValue(num, out var byNum)) lic = byNum;
            if (lic is null && !string.IsNullOrWhiteSpace(ligne.UciId))
                lic = await db.Licencies.FirstOrDefaultAsync(l => l.UciId == ligne.UciId, ct);

            if (lic is null)
            {
                lic = new Licencie
                {
                    NumeroLicence = string.IsNullOrWhiteSpace(num) ? $"TMP-{Guid.NewGuid():N}"[..12] : num!,
                    UciId = ligne.UciId,
                    Nom = ligne.Nom!.Trim(),
                    Prenom = ligne.Prenom?.Trim() ?? string.Empty,
                    Club = ResoudreClub(db, clubsCache, ligne.Club),
                };
                db.Licencies.Add(lic);
                // Caching the new licensee lets a later row with the same number reuse it instead
                // of creating a duplicate.
                if (!string.IsNullOrWhiteSpace(num)) parNum[num!] = lic;     // complète le cache
            }
            else
            {
                // Id 0 means the licensee was created in this call and is not saved yet, so it
                // cannot already be entered. An already-entered row counts as ignored, even when
                // its positive amount fills an earlier missing one.
                if (lic.Id != 0 && licenciesEngages.Contains(lic.Id))
                {
                    if (ligne.Montant is > 0 && engageParLic.TryGetValue(lic.Id, out var existant))
                    { existant.Montant = ligne.Montant; completes++; }
                    ignores++;
                    continue;
                }
                // The club is replaced only when the row names one.
                if (!string.IsNullOrWhiteSpace(ligne.Club)) lic.Club = ResoudreClub(db, clubsCache, ligne.Club);
            }
            while (dossardsPris.Contains(dossard)) dossard++;
            dossardsPris.Add(dossard);
            dossard++;

            db.Engagements.Add(new Engagement
            {
                CourseId = courseId, Licencie = lic, Dossard = dossard - 1,
                Categorie = Vide(ligne.Categorie) ?? "-", Serie = Vide(ligne.Serie) ?? "-",
                Montant = ligne.Montant, Paye = ligne.Montant is > 0,
                Internet = true, Statut = StatutCoureur.EnCourse,
            });
            importes++;
        }
        // One save for the whole batch, so nothing is stored if an earlier step throws.
        await db.SaveChangesAsync(ct);
        return new FfcImportResult { Importes = importes, Ignores = ignores, MontantsCompletes = completes };
    }

    /// <summary>
    /// Returns the trimmed text, or null when the input is blank, so callers can supply a default.
    /// </summary>
    private static string? Vide(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private static Club ResoudreClub(DrareToDbContext db, Dictionary<string, Club> cache, string? nom)
    {
        nom = nom?.Trim();
        // All rows without a club share one club with this name.
        if (string.IsNullOrWhiteSpace(nom)) nom = "(sans club)";
        if (cache.TryGetValue(nom, out var c)) return c;
        c = new Club { Nom = nom };
        // The cache entry makes later rows with the same name reuse this unsaved club.
        db.Clubs.Add(c); cache[nom] = c;
        return c;
    }
}

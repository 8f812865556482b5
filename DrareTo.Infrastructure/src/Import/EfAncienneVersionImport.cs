/*
 * Reads a database from the older R-Cycling version and copies the chosen courses into the current
 * EF Core model, with their entries, riders, clubs, results and notable facts, and optionally lap
 * passages, transponders and prize grids. AnalyserAsync extracts the data through ExportHfRunner,
 * loads the tables and returns a preview that carries the extraction folder. ImporterAsync reloads
 * the tables from that folder and writes the chosen courses, and Nettoyer deletes the folder once
 * the caller is done. Each course is saved in stages so that later steps can use the database ids
 * of the course and its entries. Clubs and riders are resolved through in-memory dictionaries
 * shared by every course of one import, so a club or rider met twice is created once. When the
 * license service does not unlock a course code, imports are capped at three such courses and ten
 * entries per course.
 */
using System.Globalization;
using System.IO;
using Microsoft.EntityFrameworkCore;
using DrareTo.Application.Imports;
using DrareTo.Application.Licensing;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.Infrastructure.Import;

/// <summary>
/// Implémentation EF Core de la récupération d'une base de l'ancienne
/// version de R-Cycling.
///
/// Un <see cref="ResultatEtape"/> est créé par engagement. Les
/// <b>passages</b> de l'ancienne (TempsParTours) sont importés en option.
/// </summary>
public sealed class EfAncienneVersionImport : IAncienneVersionImport
{
    /// <summary>Rôles nominatifs, dans l'ordre de la fiche « Officiels » de l'ancien.</summary>
    private static readonly (string Prefixe, RoleOfficiel Role)[] Officiels =
    [
        ("presid", RoleOfficiel.President),
        ("comm1", RoleOfficiel.Titulaire1),
        ("comm2", RoleOfficiel.Titulaire2),
        ("juge", RoleOfficiel.JugeArrivee),
        ("moto1", RoleOfficiel.CommissaireMoto1),
        ("moto2", RoleOfficiel.CommissaireMoto2),
        ("moto3", RoleOfficiel.CommissaireMoto3),
        ("chrono1", RoleOfficiel.Chronometreur1),
        ("chrono2", RoleOfficiel.Chronometreur2),
        ("dopage", RoleOfficiel.InspecteurAntidopage),
    ];

    /// <summary>Taille maximale lue pour l'image d'entête d'une course.</summary>
    private const long TailleMaxEntete = 5 * 1024 * 1024;

    /// <summary>
    /// A fresh DbContext is created per public call and disposed at its end, so no tracked entities
    /// carry over between analysis and import.
    /// </summary>
    private readonly IDbContextFactory<DrareToDbContext> _factory;
    private readonly ExportHfRunner _runner;
    private readonly ILicenseService _license;

    public EfAncienneVersionImport(
        IDbContextFactory<DrareToDbContext> factory, ExportHfRunner runner, ILicenseService license)
    {
        _factory = factory;
        _runner = runner;
        _license = license;
    }

    /// <summary>
    /// True when the license service does not unlock the given code. Such courses count toward the
    /// three-course cap and have their entries cut to ten. It is also applied to the codes of
    /// courses already in the database, null codes included.
    /// </summary>
    private bool RestreindreAuxCoursesAura(string? codeEpreuveFfc) =>
        !_license.Debride(codeEpreuveFfc);

    /// <inheritdoc />
    public void Nettoyer(AncienneBaseApercu apercu) => ExportHfRunner.Supprimer(apercu.Extraction);

    /// <inheritdoc />
    public async Task<AncienneBaseApercu> AnalyserAsync(
        string dossierSource, CancellationToken ct = default)
    {
        // The extraction is created before the try so the catch can delete it. On success it is
        // kept and returned in the preview for ImporterAsync and a later Nettoyer.
        string extraction = await _runner.ExtraireAsync(dossierSource, ct);
        try
        {
            TablesHf tables = TablesHf.Charger(extraction);
            // The load warnings are copied so the preview owns its own list.
            var avertissements = new List<string>(tables.Avertissements);

            IReadOnlyList<LigneHf> courses = tables.Table(TableAncienne.Courses);
            // An export with no course rows is not treated as an old-version database. The
            // exception goes through the catch below, which removes the extraction.
            if (courses.Count == 0)
                throw new ExportHfException(
                    $"Aucune course trouvée dans « {dossierSource} » — ce dossier ne semble pas contenir "
                    + "une base de l'ancienne version de R-Cycling.");

            // Child tables are grouped once by course_liée, so each per-course count below is a
            // dictionary lookup rather than a scan.
            Dictionary<int, List<LigneHf>> engagements =
                tables.GrouperParEntier("course_liée", TableAncienne.Engagements);
            Dictionary<int, List<LigneHf>> resultats =
                tables.GrouperParEntier("course_liée", TableAncienne.ResultatsEtape);
            Dictionary<int, List<LigneHf>> cyclocross =
                tables.GrouperParEntier("course_liée", TableAncienne.ResultatCyclocross);
            Dictionary<int, List<LigneHf>> passages =
                tables.GrouperParEntier("course_liée", TableAncienne.TempsParTours);

            // Doublons : par code épreuve, ou à défaut par nom et date, le
            // code épreuve étant manuel et absent d'un certain nombre de courses.
            await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct);
            // Only name, date and code are read, untracked, because the list serves only to build
            // the two duplicate sets.
            var existantes = await db.Courses.AsNoTracking()
                .Select(c => new { c.Nom, c.Date, c.CodeEpreuve })
                .ToListAsync(ct);
            // Codes are trimmed, blanks are dropped and the comparison ignores case, so " ab12 "
            // in the database matches "AB12" in the old base.
            var codes = existantes
                .Select(c => c.CodeEpreuve?.Trim())
                .OfType<string>()
                .Where(c => c.Length > 0)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // The fallback key is the Cle-normalised name joined to the date as yyyyMMdd, compared
            // ordinally. The same normalisation is applied to old names below so both sides line
            // up.
            var cles = existantes
                .Select(c => $"{MappageAncienneVersion.Cle(c.Nom)}|{c.Date:yyyyMMdd}")
                .ToHashSet(StringComparer.Ordinal);

            var resultat = new List<AncienneCourseApercu>();
            foreach (LigneHf ligne in courses)
            {
                // Rows without a readable IDCourses are left out of the preview and therefore
                // cannot be selected for import.
                int? id = MappageAncienneVersion.Entier(ligne["IDCourses"]);
                if (id is null) continue;

                string nom = MappageAncienneVersion.Texte(ligne["nom_de_la_course"]) ?? $"Course {id}";
                DateOnly? date = MappageAncienneVersion.Date(ligne["date_course"]);
                string? codeEpreuve = MappageAncienneVersion.Texte(ligne["code_epreuve_FFC"]);

                // Route stage results take precedence, and the cyclocross summary count is used
                // only when a course has none. For example, 0 stage rows and 42 cyclocross rows
                // give 42.
                int classes = Compter(resultats, id.Value) > 0
                    ? Compter(resultats, id.Value)
                    // Cyclocross sans étape : une ligne de synthèse par coureur.
                    : Compter(cyclocross, id.Value);

                // Because && binds tighter than ||, a course is flagged when its code exists in
                // the database, or when its name|date key matches whatever its code. ImporterAsync
                // does not read this flag.
                bool dejaPresente = codeEpreuve is not null && codes.Contains(codeEpreuve)
                    || cles.Contains($"{MappageAncienneVersion.Cle(nom)}|{date:yyyyMMdd}");

                resultat.Add(new AncienneCourseApercu(
                    id.Value, nom,
                    date,
                    MappageAncienneVersion.Texte(ligne["LieuDeLaCourse"]),
                    MappageAncienneVersion.TypeCourse(ligne["TypeDeCourse"]),
                    codeEpreuve,
                    Compter(engagements, id.Value),
                    classes,
                    Compter(passages, id.Value),
                    dejaPresente));
            }

            // Most recent courses come first. Courses with no date sort last because null ranks
            // lowest, then courses are ordered by name. The transponder and prize-grid counts
            // cover the whole base, not one course.
            return new AncienneBaseApercu(
                dossierSource, extraction,
                resultat.OrderByDescending(c => c.Date).ThenBy(c => c.Nom).ToList(),
                tables.Table(TableAncienne.Transpondeurs).Count,
                tables.Table(TableAncienne.GrilleDePrix).Count,
                avertissements);
        }
        catch
        {
            // En cas d'échec, l'extraction ne sert plus : elle est supprimée.
            ExportHfRunner.Supprimer(extraction);
            // The bare throw keeps the original exception and stack trace for the caller.
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<AncienneImportResult> ImporterAsync(
        AncienneBaseApercu apercu, IReadOnlyList<int> idsCourses,
        AncienneImportOptions options,
        IProgress<string>? progression = null, CancellationToken ct = default)
    {
        // Tables are reloaded from the extraction kept in the preview, so the preview must come
        // from AnalyserAsync and Nettoyer must not have run yet.
        TablesHf tables = TablesHf.Charger(apercu.Extraction);
        // Warnings start empty: those gathered during analysis stay in the preview and are not
        // repeated here.
        var avertissements = new List<string>();

        // Reference tables are indexed by id for label lookups. The per-course child tables are
        // grouped by course_liée, as in AnalyserAsync.
        Dictionary<int, LigneHf> categoriesRef =
            tables.IndexerParEntier("IDCatégorie_possible", TableAncienne.CategoriePossible);
        Dictionary<int, LigneHf> seriesRef =
            tables.IndexerParEntier("IDSérie_possible", TableAncienne.SeriePossible);
        Dictionary<int, LigneHf> clubsRef =
            tables.IndexerParEntier("IDClub_organisateurs", TableAncienne.ClubsOrganisateurs);
        Dictionary<int, List<LigneHf>> engagementsRef =
            tables.GrouperParEntier("course_liée", TableAncienne.Engagements);
        Dictionary<int, List<LigneHf>> resultatsRef =
            tables.GrouperParEntier("course_liée", TableAncienne.ResultatsEtape);
        Dictionary<int, List<LigneHf>> cyclocrossRef =
            tables.GrouperParEntier("course_liée", TableAncienne.ResultatCyclocross);
        Dictionary<int, List<LigneHf>> passagesRef =
            tables.GrouperParEntier("course_liée", TableAncienne.TempsParTours);
        Dictionary<int, List<LigneHf>> communiquesRef =
            tables.GrouperParEntier("course_liée", TableAncienne.Communique);
        Dictionary<int, List<LigneHf>> faitsRef =
            tables.GrouperParEntier("course_liée", TableAncienne.PenaliteChute);
        Dictionary<int, LigneHf> coursesRef =
            tables.IndexerParEntier("IDCourses", TableAncienne.Courses);

        int nbCourses = 0, nbEngagements = 0, nbLicencies = 0, nbResultats = 0, nbPassages = 0;
        // One context serves the whole import, so clubs and riders added for one course stay
        // tracked and are reused by the next. The cap counter starts from existing courses with a
        // restricted code. For example, with two such courses present, one more can be imported
        // before the limit of three is reached.
        await using DrareToDbContext db = await _factory.CreateDbContextAsync(ct);
        // Version libre : les courses déjà présentes hors AURA comptent dans la limite.
        int coursesCrediteesAura = (await db.Courses.AsNoTracking()
            .Select(c => c.CodeEpreuve)
            .ToListAsync(ct))
            .Count(c => RestreindreAuxCoursesAura(c));
        // Existing clubs are keyed by normalised name. Ordering by Id with TryAdd means that when
        // several clubs map to one key, the club with the lowest Id is used.
        var clubs = new Dictionary<string, Club>(StringComparer.Ordinal);
        foreach (Club c in await db.Clubs.OrderBy(c => c.Id).ToListAsync(ct))
            clubs.TryAdd(MappageAncienneVersion.Cle(c.Nom), c);
        // Riders are keyed by license number, ignoring case, and the lowest Id wins on duplicates.
        // ConstruireEngagement adds new riders here, so later entries, even in other courses,
        // reuse them.
        var licencies = new Dictionary<string, Licencie>(StringComparer.OrdinalIgnoreCase);
        foreach (Licencie l in await db.Licencies.OrderBy(l => l.Id).ToListAsync(ct))
            licencies.TryAdd(l.NumeroLicence, l);

        foreach (int idAncien in idsCourses)
        {
            // Cancellation is checked once per course. Courses already saved stay saved when a
            // later one is cancelled or fails, since each stage commits on its own.
            ct.ThrowIfCancellationRequested();
            // Ids absent from the old Courses table are skipped without a warning.
            if (!coursesRef.TryGetValue(idAncien, out LigneHf? ligneCourse)) continue;

            AncienneCourseApercu? photo =
                apercu.Courses.FirstOrDefault(c => c.IdAncien == idAncien);
            // The preview name is preferred so that progress and warnings use the label the user
            // saw. It falls back to the raw column, then to "Course <id>".
            string nom = photo?.Nom ?? MappageAncienneVersion.Texte(ligneCourse["nom_de_la_course"])
                ?? $"Course {idAncien}";
            progression?.Report($"Import de « {nom} »…");

            string? codeEpreuve = MappageAncienneVersion.Texte(ligneCourse["code_epreuve_FFC"]);
            // The check runs before anything is built. Once three restricted courses exist,
            // including those already in the database, a further restricted course is skipped with
            // a warning.
            if (RestreindreAuxCoursesAura(codeEpreuve) && coursesCrediteesAura >= 3)
            {
                avertissements.Add($"« {nom} » non importée : version libre limitée à "
                    + "3 courses hors AURA.");
                continue;
            }
            // Categories, series, communiqué and organising club are attached in memory, so a
            // single SaveChanges inserts the course with all of them.
            Course course = ConstruireCourse(ligneCourse, nom, codeEpreuve, apercu.DossierSource);
            AjouterGroupes(course, tables, idAncien, categoriesRef, seriesRef);
            course.Communique = MappageAncienneVersion.TexteDepuisRtf(
                Premier(communiquesRef, idAncien)?["comuniqué_texte", "communiqué_texte"]);
            // The organiser is resolved through the shared club cache. It may fill an empty FFC
            // code on an existing club, or create a new club carrying that code.
            course.ClubOrganisateur = ResoudreClub(
                db, clubs, NomClubOrganisateur(ligneCourse, clubsRef),
                MappageAncienneVersion.Texte(ligneCourse["Code_club_FFC"]));
            db.Courses.Add(course);
            // The course is saved first so its Id is set before AjouterFaits and
            // AjouterPassagesAsync, which reference it by CourseId.
            await db.SaveChangesAsync(ct);
            nbCourses++;
            // The counter is raised after the save so the next iteration sees the new total.
            if (RestreindreAuxCoursesAura(codeEpreuve)) coursesCrediteesAura++;

            // Engagements, par dossard.
            IReadOnlyList<LigneHf> engagements = Liste(engagementsRef, idAncien)
                .OrderBy(e => MappageAncienneVersion.Entier(e["dossard"]) ?? int.MaxValue)
                .ToList();
            // Entries were sorted by old bib, with missing bibs last through int.MaxValue, so the
            // ten kept under the cap have the lowest bibs. For example, 14 entries with a
            // restricted code give a warning and only the first 10 are built.
            int retenus = engagements.Count;
            if (RestreindreAuxCoursesAura(codeEpreuve) && retenus > 10)
            {
                avertissements.Add($"« {nom} » : {retenus} engagés dans l'ancienne base, "
                    + "10 importés (version libre).");
                retenus = 10;
            }
            // Maps each old IDEngagement to its new entity. Results, facts and passages of this
            // course find their entry through this map, so entries whose old id is unreadable are
            // never linked to them.
            var engagementsParIdAncien = new Dictionary<int, Engagement>();
            // Bib bookkeeping is per course: the set of bibs taken and the next free candidate,
            // which is passed by ref so ConstruireEngagement can advance it.
            var dossardsUtilises = new HashSet<int>();
            int prochainDossard = 1;
            foreach (LigneHf ligne in engagements.Take(retenus))
            {
                (Engagement engagement, bool licencieCree) = ConstruireEngagement(
                    db, ligne, course, clubs, licencies, categoriesRef, seriesRef,
                    dossardsUtilises, ref prochainDossard);
                db.Engagements.Add(engagement);
                nbEngagements++;
                if (licencieCree) nbLicencies++;

                int? idEngagement = MappageAncienneVersion.Entier(ligne["IDEngagement"]);
                if (idEngagement is not null) engagementsParIdAncien[idEngagement.Value] = engagement;
            }
            // Entries, and any new riders or clubs, are saved here so that entries get their Ids,
            // which AjouterFaits and AjouterPassagesAsync copy into EngagementId.
            await db.SaveChangesAsync(ct);

            // Résultats.
            nbResultats += AjouterResultats(db, course, engagementsParIdAncien,
                Liste(resultatsRef, idAncien),
                Liste(cyclocrossRef, idAncien));

            // Faits notables (Fait_-_Penalite_Chute) : communiqué d'après-course.
            AjouterFaits(db, course, Liste(faitsRef, idAncien), engagementsParIdAncien);
            // Saves the results, the facts and the course's updated FaitsDeCourse summary
            // together.
            await db.SaveChangesAsync(ct);

            // Passages, sur option.
            if (options.Passages)
            {
                // Passage import saves on its own and returns how many rows it added.
                nbPassages += await AjouterPassagesAsync(
                    db, course, engagementsParIdAncien,
                    Liste(passagesRef, idAncien), ct);
            }
        }

        // Transponders and prize grids are merged once for the whole base, after all courses,
        // whichever courses were chosen or skipped.
        int nbTranspondeurs = options.Transpondeurs
            ? await FusionnerTranspondeursAsync(db, tables, ct)
            : 0;
        int nbGrilles = options.GrillesDePrix ? await FusionnerGrillesAsync(db, tables, ct) : 0;

        progression?.Report("Import terminé.");
        return new AncienneImportResult
        {
            Courses = nbCourses,
            Engagements = nbEngagements,
            Licencies = nbLicencies,
            Resultats = nbResultats,
            Passages = nbPassages,
            Transpondeurs = nbTranspondeurs,
            GrillesDePrix = nbGrilles,
            Avertissements = avertissements,
        };
    }

    // ---------------------------------------------------------------
    // Construction
    // ---------------------------------------------------------------

    private static Course ConstruireCourse(
        LigneHf ligne, string nom, string? codeEpreuve, string dossierSource)
    {
        // Missing numeric columns default to 0 and a missing date defaults to today's local date,
        // so every course gets a date. GrilleDePrixId keeps only a positive old id, which
        // FusionnerGrillesAsync reuses unchanged.
        var course = new Course
        {
            Nom = nom,
            CodeEpreuve = codeEpreuve,
            Date = MappageAncienneVersion.Date(ligne["date_course"]) ?? DateOnly.FromDateTime(DateTime.Today),
            Lieu = MappageAncienneVersion.Texte(ligne["LieuDeLaCourse"]),
            Type = MappageAncienneVersion.TypeCourse(ligne["TypeDeCourse"]),
            Format = MappageAncienneVersion.Format(ligne["TypeDeCourse"]),
            DistanceKm = MappageAncienneVersion.Reel(ligne["DistanceDeLaCourse"]) ?? 0,
            DistanceTourKm = MappageAncienneVersion.Reel(ligne["distance_d_un_tour"]) ?? 0,
            NombreDeTours = MappageAncienneVersion.Entier(ligne["nombre_de_tours"]) ?? 0,
            DelaiPourcentage = MappageAncienneVersion.Entier(ligne["délais"]) ?? 0,
            ClassementEquipe = MappageAncienneVersion.Booleen(ligne["class_equipe"]),
            ClassementEquipeParPoints = MappageAncienneVersion.Booleen(ligne["class_equipe_pts"]),
            ClassementEquipeParTemps = MappageAncienneVersion.Booleen(ligne["class_equipe_tps"]),
            ClassementEquipeNbCoureurs = MappageAncienneVersion.Entier(ligne["class_equipe_nb_coureurs"]) ?? 0,
            GrilleDePrixId = MappageAncienneVersion.Entier(ligne["Grille_de_prix"]) is > 0 and var p ? p : null,
            // L'entête : octets de l'image telle que l'ancienne la stocke ;
            // absente ou illisible, la course s'importe sans.
            EnteteImage = LireEntete(dossierSource,
                MappageAncienneVersion.Texte(ligne["EntetePage"])),
        };

        // Officials are added in the order of the Officiels table, and a role whose _nom_prenom
        // column is empty is left out. For example, a course with only presid and juge names gets
        // two officials.
        foreach ((string prefixe, RoleOfficiel role) in Officiels)
        {
            string? nomPrenom = MappageAncienneVersion.Texte(ligne[$"{prefixe}_nom_prenom"]);
            if (nomPrenom is null) continue;
            course.Officiels.Add(new Officiel
            {
                Role = role,
                NomPrenom = nomPrenom,
                ComiteRegional = MappageAncienneVersion.Texte(ligne[$"{prefixe}_cr"]),
                Qualification = MappageAncienneVersion.Texte(ligne[$"{prefixe}_qualif"]),
            });
        }
        return course;
    }

    /// <summary>
    /// Octets de l'entête, lus sous le dossier choisi — <c>null</c> si le
    /// nom est absent, le fichier illisible ou absurdement lourd.
    /// </summary>
    private static byte[]? LireEntete(string dossierSource, string? nomFichier)
    {
        if (nomFichier is null) return null;
        try
        {
            // Path.GetFileName drops any directory part stored in the old base, so only a file
            // placed directly under dossierSource is read.
            string chemin = Path.Combine(dossierSource, Path.GetFileName(nomFichier));
            var infos = new FileInfo(chemin);
            // Accepted sizes run from 1 byte to 5,242,880 bytes. Missing, empty or larger files
            // yield null instead of an error.
            if (!infos.Exists || infos.Length == 0 || infos.Length > TailleMaxEntete)
                return null;
            return File.ReadAllBytes(chemin);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // Path and access failures leave the course without a header image rather than
            // stopping the import.
            return null;
        }
    }

    private static string? NomClubOrganisateur(LigneHf ligne, Dictionary<int, LigneHf> clubsRef)
    {
        // The organiser is an id into the ClubsOrganisateurs table. An unknown id or an empty name
        // yields null, and ResoudreClub then returns null as well.
        int? id = MappageAncienneVersion.Entier(ligne["Club_organisateur"]);
        return id is not null && clubsRef.TryGetValue(id.Value, out LigneHf? club)
            ? MappageAncienneVersion.Texte(club["nom_du_club"])
            : null;
    }

    private static void AjouterGroupes(
        Course course, TablesHf tables, int idAncien,
        Dictionary<int, LigneHf> categoriesRef, Dictionary<int, LigneHf> seriesRef)
    {
        // The whole link table is scanned for each imported course, keeping only the rows whose
        // course_liée equals this course.
        foreach (LigneHf lien in tables.Table(TableAncienne.CategoriesDansCourse))
        {
            if (MappageAncienneVersion.Entier(lien["course_liée"]) != idAncien) continue;
            int? idReference = MappageAncienneVersion.Entier(lien["catégorie_liée"]);
            string? libelle = idReference is not null && categoriesRef.TryGetValue(idReference.Value, out LigneHf? r)
                ? MappageAncienneVersion.Texte(r["nom_catégorie_possible"])
                : null;
            // Links whose referenced category is missing or has no name are dropped rather than
            // imported with a blank label.
            if (libelle is null) continue;
            double? distance = MappageAncienneVersion.Reel(lien["distance_catégorie"]);
            // A distance of 0 or less becomes null, and a missing start offset becomes 0 seconds.
            course.Categories.Add(new CategorieCourse
            {
                Libelle = libelle,
                DistanceKm = distance is > 0 ? distance : null,
                DecalageSecondes = MappageAncienneVersion.Entier(lien["Décalage_départ"]) ?? 0,
            });
        }

        // Series follow the same rules as categories, using the series link and reference tables.
        foreach (LigneHf lien in tables.Table(TableAncienne.SeriesDansCourse))
        {
            if (MappageAncienneVersion.Entier(lien["course_liée"]) != idAncien) continue;
            int? idReference = MappageAncienneVersion.Entier(lien["série_liée"]);
            string? libelle = idReference is not null && seriesRef.TryGetValue(idReference.Value, out LigneHf? r)
                ? MappageAncienneVersion.Texte(r["nom_série_possible"])
                : null;
            if (libelle is null) continue;
            double? distance = MappageAncienneVersion.Reel(lien["Distance_Série"]);
            course.Series.Add(new SerieCourse
            {
                Libelle = libelle,
                DistanceKm = distance is > 0 ? distance : null,
                DecalageSecondes = MappageAncienneVersion.Entier(lien["Décalage_départ"]) ?? 0,
            });
        }
    }

    /// <returns>
    /// L'engagement, et un indicateur indiquant qu'il a créé son licencié.
    /// </returns>
    private static (Engagement Engagement, bool LicencieCree) ConstruireEngagement(
        DrareToDbContext db, LigneHf ligne, Course course,
        Dictionary<string, Club> clubs, Dictionary<string, Licencie> licencies,
        Dictionary<int, LigneHf> categoriesRef, Dictionary<int, LigneHf> seriesRef,
        HashSet<int> dossardsUtilises, ref int prochainDossard)
    {
        // The rider's club comes from the entry row by name only, so no FFC code is filled from
        // this path.
        string? nomClub = MappageAncienneVersion.Texte(ligne["club_licencié"]);
        Club? club = ResoudreClub(db, clubs, nomClub, null);

        string? numero = MappageAncienneVersion.NumeroLicence(ligne["num_licence_ffc"]);
        string? uciId = MappageAncienneVersion.Texte(ligne["num_licence_uci_id"])
            ?? MappageAncienneVersion.Texte(ligne["num_licence_uci"]);

        bool licencieCree = false;
        Licencie? licencie = null;
        // Riders are looked up by FFC license number first, then by UCI id through a linear scan
        // of every known rider.
        if (numero is not null) licencies.TryGetValue(numero, out licencie);
        if (licencie is null && uciId is not null)
            licencie = licencies.Values.FirstOrDefault(l => l.UciId == uciId);
        if (licencie is null)
        {
            // A new rider is created only when neither lookup matches. Without a license number it
            // gets "ANC-" plus the first 12 hex digits of a Guid, 16 characters in all. Its UCI id
            // lets a later entry without a license number find it.
            licencie = new Licencie
            {
                // Sans numéro (hors fédération), un numéro libre R-Cycling :
                // il est la clef unique du licencié.
                NumeroLicence = numero ?? $"ANC-{Guid.NewGuid():N}"[..16],
                Nom = MappageAncienneVersion.Texte(ligne["nom_licencié"]) ?? string.Empty,
                Prenom = MappageAncienneVersion.Texte(ligne["prénom_licencié"]) ?? string.Empty,
                UciId = uciId,
                Club = club,
            };
            db.Licencies.Add(licencie);
            // The rider is registered under its final number, so the next entry with the same
            // license resolves to this rider instead of creating another.
            licencies[licencie.NumeroLicence] = licencie;
            licencieCree = true;
        }
        else if (licencie.Club is null && club is not null)
        {
            // An existing rider without a club takes the entry's club. A club the rider already
            // has is not replaced here.
            licencie.Club = club;
        }

        // Dossard : celui de l'ancienne, sauf absent ou déjà pris.
        int dossard = MappageAncienneVersion.Entier(ligne["dossard"]) ?? 0;
        // The old bib is kept when it is positive and not yet used in this course. Otherwise the
        // lowest free number from prochainDossard is taken. For example, bibs 1, 1, 5 and none
        // become 1, 2, 5 and 6.
        if (dossard <= 0 || !dossardsUtilises.Add(dossard))
        {
            while (!dossardsUtilises.Add(prochainDossard)) prochainDossard++;
            dossard = prochainDossard;
        }
        // prochainDossard only grows, and after each entry it is at least one past the bib just
        // assigned.
        prochainDossard = Math.Max(prochainDossard, dossard + 1);

        // Only a positive transponder number is stored, as invariant-culture text.
        int? transpondeur = MappageAncienneVersion.Entier(ligne["NumTranspondeur"]);
        bool partant = MappageAncienneVersion.Booleen(ligne["Partant"]);

        // Category and series labels fall back to "-" when the old id is missing or unknown. The
        // Partant flag decides between EnCourse and HorsCourse, which Fusionner later passes on
        // when deriving the result status.
        return (new Engagement
        {
            Course = course,
            Licencie = licencie,
            Dossard = dossard,
            NumeroTranspondeur = transpondeur is > 0 ? transpondeur.Value.ToString(CultureInfo.InvariantCulture) : null,
            Categorie = Libelle(categoriesRef, MappageAncienneVersion.Entier(ligne["catégorie_licencié"]),
                "nom_catégorie_possible") ?? "-",
            Serie = Libelle(seriesRef, MappageAncienneVersion.Entier(ligne["série_licencié"]),
                "nom_série_possible") ?? "-",
            Montant = MappageAncienneVersion.Montant(ligne["MontantImportCicle"]),
            Paye = MappageAncienneVersion.Booleen(ligne["engagement_payé"]),
            Internet = MappageAncienneVersion.Booleen(ligne["EngageParInternet"]),
            // « Partant » est la case décochée manuellement dans l'ancienne
            // pour ne pas fausser les calculs d'après.
            Statut = partant ? StatutCoureur.EnCourse : StatutCoureur.HorsCourse,
        }, licencieCree);
    }

    /// <summary>
    /// Looks up the reference row by id and returns the text of the named column, or null when the
    /// id is null or not found.
    /// </summary>
    private static string? Libelle(Dictionary<int, LigneHf> reference, int? id, string rubrique)
        => id is not null && reference.TryGetValue(id.Value, out LigneHf? ligne)
            ? MappageAncienneVersion.Texte(ligne[rubrique]) : null;

    /// <summary>
    /// Résout le club par son nom (la base peut en compter des milliers),
    /// y compris ceux ajoutés par l'import en cours. Le code FFC est
    /// rempli si le club existant n'en a pas.
    /// </summary>
    private static Club? ResoudreClub(
        DrareToDbContext db, Dictionary<string, Club> cache, string? nom, string? codeFfc)
    {
        // A null name means no club, so an entry or course without a club name gets none.
        if (nom is null) return null;
        string cle = MappageAncienneVersion.Cle(nom);
        // The cache key is the normalised name, so names that Cle maps to the same key share one
        // club.
        if (cache.TryGetValue(cle, out Club? existant))
        {
            if (codeFfc is not null && string.IsNullOrWhiteSpace(existant.CodeFFC))
                existant.CodeFFC = codeFfc;
            return existant;
        }
        // New clubs go into both the context and the cache, so a later entry or course with the
        // same name reuses this unsaved instance.
        var nouveau = new Club { Nom = nom, CodeFFC = codeFfc };
        db.Clubs.Add(nouveau);
        cache[cle] = nouveau;
        return nouveau;
    }

    /// <summary>
    /// Un <see cref="ResultatEtape"/> par engagement. Le résultat d'étape
    /// prime ; à défaut, le classement de course de l'ancienne
    /// (<c>place_course</c>, <c>Temps_total_réel</c>) le complète — il
    /// donne en plus les temps de cyclocross, qui n'ont pas de temps d'étape.
    /// </summary>
    private static int AjouterResultats(
        DrareToDbContext db, Course course, Dictionary<int, Engagement> parIdAncien,
        IReadOnlyList<LigneHf> route, IReadOnlyList<LigneHf> cyclocross)
    {
        // Cyclocross summaries are keyed by old entry id, and when two rows share an id the later
        // one wins.
        var cx = new Dictionary<int, LigneHf>();
        foreach (LigneHf ligne in cyclocross)
            if (MappageAncienneVersion.Entier(ligne["engagement_lié"]) is { } id) cx[id] = ligne;

        var retenus = new HashSet<int>();
        int compte = 0;
        // A route row is kept only when it points to an imported entry, and only the first row per
        // entry counts. The matching cyclocross summary, if any, fills the fields the route row
        // lacks.
        foreach (LigneHf ligne in route)
        {
            if (MappageAncienneVersion.Entier(ligne["engagement_lié"]) is not { } idAncien
                || !parIdAncien.TryGetValue(idAncien, out Engagement? engagement)
                || !retenus.Add(idAncien))
                continue;
            cx.TryGetValue(idAncien, out LigneHf? synthese);
            db.ResultatsEtapes.Add(Fusionner(course, engagement, ligne, synthese));
            compte++;
        }
        // Cyclocross sans route : une ligne de synthèse par engagement.
        foreach (var (idAncien, ligne) in cx)
        {
            // Summaries are skipped for entries already covered by a route row, and for entries
            // that were not imported, such as those beyond the ten-entry cap.
            if (retenus.Contains(idAncien) || !parIdAncien.TryGetValue(idAncien, out Engagement? engagement))
                continue;
            db.ResultatsEtapes.Add(Fusionner(course, engagement, route: null, synthese: ligne));
            compte++;
        }
        // The count is one per ResultatEtape added, which is at most one per entry.
        return compte;
    }

    private static ResultatEtape Fusionner(
        Course course, Engagement engagement, LigneHf? route, LigneHf? synthese)
    {
        // The rank is the stage place when positive, otherwise the course place, and zero or
        // negative ends as null. For example, place_étape 0 with place_course 4 gives 4, while
        // both at 0 give null.
        int? rang = MappageAncienneVersion.Entier(route?["place_étape"]) is > 0 and var place
            ? place
            : MappageAncienneVersion.Entier(synthese?["place_course"]);
        if (rang is <= 0) rang = null;

        // Time tries the stage time, then the real total time, then the total time. Laps try the
        // stage lap count, then the summary lap count, then 0.
        TimeSpan? temps = MappageAncienneVersion.Temps(route?["temps_etape"])
            ?? MappageAncienneVersion.Temps(synthese?["Temps_total_réel"])
            ?? MappageAncienneVersion.Temps(synthese?["temps_total"]);
        int tours = MappageAncienneVersion.Entier(route?["Nb_ToursDeCourse"])
            ?? MappageAncienneVersion.Entier(synthese?["nombre_de_tours"]) ?? 0;
        // Abandon is set when either row marks it. When route is null, each route?[...] lookup
        // yields null.
        bool abandon = MappageAncienneVersion.Booleen(route?["abandon"])
            || MappageAncienneVersion.Booleen(synthese?["abandon"]);

        // The status is derived from whether the entry started, the abandon flag, the out-of-race
        // and out-of-time flags, and the rank. Those last two flags come only from the route row.
        return new ResultatEtape
        {
            Course = course,
            Engagement = engagement,
            RangScratch = rang,
            Temps = temps,
            NombreDeTours = tours,
            ToursDeRetard = MappageAncienneVersion.Entier(route?["nb_tours_de_retard"]) ?? 0,
            Statut = MappageAncienneVersion.Statut(
                engagement.Statut != StatutCoureur.HorsCourse, abandon,
                MappageAncienneVersion.Booleen(route?["MiseHorsCourse"]),
                MappageAncienneVersion.Booleen(route?["HorsDélais"]), rang),
        };
    }

    /// <summary>
    /// Enregistre les faits notables de l'ancienne et les résume en
    /// communiqué d'après-course ; ceux des coureurs sont rattachés à
    /// l'engagement par le dossard.
    /// </summary>
    private static void AjouterFaits(
        DrareToDbContext db, Course course, IReadOnlyList<LigneHf> lignes,
        Dictionary<int, Engagement> parIdAncien)
    {
        // When there are no facts, the course summary is left untouched.
        if (lignes.Count == 0) return;
        // Bibs are unique within a course because ConstruireEngagement assigns them, so keying
        // entries by bib cannot collide.
        Dictionary<int, Engagement> parDossard = parIdAncien.Values.ToDictionary(e => e.Dossard);

        var faits = new List<FaitDeCourse>();
        foreach (LigneHf ligne in lignes)
        {
            string? texte = MappageAncienneVersion.Texte(ligne["fait"]);
            if (texte is null) continue;
            bool coureur = MappageAncienneVersion.Booleen(ligne["Coureur_Autre"]);
            int? dossard = MappageAncienneVersion.Entier(ligne["DossardCoureur"]);
            // A rider fact is linked by bib. A missing bib looks up -1, which matches no entry,
            // leaving EngagementId null and the name empty.
            Engagement? engagement = parDossard.GetValueOrDefault(dossard ?? -1);
            // Rider facts keep the bib and linked entry and take the name from the rider. Other
            // facts take their name and team from the penalty columns instead.
            faits.Add(new FaitDeCourse
            {
                // La course est déjà enregistrée : son id est connu.
                CourseId = course.Id,
                EstCoureur = coureur,
                Dossard = coureur ? dossard : null,
                EngagementId = coureur ? engagement?.Id : null,
                NomPrenom = coureur
                    ? (engagement is null ? string.Empty
                        : $"{engagement.Licencie.Nom} {engagement.Licencie.Prenom}".Trim())
                    : MappageAncienneVersion.Texte(ligne["Nom_Penalite"]) ?? string.Empty,
                Equipe = coureur ? null : MappageAncienneVersion.Texte(ligne["EquipePenalite"]),
                UciId = MappageAncienneVersion.Texte(ligne["UCI_Id"]),
                Penalite = MappageAncienneVersion.Booleen(ligne["penalité"]),
                Fait = texte,
            });
        }
        // Rows without text were skipped, so the list can be empty even when the input was not.
        if (faits.Count == 0) return;

        db.FaitsDeCourse.AddRange(faits);
        // The summary holds one fact per line, such as "Dossard 12 - name [pénalité] : text" for a
        // rider, or just the name for other facts.
        course.FaitsDeCourse = string.Join(Environment.NewLine, faits.Select(f =>
        {
            string qui = f.EstCoureur ? $"Dossard {f.Dossard} - {f.NomPrenom}" : f.NomPrenom;
            string penalite = f.Penalite ? " [pénalité]" : string.Empty;
            return $"{qui}{penalite} : {f.Fait}";
        }));
    }

    /// <summary>Les passages de l'ancienne, horodatés depuis minuit du jour de la course.</summary>
    private static async Task<int> AjouterPassagesAsync(
        DrareToDbContext db, Course course,
        Dictionary<int, Engagement> parIdAncien, IReadOnlyList<LigneHf> lignes, CancellationToken ct)
    {
        // A course without passages needs no work, and no save is made.
        if (lignes.Count == 0) return 0;
        // This is midnight of the course date, tagged UTC, and each passage time is an offset from
        // it. For example, 01:02:03 gives a reception stamp of 01:02:03 on that day.
        DateTime reference = course.Date.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);

        // Repeats with the same transponder key and time within this course are dropped.
        var vus = new HashSet<(string Transpondeur, TimeSpan Temps)>();
        var passages = new List<Passage>();
        foreach (LigneHf ligne in lignes)
        {
            // Passages are skipped for entries that were not imported, such as those beyond the
            // cap, and for rows without a readable time.
            if (MappageAncienneVersion.Entier(ligne["engagement_lié"]) is not { } idAncien
                || !parIdAncien.TryGetValue(idAncien, out Engagement? engagement))
                continue;
            TimeSpan? temps = MappageAncienneVersion.Temps(ligne["temps_de_passage"]);
            if (temps is null) continue;

            // Sans transpondeur, la clé du coureur est synthétisée
            // (« M<id engagement> ») et le passage est marqué manuel.
            bool manuel = string.IsNullOrWhiteSpace(engagement.NumeroTranspondeur);
            // engagement.Id is already set because entries were saved before this call. For
            // example, entry 57 without a transponder gets the key "M57".
            string transpondeur = manuel ? $"M{engagement.Id}" : engagement.NumeroTranspondeur!;
            if (!vus.Add((transpondeur, temps.Value))) continue;

            // The recorded and current passage times start equal, the lap number defaults to 0 and
            // the loop type is unknown.
            passages.Add(new Passage
            {
                CourseId = course.Id,
                EngagementId = engagement.Id,
                NumeroTranspondeur = transpondeur,
                TempsPassage = temps.Value,
                TempsPassageEnregistre = temps.Value,
                HorodatageReception = reference + temps.Value,
                NumeroTour = MappageAncienneVersion.Entier(ligne["Tour_numéro"]) ?? 0,
                Boucle = TypeBoucle.Inconnue,
                Manuel = manuel,
            });
        }
        if (passages.Count == 0) return 0;

        db.Passages.AddRange(passages);
        // The passages are saved here because ImporterAsync does not save after this call.
        await db.SaveChangesAsync(ct);
        return passages.Count;
    }

    /// <summary>
    /// Ajoute les transpondeurs de l'ancienne absents de la base.
    /// </summary>
    private static async Task<int> FusionnerTranspondeursAsync(
        DrareToDbContext db, TablesHf tables, CancellationToken ct)
    {
        IReadOnlyList<LigneHf> lignes = tables.Table(TableAncienne.Transpondeurs);
        if (lignes.Count == 0) return 0;

        // Existing numbers are compared ignoring case. Adding each new number to the same set also
        // skips repeats within the old table.
        var existants = (await db.Transpondeurs.Select(t => t.Numero).ToListAsync(ct))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        int ajoutes = 0;
        foreach (LigneHf ligne in lignes)
        {
            int? numero = MappageAncienneVersion.Entier(ligne["NuméroTranspondeur"]);
            // Null, zero and negative numbers are skipped.
            if (numero is not > 0) continue;
            string texte = numero.Value.ToString(CultureInfo.InvariantCulture);
            if (!existants.Add(texte)) continue;
            // Imported transponders are marked available, and a quick number is kept only when it
            // is positive.
            db.Transpondeurs.Add(new Transpondeur
            {
                Numero = texte,
                NumeroRapide = MappageAncienneVersion.Entier(ligne["NuméroRapide"]) is > 0 and var r ? r : null,
                Disponible = true,
            });
            ajoutes++;
        }
        // No save is made when nothing was added.
        if (ajoutes > 0) await db.SaveChangesAsync(ct);
        return ajoutes;
    }

    /// <summary>
    /// Les grilles de prix de l'ancienne, sur les identifiants tels quels :
    /// nos courses gardent leur <c>GrilleDePrixId</c>.
    /// </summary>
    private static async Task<int> FusionnerGrillesAsync(
        DrareToDbContext db, TablesHf tables, CancellationToken ct)
    {
        IReadOnlyList<LigneHf> grilles = tables.Table(TableAncienne.GrilleDePrix);
        if (grilles.Count == 0) return 0;

        // Existing ids are loaded so the old ids can be inserted as explicit keys without
        // clashing.
        var idsGrilles = (await db.GrillesDePrixFfc.Select(g => g.Id).ToListAsync(ct)).ToHashSet();
        var idsPrix = (await db.PrixFederation.Select(p => p.Id).ToListAsync(ct)).ToHashSet();

        int ajoutees = 0;
        var grillesAjoutees = new HashSet<int>();
        foreach (LigneHf ligne in grilles)
        {
            int? id = MappageAncienneVersion.Entier(ligne["IDGrille_de_prix"]);
            // Grids whose id already exists are left as they are, and so are their prizes.
            if (id is null || !idsGrilles.Add(id.Value)) continue;
            db.GrillesDePrixFfc.Add(new GrilleDePrixFfc
            {
                Id = id.Value,
                Nom = MappageAncienneVersion.Texte(ligne["Nom_de_la_grille"]),
                OrdreClassement = MappageAncienneVersion.Entier(ligne["ordre_classement"]),
                NombrePrix = MappageAncienneVersion.Entier(ligne["nombre_de_prix"]),
                Pays = MappageAncienneVersion.Texte(ligne["PaysGrillePrix"]),
                EstLocal = true,
            });
            // Only grids created in this run receive prizes below.
            grillesAjoutees.Add(id.Value);
            ajoutees++;
        }

        foreach (LigneHf ligne in tables.Table(TableAncienne.PrixFederation))
        {
            int? id = MappageAncienneVersion.Entier(ligne["IDPrix_fédération"]);
            int? grille = MappageAncienneVersion.Entier(ligne["Grille_de_prix"]);
            // A prize needs its own id, a grid added in this run, and an id not already in use.
            if (id is null || grille is null || !grillesAjoutees.Contains(grille.Value)
                || !idsPrix.Add(id.Value))
                continue;
            db.PrixFederation.Add(new PrixFederation
            {
                Id = id.Value,
                GrilleId = grille.Value,
                Place = MappageAncienneVersion.Entier(ligne["place"]),
                Prix = MappageAncienneVersion.Montant(ligne["prix"]),
                EstLocal = true,
            });
        }

        // One save covers both grids and prizes. Prizes exist only when at least one grid was
        // added, so this condition covers both, while the returned count is grids only.
        if (ajoutees > 0) await db.SaveChangesAsync(ct);
        return ajoutees;
    }

    /// <summary>
    /// A missing group gives an empty list, so callers can iterate without a null check.
    /// </summary>
    private static IReadOnlyList<LigneHf> Liste(Dictionary<int, List<LigneHf>> groupes, int id)
        => groupes.TryGetValue(id, out List<LigneHf>? liste) ? liste : Array.Empty<LigneHf>();

    /// <summary>
    /// Returns the first row of the group, or null when the group is absent or empty. It is used
    /// for the single communiqué per course.
    /// </summary>
    private static LigneHf? Premier(Dictionary<int, List<LigneHf>> groupes, int id)
        => groupes.TryGetValue(id, out List<LigneHf>? liste) && liste.Count > 0 ? liste[0] : null;

    /// <summary>
    /// Returns the row count for the course id, or 0 when no group exists.
    /// </summary>
    internal static int Compter(Dictionary<int, List<LigneHf>> groupes, int id)
        => groupes.TryGetValue(id, out List<LigneHf>? liste) ? liste.Count : 0;
}

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using DrareTo.Infrastructure.Persistence;

#nullable disable

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    [DbContext(typeof(DrareToDbContext))]
    [Migration("20260624113052_EmailsEtCategoriesLocales")]
    partial class EmailsEtCategoriesLocales
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.9");

            modelBuilder.Entity("DrareTo.Domain.Entities.AdresseMail", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Mail")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(250)
                        .HasColumnType("TEXT");

                    b.Property<string>("Type")
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("AdressesMail");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.CategorieCourse", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DecalageSecondes")
                        .HasColumnType("INTEGER");

                    b.Property<double?>("DistanceKm")
                        .HasColumnType("REAL");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int?>("NombreDeTours")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CourseId");

                    b.ToTable("CategoriesCourse");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.CategoriePossible", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDCatégorie_possible");

                    b.Property<string>("Abrev1")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("abrev_1_catégorie");

                    b.Property<string>("Abrev2")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("abrev_2_catégorie");

                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstActif");

                    b.Property<bool>("EstLocal")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstLocal");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("nom_catégorie_possible");

                    b.Property<int?>("Ordre")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ordre_catégorie_possible");

                    b.Property<string>("Pays")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT")
                        .HasColumnName("PaysCaté");

                    b.HasKey("Id");

                    b.ToTable("Catégorie_possible", (string)null);
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Club", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CodeFFC")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ComiteRegionalId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ComiteRegionalId");

                    b.ToTable("Clubs");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.ClubOrganisateur", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDClub_organisateurs");

                    b.Property<int?>("CodeComite")
                        .HasColumnType("INTEGER")
                        .HasColumnName("comité_régional_lié");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("TEXT")
                        .HasColumnName("nom_du_club");

                    b.Property<string>("Pays")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT")
                        .HasColumnName("paysClub");

                    b.HasKey("Id");

                    b.HasIndex("CodeComite");

                    b.ToTable("Club_organisateurs", (string)null);
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.ComiteRegional", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("ComitesRegionaux");

                    b.HasData(
                        new
                        {
                            Id = 1,
                            Code = "41",
                            Nom = "Auvergne - Rhône-Alpes"
                        },
                        new
                        {
                            Id = 2,
                            Code = "42",
                            Nom = "Bourgogne - Franche-Comté"
                        },
                        new
                        {
                            Id = 3,
                            Code = "43",
                            Nom = "Bretagne"
                        },
                        new
                        {
                            Id = 4,
                            Code = "44",
                            Nom = "Centre Val de Loire"
                        },
                        new
                        {
                            Id = 5,
                            Code = "45",
                            Nom = "Corse"
                        },
                        new
                        {
                            Id = 6,
                            Code = "46",
                            Nom = "Grand Est"
                        },
                        new
                        {
                            Id = 7,
                            Code = "47",
                            Nom = "Haut de France"
                        },
                        new
                        {
                            Id = 8,
                            Code = "48",
                            Nom = "Ile de France"
                        },
                        new
                        {
                            Id = 9,
                            Code = "49",
                            Nom = "Normandie"
                        },
                        new
                        {
                            Id = 10,
                            Code = "50",
                            Nom = "Nouvelle Aquitaine"
                        },
                        new
                        {
                            Id = 11,
                            Code = "51",
                            Nom = "Occitanie"
                        },
                        new
                        {
                            Id = 12,
                            Code = "52",
                            Nom = "Pays de la Loire"
                        },
                        new
                        {
                            Id = 13,
                            Code = "53",
                            Nom = "Provence-Alpes-Côte d'Azur"
                        },
                        new
                        {
                            Id = 14,
                            Code = "60",
                            Nom = "Guadeloupe"
                        },
                        new
                        {
                            Id = 15,
                            Code = "61",
                            Nom = "Guyane"
                        },
                        new
                        {
                            Id = 16,
                            Code = "62",
                            Nom = "La Réunion"
                        },
                        new
                        {
                            Id = 17,
                            Code = "63",
                            Nom = "Martinique"
                        },
                        new
                        {
                            Id = 18,
                            Code = "64",
                            Nom = "Mayotte"
                        },
                        new
                        {
                            Id = 19,
                            Code = "65",
                            Nom = "Nouvelle Calédonie"
                        },
                        new
                        {
                            Id = 20,
                            Code = "66",
                            Nom = "Polynésie"
                        });
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ClassementEquipe")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ClassementEquipeNbCoureurs")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ClassementEquipeParPoints")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ClassementEquipeParTemps")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ClubOrganisateurId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("CodeEpreuve")
                        .HasColumnType("TEXT");

                    b.Property<string>("Communique")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Date")
                        .HasColumnType("TEXT");

                    b.Property<int>("DelaiPourcentage")
                        .HasColumnType("INTEGER");

                    b.Property<double>("DistanceKm")
                        .HasColumnType("REAL");

                    b.Property<double>("DistanceTourKm")
                        .HasColumnType("REAL");

                    b.Property<byte[]>("EnteteImage")
                        .HasColumnType("BLOB");

                    b.Property<string>("FaitsDeCourse")
                        .HasColumnType("TEXT");

                    b.Property<int?>("GrilleDePrixId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Lieu")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("TEXT");

                    b.Property<int>("NombreDeTours")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ClubOrganisateurId");

                    b.HasIndex("GrilleDePrixId");

                    b.ToTable("Courses");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Categorie")
                        .HasColumnType("TEXT");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Dossard")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Internet")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LicencieId")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("Montant")
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroTranspondeur")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Paye")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Serie")
                        .HasColumnType("TEXT");

                    b.Property<int>("Statut")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("LicencieId");

                    b.HasIndex("CourseId", "NumeroTranspondeur");

                    b.HasIndex("CourseId", "Dossard")
                        .IsUnique();

                    b.ToTable("Engagements");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleDePrix", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("GrillesDePrix");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleDePrixFfc", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDGrille_de_prix");

                    b.Property<string>("Nom")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("Nom_de_la_grille");

                    b.Property<int?>("NombrePrix")
                        .HasColumnType("INTEGER")
                        .HasColumnName("nombre_de_prix");

                    b.Property<int?>("OrdreClassement")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ordre_classement");

                    b.Property<string>("Pays")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT")
                        .HasColumnName("PaysGrillePrix");

                    b.HasKey("Id");

                    b.ToTable("Grille_de_prix", (string)null);
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Categorie")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ClubId")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly?>("DateNaissance")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nationalite")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nip")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(80)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroLicence")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("Prenom")
                        .IsRequired()
                        .HasMaxLength(80)
                        .HasColumnType("TEXT");

                    b.Property<string>("Sexe")
                        .HasColumnType("TEXT");

                    b.Property<string>("UciId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ClubId");

                    b.HasIndex("NumeroLicence")
                        .IsUnique();

                    b.ToTable("Licencies");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Officiel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ComiteRegional")
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NomPrenom")
                        .HasMaxLength(120)
                        .HasColumnType("TEXT");

                    b.Property<string>("Qualification")
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.Property<int>("Role")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CourseId");

                    b.ToTable("Officiels");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Parametres", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ComiteRegionalCode")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DecoderHost")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DecoderMode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("DecoderPort")
                        .HasColumnType("INTEGER");

                    b.Property<double>("HauteurEmargementMm")
                        .HasColumnType("REAL");

                    b.Property<bool>("LogsActives")
                        .HasColumnType("INTEGER");

                    b.Property<string>("PiedDePage")
                        .HasColumnType("TEXT");

                    b.Property<bool>("VoirLogoFfc")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("VoirLogoUci")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("Parametres");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Passage", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Boucle")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("EngagementId")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("HorodatageReception")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Manuel")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("NiveauBatterie")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NumeroTour")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NumeroTranspondeur")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("TEXT");

                    b.Property<int?>("PuissanceReception")
                        .HasColumnType("INTEGER");

                    b.Property<TimeSpan>("TempsPassage")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("EngagementId");

                    b.HasIndex("CourseId", "HorodatageReception");

                    b.HasIndex("CourseId", "NumeroTranspondeur", "TempsPassage")
                        .IsUnique();

                    b.ToTable("Passages");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.PrixFederation", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDPrix_fédération");

                    b.Property<int?>("GrilleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Grille_de_prix");

                    b.Property<int?>("Place")
                        .HasColumnType("INTEGER")
                        .HasColumnName("place");

                    b.Property<decimal?>("Prix")
                        .HasColumnType("decimal(10,2)")
                        .HasColumnName("prix");

                    b.HasKey("Id");

                    b.HasIndex("GrilleId");

                    b.ToTable("Prix_fédération", (string)null);
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.PrixGrille", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("GrilleDePrixId")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Montant")
                        .HasColumnType("decimal(10,2)");

                    b.Property<int>("Place")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("GrilleDePrixId");

                    b.ToTable("PrixGrille");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.ResultatEtape", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("EngagementId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NombreDeTours")
                        .HasColumnType("INTEGER");

                    b.Property<TimeSpan?>("Penalite")
                        .HasColumnType("TEXT");

                    b.Property<int?>("RangScratch")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Statut")
                        .HasColumnType("INTEGER");

                    b.Property<TimeSpan?>("Temps")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("EngagementId")
                        .IsUnique();

                    b.HasIndex("CourseId", "EngagementId")
                        .IsUnique();

                    b.ToTable("ResultatsEtapes");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.SerieCourse", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DecalageSecondes")
                        .HasColumnType("INTEGER");

                    b.Property<double?>("DistanceKm")
                        .HasColumnType("REAL");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int?>("NombreDeTours")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CourseId");

                    b.ToTable("SeriesCourse");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.SeriePossible", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IDSérie_possible");

                    b.Property<string>("Abrev1")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("Abrev_1_série");

                    b.Property<string>("Abrev2")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("Abrev_2_série");

                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstActif");

                    b.Property<bool>("EstLocal")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EstLocal");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("nom_série_possible");

                    b.Property<int?>("Ordre")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ordre_série_possible");

                    b.Property<string>("Pays")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT")
                        .HasColumnName("PaysSerie");

                    b.HasKey("Id");

                    b.ToTable("Série_possible", (string)null);
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Transpondeur", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Disponible")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Numero")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("TEXT");

                    b.Property<int?>("NumeroRapide")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("Numero")
                        .IsUnique();

                    b.ToTable("Transpondeurs");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.CategorieCourse", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Categories")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Club", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.ComiteRegional", "ComiteRegional")
                        .WithMany("Clubs")
                        .HasForeignKey("ComiteRegionalId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("ComiteRegional");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.Club", "ClubOrganisateur")
                        .WithMany()
                        .HasForeignKey("ClubOrganisateurId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("DrareTo.Domain.Entities.GrilleDePrix", "GrilleDePrix")
                        .WithMany()
                        .HasForeignKey("GrilleDePrixId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("ClubOrganisateur");

                    b.Navigation("GrilleDePrix");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Engagements")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("DrareTo.Domain.Entities.Licencie", "Licencie")
                        .WithMany("Engagements")
                        .HasForeignKey("LicencieId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Course");

                    b.Navigation("Licencie");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.Club", "Club")
                        .WithMany()
                        .HasForeignKey("ClubId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Club");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Officiel", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Officiels")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Passage", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Passages")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("DrareTo.Domain.Entities.Engagement", "Engagement")
                        .WithMany("Passages")
                        .HasForeignKey("EngagementId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Course");

                    b.Navigation("Engagement");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.PrixGrille", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.GrilleDePrix", "GrilleDePrix")
                        .WithMany("Prix")
                        .HasForeignKey("GrilleDePrixId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("GrilleDePrix");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.ResultatEtape", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany()
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("DrareTo.Domain.Entities.Engagement", "Engagement")
                        .WithOne("Resultat")
                        .HasForeignKey("DrareTo.Domain.Entities.ResultatEtape", "EngagementId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");

                    b.Navigation("Engagement");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.SerieCourse", b =>
                {
                    b.HasOne("DrareTo.Domain.Entities.Course", "Course")
                        .WithMany("Series")
                        .HasForeignKey("CourseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.ComiteRegional", b =>
                {
                    b.Navigation("Clubs");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Course", b =>
                {
                    b.Navigation("Categories");

                    b.Navigation("Engagements");

                    b.Navigation("Officiels");

                    b.Navigation("Passages");

                    b.Navigation("Series");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Engagement", b =>
                {
                    b.Navigation("Passages");

                    b.Navigation("Resultat");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.GrilleDePrix", b =>
                {
                    b.Navigation("Prix");
                });

            modelBuilder.Entity("DrareTo.Domain.Entities.Licencie", b =>
                {
                    b.Navigation("Engagements");
                });
#pragma warning restore 612, 618
        }
    }
}

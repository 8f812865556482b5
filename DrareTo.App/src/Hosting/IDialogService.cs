using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DrareTo.Application.Reporting;
using DrareTo.Application.Imports;
using DrareTo.Domain.Entities;

namespace DrareTo.App.Hosting;

/// <summary>Boîtes de dialogue ouvertes depuis les boutons de l'application.</summary>
public interface IDialogService
{
    /// <summary>
    /// The returned bool tells the caller whether the dialog ended in success.
    /// </summary>
    Task<bool> OuvrirCourseAsync();
    Task OuvrirParametresAsync();
    Task OuvrirEngagementsAsync();
    Task OuvrirPartantsAsync();
    Task OuvrirDecalagesAsync();
    /// <summary>
    /// Returns null when the user cancels, otherwise the new offset in seconds.
    /// </summary>
    int? EditerDecalage(int secondesActuel, string? titre = null, string? libelle = null);
    /// <summary>
    /// Returns null when the user cancels the edit.
    /// </summary>
    TimeSpan? EditerHeureDepart(string coureur, TimeSpan? heureActuelle);
    (TimeSpan? Temps, int ToursDeRetard)? EditerResultat(string coureur, TimeSpan? temps, int toursDeRetard);
    (bool Valide, double? Km) EditerDistance(double? kmActuel);
    /// <summary>
    /// The default time is shown in the dialog before the user enters a value.
    /// </summary>
    TimeSpan? SaisirTempsPassage(TimeSpan defaut, string coureur);
    Task OuvrirGrilleCxAsync();
    /// <summary>
    /// Nullable bool in the style of WPF ShowDialog, where null means the window closed without a
    /// choice.
    /// </summary>
    bool? OuvrirImportRankingCx();
    Task OuvrirHeuresDepartAsync();
    /// <summary>
    /// Publishes through the sink rather than returning a value; focusDossard puts the cursor in
    /// the bib field first.
    /// </summary>
    void SaisirArriveeTemps(ViewModels.IClassementSink sink, int? dossard, string tempsDefaut, bool focusDossard = false);
    Task OuvrirCycloCrossAsync();
    Task OuvrirTranspondeursArriveeAsync();
    void OuvrirJournalDecodeur();
    Task OuvrirImpressionsAsync();
    Task OuvrirDroitsEngagementAsync();
    Task OuvrirCommuniqueAsync();
    Task OuvrirFaitsCourseAsync();
    /// <summary>
    /// The file name is used when the previewed document is saved.
    /// </summary>
    void AfficherApercu(string titre, DocumentApercu document, string nomFichier);
    /// <summary>
    /// The wait display stays up until the returned object is disposed, so callers should wrap the
    /// work in a using block.
    /// </summary>
    IDisposable AfficherAttente(string message);
    void OuvrirAPropos();
    /// <summary>Demande la clé d'activation, ou une demande de licence, ou la révocation. <c>null</c> = abandon.</summary>
    (string? Cle, bool Demande, bool Revocation)? SaisirCleActivation();
    /// <summary>Formulaire de demande de licence : titulaire, email, téléphone, dongle. <c>null</c> = abandon.</summary>
    (string Titulaire, string Email, string Telephone, string Dongle)? SaisirDemandeLicence();
    /// <summary>Aperçu d'import FFC.</summary>
    bool ImporterFfc(int courseId, FfcImportApercu apercu, IEnumerable<string> categories, IEnumerable<string> series);
    /// <summary>Éditeur d'engagement manuel.</summary>
    bool EditerEngagementManuel(int courseId, Engagement? existing, int dossardDefaut, IEnumerable<string> clubs,
        IEnumerable<string> categories, IEnumerable<string> series, Func<Task>? apresEnregistrement = null);
    /// <summary>Engagement par licence.</summary>
    bool EngagerParLicence(int courseId, int dossardDefaut);
    /// <summary>
    /// A null id creates a new race; otherwise the race with that id is edited.
    /// </summary>
    Task<bool> EditerCourseAsync(int? courseId);
    Task GererGrillesAsync();
    bool EditerGrilleLocale(GrilleDePrixFfc grille);
    /// <summary>
    /// onChange is invoked when the price changes, so the caller can refresh its list.
    /// </summary>
    bool EditerPrixLocal(PrixFederation prix, int grilleId, int placeDepart = 1, int? placesRestantes = null,
        Action? onChange = null);
    Task GererTranspondeursAsync();
    /// <summary>
    /// numerosExistants holds numbers already in use, so the editor can check for duplicates.
    /// </summary>
    bool EditerTranspondeur(Transpondeur transpondeur, int numeroRapideDepart, IEnumerable<string> numerosExistants,
        Action? onChange = null);
    /// <summary>Sélecteur d'image. <c>null</c> si annulé.</summary>
    string? ChoisirImage();
    /// <summary>Sélecteur de fichier tableur. <c>null</c> si annulé.</summary>
    string? ChoisirFichierExcel();
    /// <summary>Sélecteur de dossier. <c>null</c> si annulé.</summary>
    /// <param name="dossierInitial">Dossier proposé à l'ouverture.</param>
    string? ChoisirDossier(string titre, string? dossierInitial = null);
    /// <summary>Importe un fichier d'une ancienne version.</summary>
    void ImporterAncienneVersion();

    /// <summary>Recharge la page d'accueil.</summary>
    Task AfficherAccueilAsync();

    /// <summary>Affiche l'astuce d'import.</summary>
    void AfficherAstuceImport();
}

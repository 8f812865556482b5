/*
 * Maps interface label keys to display text in French, English or German, for WPF bindings that
 * read labels through the indexer. The static Tables dictionary is fixed at type load and shared
 * by every instance, while each instance holds its own current language code in _langue, which
 * changes only through Definir. Definir first updates that code and then raises the indexer
 * notification, so bound controls re-read each label from the newly selected table. Instance is
 * declared before Tables, and C# runs static initializers in textual order, so the constructor
 * runs while Tables is still null and must not read from it.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DrareTo.App.Hosting;

/// <summary>
/// Single table of interface labels for the three languages, with change notification so bindings
/// re-read every key when the language switches.
/// </summary>
public sealed class Traductions : ObservableObject
{
    /// <summary>
    /// One shared instance so all bindings see the same current language; the constructor is
    /// implicit and public, so other instances can still be created and would not follow this one.
    /// </summary>
    public static Traductions Instance { get; } = new Traductions();

    /// <summary>
    /// Starts in French, which is also the fallback table used by the indexer.
    /// </summary>
    private string _langue = "fr";

    /// <summary>
    /// Lookup order is current language, then French, then the key itself, so a missing label shows
    /// its key rather than failing. For example, a key absent from "en" but present in "fr" shows
    /// the French text; a key absent everywhere shows as typed.
    /// </summary>
    public string this[string cle] =>
        Tables.TryGetValue(_langue, out var table) && table.TryGetValue(cle, out string? v)
            ? v
            : (Tables["fr"].TryGetValue(cle, out string? fr) ? fr : cle);

    /// <summary>
    /// Only "fr", "en" and "de" are accepted, and codes are compared case-sensitively, so "EN" is
    /// ignored.
    /// </summary>
    public void Definir(string code)
    {
        // An unknown code leaves the current language untouched and raises no notification.
        if (!Tables.ContainsKey(code)) return;
        // The field is set directly rather than through SetProperty, so no equality check is made:
        // calling Definir("fr") while already in French still raises the notification and
        // refreshes all labels. The assignment must come before OnPropertyChanged, since bindings
        // re-read the indexer during the notification and would otherwise get the old language.
        // For example, after Definir("de"), this["BtnManuel"] returns "Handbuch" and
        // this["GrpMaj"] returns "Updates".
        _langue = code;
        // "Item[]" is the property name WPF listens to for indexer bindings; raising it refreshes
        // every label bound through this[...] at once.
        OnPropertyChanged("Item[]");
    }

    // Libellés des onglets, regroupements et boutons, par langue (`fr`, `en`, `de`).
    private static readonly Dictionary<string, Dictionary<string, string>> Tables = new()
    {
        ["fr"] = new()
        {
            ["TabAccueil"] = "Accueil", ["TabEngagements"] = "Engagements", ["TabDepart"] = "Départ",
            ["TabArrivee"] = "Arrivée", ["TabImpressions"] = "Impressions", ["TabDivers"] = "Divers",
            ["GrpCourse"] = "Course", ["GrpDonnees"] = "Données", ["GrpQuitter"] = "Quitter",
            ["GrpEngagements"] = "Engagements", ["GrpEmargement"] = "Émargement", ["GrpTranspondeurs"] = "Transpondeurs",
            ["GrpPartants"] = "Partants", ["GrpDecalages"] = "Décalages",
            ["GrpCycloCross"] = "Cyclo-Cross", ["GrpClm"] = "Contre-la-montre",
            ["GrpSaisie"] = "Saisie", ["GrpResultats"] = "Résultats", ["GrpCommunique"] = "Communiqué",
            ["GrpAnnulation"] = "Annulation", ["GrpImpressions"] = "Impressions", ["GrpParametres"] = "Paramètres",
            ["GrpLanguage"] = "Langue", ["GrpMenu"] = "Menu", ["GrpLicence"] = "Licence",
            ["GrpMaj"] = "Mises à jour", ["GrpApropos"] = "À propos", ["GrpAide"] = "Aide",
            ["BtnOuvrirCourse"] = "Ouvrir course", ["BtnFermerCourse"] = "Fermer course",
            ["BtnParamImp"] = "Param. imp.", ["BtnMajDonnees"] = "Mise à jour des données",
            ["BtnImportAncien"] = "Import ancienne version", ["BtnQuitter"] = "Quitter",
            ["BtnEngagements"] = "Engagements", ["BtnListeEngages"] = "Liste des engagés",
            ["BtnEmargement"] = "Émargement", ["BtnEmargementVierge"] = "Émargement vierge",
            ["BtnTranspondeurs"] = "Transpondeurs", ["BtnPartants"] = "Gestion des partants",
            ["BtnDecalages"] = "Décalages & distances",
            ["BtnGrilleDepart"] = "Grille de départ", ["BtnImportRankingCx"] = "Import des ranking CX Aura",
            ["BtnHeuresDepart"] = "Heures de départ",
            ["BtnSaisieArrivee"] = "Saisie arrivée", ["BtnClassements"] = "Classements",
            ["BtnCommunique"] = "Communiqué", ["BtnFaitsCourse"] = "Faits de course",
            ["BtnSuppressionClassement"] = "Suppression classement", ["BtnClassement"] = "Classement",
            ["BtnDossierOfficiel"] = "Dossier officiel", ["BtnDossierSecurite"] = "Dossier sécurité", ["BtnDroits"] = "Droits d'engagement",
            ["BtnTransfertAura"] = "Transfert AURA", ["BtnTransfertSud"] = "Transfert Reg. Sud",
            ["BtnParametres"] = "Paramètres", ["BtnMenuON"] = "Menu (O/N)",
            ["BtnInstallerLicence"] = "Activer la licence", ["BtnDemanderLicence"] = "Demander une licence",
            ["BtnRechercherMaj"] = "Rechercher MAJ", ["BtnApropos"] = "À propos", ["BtnManuel"] = "Manuel utilisateur",
            ["BtnActiverLogiciel"] = "Activer le logiciel", ["BtnAstuceImport"] = "Astuce import",
        },
        ["en"] = new()
        {
            ["TabAccueil"] = "Home", ["TabEngagements"] = "Entries", ["TabDepart"] = "Start",
            ["TabArrivee"] = "Finish", ["TabImpressions"] = "Printing", ["TabDivers"] = "Misc.",
            ["GrpCourse"] = "Race", ["GrpDonnees"] = "Data", ["GrpQuitter"] = "Exit",
            ["GrpEngagements"] = "Entries", ["GrpEmargement"] = "Sign-in", ["GrpTranspondeurs"] = "Transponders",
            ["GrpPartants"] = "Starters", ["GrpDecalages"] = "Offsets",
            ["GrpCycloCross"] = "Cyclo-cross", ["GrpClm"] = "Time trial",
            ["GrpSaisie"] = "Entry", ["GrpResultats"] = "Results", ["GrpCommunique"] = "Statement",
            ["GrpAnnulation"] = "Cancellation", ["GrpImpressions"] = "Printing", ["GrpParametres"] = "Settings",
            ["GrpLanguage"] = "Language", ["GrpMenu"] = "Menu", ["GrpLicence"] = "Licence",
            ["GrpMaj"] = "Updates", ["GrpApropos"] = "About", ["GrpAide"] = "Help",
            ["BtnOuvrirCourse"] = "Open race", ["BtnFermerCourse"] = "Close race",
            ["BtnParamImp"] = "Print setup", ["BtnMajDonnees"] = "Update data",
            ["BtnImportAncien"] = "Import previous version", ["BtnQuitter"] = "Exit",
            ["BtnEngagements"] = "Entries", ["BtnListeEngages"] = "Entry list",
            ["BtnEmargement"] = "Sign-in sheet", ["BtnEmargementVierge"] = "Blank sign-in",
            ["BtnTranspondeurs"] = "Transponders", ["BtnPartants"] = "Manage starters",
            ["BtnDecalages"] = "Offsets & distances",
            ["BtnGrilleDepart"] = "Start grid", ["BtnImportRankingCx"] = "AURA CX ranking import",
            ["BtnHeuresDepart"] = "Start times",
            ["BtnSaisieArrivee"] = "Finish entry", ["BtnClassements"] = "Results",
            ["BtnCommunique"] = "Statement", ["BtnFaitsCourse"] = "Race incidents",
            ["BtnSuppressionClassement"] = "Delete results", ["BtnClassement"] = "Results",
            ["BtnDossierOfficiel"] = "Official file", ["BtnDossierSecurite"] = "Safety file", ["BtnDroits"] = "Entry fees",
            ["BtnTransfertAura"] = "AURA transfer", ["BtnTransfertSud"] = "Région Sud transfer",
            ["BtnParametres"] = "Settings", ["BtnMenuON"] = "Menu (Y/N)",
            ["BtnInstallerLicence"] = "Activate licence", ["BtnDemanderLicence"] = "Request a licence",
            ["BtnRechercherMaj"] = "Check updates", ["BtnApropos"] = "About", ["BtnManuel"] = "User manual",
            ["BtnActiverLogiciel"] = "Activate software", ["BtnAstuceImport"] = "Import tip",
        },
        ["de"] = new()
        {
            ["TabAccueil"] = "Start", ["TabEngagements"] = "Meldungen", ["TabDepart"] = "Start",
            ["TabArrivee"] = "Ziel", ["TabImpressions"] = "Drucken", ["TabDivers"] = "Sonstiges",
            ["GrpCourse"] = "Rennen", ["GrpDonnees"] = "Daten", ["GrpQuitter"] = "Beenden",
            ["GrpEngagements"] = "Meldungen", ["GrpEmargement"] = "Unterschrift", ["GrpTranspondeurs"] = "Transponder",
            ["GrpPartants"] = "Starter", ["GrpDecalages"] = "Zeitversatz",
            ["GrpCycloCross"] = "Cyclocross", ["GrpClm"] = "Einzelzeitfahren",
            ["GrpSaisie"] = "Eingabe", ["GrpResultats"] = "Ergebnisse", ["GrpCommunique"] = "Mitteilung",
            ["GrpAnnulation"] = "Löschung", ["GrpImpressions"] = "Drucken", ["GrpParametres"] = "Einstellungen",
            ["GrpLanguage"] = "Sprache", ["GrpMenu"] = "Menü", ["GrpLicence"] = "Lizenz",
            ["GrpMaj"] = "Updates", ["GrpApropos"] = "Info", ["GrpAide"] = "Hilfe",
            ["BtnOuvrirCourse"] = "Rennen öffnen", ["BtnFermerCourse"] = "Rennen schließen",
            ["BtnParamImp"] = "Druckeinstellungen", ["BtnMajDonnees"] = "Daten aktualisieren",
            ["BtnImportAncien"] = "Import Vorversion", ["BtnQuitter"] = "Beenden",
            ["BtnEngagements"] = "Meldungen", ["BtnListeEngages"] = "Meldeliste",
            ["BtnEmargement"] = "Unterschriftenliste", ["BtnEmargementVierge"] = "Leere Liste",
            ["BtnTranspondeurs"] = "Transponder", ["BtnPartants"] = "Starter verwalten",
            ["BtnDecalages"] = "Versatz & Distanzen",
            ["BtnGrilleDepart"] = "Startaufstellung", ["BtnImportRankingCx"] = "AURA-CX-Ranking-Import",
            ["BtnHeuresDepart"] = "Startzeiten",
            ["BtnSaisieArrivee"] = "Zieleingabe", ["BtnClassements"] = "Ergebnisse",
            ["BtnCommunique"] = "Mitteilung", ["BtnFaitsCourse"] = "Rennvorfälle",
            ["BtnSuppressionClassement"] = "Ergebnisse löschen", ["BtnClassement"] = "Ergebnis",
            ["BtnDossierOfficiel"] = "Offizielle Akte", ["BtnDossierSecurite"] = "Sicherheitsakte", ["BtnDroits"] = "Meldegebühren",
            ["BtnTransfertAura"] = "AURA-Übertragung", ["BtnTransfertSud"] = "Région-Sud-Übertragung",
            ["BtnParametres"] = "Einstellungen", ["BtnMenuON"] = "Menü (J/N)",
            ["BtnInstallerLicence"] = "Lizenz aktivieren", ["BtnDemanderLicence"] = "Lizenz anfragen",
            ["BtnRechercherMaj"] = "Updates suchen", ["BtnApropos"] = "Info", ["BtnManuel"] = "Handbuch",
            ["BtnActiverLogiciel"] = "Software aktivieren", ["BtnAstuceImport"] = "Import-Tipp",
        },
    };
}

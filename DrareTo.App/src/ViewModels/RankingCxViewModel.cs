/*
 * Lets the user pick one Excel ranking file per CX category, preview its parsed entries and
 * alerts, then publish or empty rankings on the server through IRankingCxImport. One row per file
 * in RankingCx.Fichiers fills Lignes and is also grouped into Hommes, Femmes and Uci for the view.
 * Choisir parses a chosen file into the row, Retirer clears it, PublierAsync sends every row
 * flagged APublier one after another, and ViderAsync empties one category. Occupe disables all
 * four commands while a server call runs, and Selection decides which row fills Apercu and
 * Alertes.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using DrareTo.Application.Depart;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Import des classements CX Aura (UCI, Hommes, Femmes) : lecture des
/// fichiers Excel et publication sur le serveur.
/// </summary>
public partial class RankingCxViewModel : ObservableObject
{
    /// <summary>
    /// Parses the chosen files and does every server read, write and empty for this view model.
    /// </summary>
    private readonly IRankingCxImport _import;

    public RankingCxViewModel(IRankingCxImport import)
    {
        _import = import;
        // Rows keep the order of RankingCx.Fichiers.
        foreach (var fichier in RankingCx.Fichiers)
            Lignes.Add(new LigneRankingCx(fichier));

        // The groups hold the same row instances as Lignes, so a change to a row shows in both
        // places. Matching is ordinal and case-sensitive, and a non-UCI row whose label starts
        // with neither word appears only in Lignes.
        Hommes = Lignes.Where(l => !l.Fichier.EstUci && l.Fichier.Libelle.StartsWith("Hommes", StringComparison.Ordinal)).ToList();
        Femmes = Lignes.Where(l => !l.Fichier.EstUci && l.Fichier.Libelle.StartsWith("Femmes", StringComparison.Ordinal)).ToList();
        Uci = Lignes.Where(l => l.Fichier.EstUci).ToList();
    }

    public ObservableCollection<LigneRankingCx> Lignes { get; } = new();

    public IReadOnlyList<LigneRankingCx> Hommes { get; }
    public IReadOnlyList<LigneRankingCx> Femmes { get; }
    public IReadOnlyList<LigneRankingCx> Uci { get; }

    /// <summary>Aperçu de la catégorie dont le bouton est cliqué.</summary>
    public ObservableCollection<EntreeRankingCx> Apercu { get; } = new();

    /// <summary>
    /// Changing the selection refreshes the preview title and re-evaluates whether Retirer is
    /// enabled.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TitreApercu))]
    [NotifyCanExecuteChangedFor(nameof(RetirerCommand))]
    private LigneRankingCx? _selection;

    [ObservableProperty]
    private string _alertes = string.Empty;

    /// <summary>
    /// True while a server call runs; each change re-evaluates all four commands so none can start
    /// during another.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(PublierCommand))]
    [NotifyCanExecuteChangedFor(nameof(ChoisirCommand))]
    [NotifyCanExecuteChangedFor(nameof(RetirerCommand))]
    [NotifyCanExecuteChangedFor(nameof(ViderCommand))]
    private bool _occupe;

    [ObservableProperty]
    private string _message = "Cliquez sur le bouton de chaque catégorie à mettre à jour, puis « Publier sur le serveur ».";

    /// <summary>
    /// The local file name is added in parentheses only when NomLocal is not empty.
    /// </summary>
    public string TitreApercu => Selection is { } s
        ? "Aperçu — " + s.Fichier.Libelle + (s.NomLocal.Length > 0 ? " (" + s.NomLocal + ")" : string.Empty)
        : "Aperçu — cliquez sur un bouton pour choisir un fichier";

    /// <summary>
    /// Moves the highlight flag from the old row to the new one, then rebuilds the preview; a null
    /// selection just empties it.
    /// </summary>
    partial void OnSelectionChanged(LigneRankingCx? oldValue, LigneRankingCx? newValue)
    {
        if (oldValue is not null) oldValue.EstSelectionnee = false;
        if (newValue is not null) newValue.EstSelectionnee = true;
        AfficherApercu(newValue);
    }

    /// <summary>Lit l'état du serveur pour chaque catégorie, en parallèle.</summary>
    public async Task ChargerServeurAsync()
    {
        // All rows are queried at once; each failure is caught inside its own lambda, so one bad
        // category cannot fault WhenAll or leave the other rows unlabelled.
        await Task.WhenAll(Lignes.Select(async ligne =>
        {
            try
            {
                var publie = await _import.LirePublieAsync(ligne.Fichier);
                if (publie is null)
                {
                    ligne.SurServeur = "Sur le serveur : aucun ranking";
                    ligne.DernierImport = string.Empty;
                }
                else
                {
                    MarquerPublie(ligne, publie.Coureurs, publie.DeposeLe);
                }
            }
            catch (Exception ex)
            {
                // An InvalidDataException means the server answered with content that could not be
                // read; any other exception is reported as the server being unreachable.
                ligne.SurServeur = ex is InvalidDataException
                    ? "Sur le serveur : fichier illisible"
                    : "Sur le serveur : injoignable";
                ligne.DernierImport = string.Empty;
            }
        }));
    }

    /// <summary>
    /// Met à jour les libellés liés au serveur d'une catégorie : nombre
    /// de coureurs en ligne et date du dernier dépôt.
    /// </summary>
    private static void MarquerPublie(LigneRankingCx ligne, int coureurs, DateTimeOffset? le)
    {
        ligne.SurServeur = LibelleServeur(coureurs);
        // The deposit time is converted to local time; with no date the label says the date is
        // unknown.
        ligne.DernierImport = le is { } date
            ? "Dernier import : " + date.ToLocalTime().ToString("dd/MM/yyyy 'à' HH:mm", CultureInfo.CurrentCulture)
            : "Dernier import : date inconnue";
    }

    /// <summary>
    /// Example: 0 gives "ranking vide", 1 gives "1 coureur", 3 gives "3 coureurs".
    /// </summary>
    private static string LibelleServeur(int coureurs)
        => coureurs == 0
            ? "Sur le serveur : ranking vide"
            : $"Sur le serveur : {coureurs} coureur{(coureurs > 1 ? "s" : string.Empty)}";

    [RelayCommand(CanExecute = nameof(PeutVider))]
    private async Task ViderAsync(LigneRankingCx? ligne)
    {
        // The row comes from the command parameter, so a missing parameter does nothing.
        if (ligne is null) return;

        var confirmation = MessageBox.Show(
            $"Vider le ranking « {ligne.Fichier.Libelle} » sur le serveur ?" +
            $"{Environment.NewLine}{Environment.NewLine}" +
            "Toutes les installations construiront la grille de cette catégorie " +
            "par tirage au sort, jusqu'à la prochaine publication.",
            "Import des ranking CX Aura", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (confirmation != MessageBoxResult.Yes) return;

        // Only checks that some network interface is up, not that the server can be reached; a
        // server failure still lands in the catch below.
        if (!NetworkInterface.GetIsNetworkAvailable())
        {
            Message = "Pas de connexion réseau : connectez-vous à Internet avant de vider un ranking.";
            return;
        }

        Occupe = true;
        try
        {
            Message = "Vidage de " + ligne.Fichier.NomFichier + "…";
            await _import.ViderAsync(ligne.Fichier);
            // After a successful empty, the row shows an empty ranking dated now, without
            // reloading it from the server.
            MarquerPublie(ligne, 0, DateTimeOffset.Now);
            Message = ligne.Fichier.Libelle + " : ranking vidé sur le serveur.";
        }
        catch (Exception ex)
        {
            Message = ligne.Fichier.Libelle + " : échec du vidage — " + ex.Message;
        }
        finally
        {
            // Runs even when the call throws, so the commands never stay disabled.
            Occupe = false;
        }
    }

    private bool PeutVider(LigneRankingCx? ligne) => !Occupe;

    private void AfficherApercu(LigneRankingCx? ligne)
    {
        // Everything is cleared first so nothing from the previous row remains, including when the
        // new row has no analysis.
        Apercu.Clear();
        Alertes = string.Empty;
        // Raised here as well because the row's file name can change while Selection stays the
        // same.
        OnPropertyChanged(nameof(TitreApercu));
        if (ligne is null) return;

        // A parsed file shows its entries and one alert per line; a row in error without an
        // analysis shows its error text instead.
        if (ligne.Analyse is { } analyse)
        {
            foreach (var entree in analyse.Entrees) Apercu.Add(entree);
            Alertes = string.Join(Environment.NewLine, analyse.Alertes);
        }
        else if (ligne.Statut == StatutRankingCx.Erreur)
        {
            Alertes = ligne.Etat;
        }
    }

    [RelayCommand(CanExecute = nameof(PeutChoisir))]
    private void Choisir(LigneRankingCx? ligne)
    {
        if (ligne is null) return;
        // The row is selected before the dialog opens, so its preview is shown even if the user
        // cancels.
        Selection = ligne;

        var dialogue = new OpenFileDialog
        {
            Title = "Ranking — " + ligne.Fichier.Libelle,
            Filter = "Classeur Excel (*.xlsx;*.xlsm)|*.xlsx;*.xlsm",
        };
        // Opens in the folder of the file chosen earlier for this row.
        if (!string.IsNullOrEmpty(ligne.CheminLocal))
            dialogue.InitialDirectory = Path.GetDirectoryName(ligne.CheminLocal);
        if (dialogue.ShowDialog() != true) return;

        // The path is stored before parsing, so the row keeps it even when parsing throws.
        ligne.CheminLocal = dialogue.FileName;
        try
        {
            var analyse = _import.Analyser(dialogue.FileName);
            ligne.Analyse = analyse;
            var nombre = analyse.Entrees.Count.ToString(CultureInfo.CurrentCulture);
            // Any alert puts the row in Erreur, but its analysis is kept so the entries and alerts
            // can still be previewed.
            ligne.Statut = analyse.Alertes.Count > 0 ? StatutRankingCx.Erreur : StatutRankingCx.Pret;
            ligne.Etat = analyse.Alertes.Count > 0 ? nombre + " coureurs — voir remarques" : nombre + " coureurs — prêt";
            Message = $"{ligne.Fichier.Libelle} : {nombre} coureur(s) lu(s) dans {ligne.NomLocal}.";
        }
        catch (Exception ex)
        {
            // An unreadable file leaves the row with no analysis, and its error text becomes the
            // preview's alert.
            ligne.Analyse = null;
            ligne.Statut = StatutRankingCx.Erreur;
            ligne.Etat = "Illisible : " + ex.Message;
            Message = ligne.Fichier.Libelle + " : " + ex.Message;
        }

        AfficherApercu(ligne);
        // Choosing or removing a file changes whether any row can be published or removed, and
        // Occupe did not change, so the commands have to be told directly.
        PublierCommand.NotifyCanExecuteChanged();
        RetirerCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(PeutRetirer))]
    private void Retirer()
    {
        // Works on the current selection rather than on a command parameter.
        if (Selection is not { } ligne) return;
        ligne.CheminLocal = string.Empty;
        ligne.Analyse = null;
        ligne.Statut = StatutRankingCx.AChoisir;
        ligne.Etat = "Cliquer pour choisir le fichier";
        AfficherApercu(ligne);
        PublierCommand.NotifyCanExecuteChanged();
    }

    private bool PeutChoisir(LigneRankingCx? ligne) => !Occupe;
    /// <summary>
    /// Enabled only when idle, with a selected row that has moved past the AChoisir state.
    /// </summary>
    private bool PeutRetirer() => !Occupe && Selection is not null and var l
        && l.Statut != StatutRankingCx.AChoisir;
    private bool PeutPublier() => !Occupe && Lignes.Any(l => l.APublier);

    [RelayCommand(CanExecute = nameof(PeutPublier))]
    private async Task PublierAsync()
    {
        // Taken as a fixed list so the confirmation, the send loop and the final count all use the
        // same rows.
        var aPublier = Lignes.Where(l => l.APublier).ToList();
        if (aPublier.Count == 0)
        {
            Message = "Aucun ranking prêt à publier.";
            return;
        }

        var liste = string.Join(Environment.NewLine,
            aPublier.Select(l => $"  • {l.Fichier.Libelle} — {l.Analyse!.Entrees.Count} coureur(s) → {l.Fichier.NomFichier}"));
        var confirmation = MessageBox.Show(
            $"Publier {aPublier.Count} ranking(s) sur le serveur ?" +
            $"{Environment.NewLine}{Environment.NewLine}{liste}{Environment.NewLine}{Environment.NewLine}" +
            "Les fichiers actuels seront remplacés : toutes les installations " +
            "construiront leurs grilles avec ces classements.",
            "Import des ranking CX Aura", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (confirmation != MessageBoxResult.Yes) return;

        // Checked after confirmation, as in ViderAsync.
        if (!NetworkInterface.GetIsNetworkAvailable())
        {
            Message = "Pas de connexion réseau : connectez-vous à Internet avant de publier.";
            return;
        }

        Occupe = true;
        var reussis = 0;
        try
        {
            // Files are sent one at a time; a failure is written on that row's label and the loop
            // moves on to the next row.
            foreach (var ligne in aPublier)
            {
                ligne.Etat = "Envoi en cours…";
                Message = "Envoi de " + ligne.Fichier.NomFichier + "…";
                try
                {
                    await _import.PublierAsync(ligne.Fichier, ligne.Analyse!.Entrees);
                    // Status, label and server info change only after the send succeeds, so a
                    // failed row keeps its earlier status.
                    ligne.Statut = StatutRankingCx.Publie;
                    ligne.Etat = $"{ligne.Analyse!.Entrees.Count} coureurs — publié à {DateTime.Now:HH:mm}";
                    MarquerPublie(ligne, ligne.Analyse!.Entrees.Count, DateTimeOffset.Now);
                    reussis++;
                }
                catch (Exception ex)
                {
                    ligne.Etat = "Échec de l'envoi : " + ex.Message;
                }
            }
        }
        finally
        {
            Occupe = false;
        }

        // The selected row may have just been published, so its preview is rebuilt.
        AfficherApercu(Selection);
        // Example: with 3 rows to publish and 2 sent, the message reads "2 ranking(s) publié(s)
        // sur 3 — voir les boutons en échec."
        Message = reussis == aPublier.Count
            ? $"{reussis} ranking(s) publié(s) sur le serveur."
            : $"{reussis} ranking(s) publié(s) sur {aPublier.Count} — voir les boutons en échec.";
    }
}

using System.Windows;
using DrareTo.App.Hosting;

namespace DrareTo.App;

/// <summary>
/// Journal des trames du décodeur — outil de diagnostic : un <c>ListBox</c> lié à
/// <see cref="DecoderTraceLog"/>, avec scroll automatique et copie du contenu
/// dans le presse-papiers (heure, sens, type et détails de chaque trame).
/// </summary>
public partial class JournalDecodeurWindow : Window
{
    private readonly DecoderTraceLog _log;

    /// <param name="log">Journal des trames du décodeur.</param>
    public JournalDecodeurWindow(DecoderTraceLog log)
    {
        InitializeComponent();
        _log = log;
        DataContext = log;
        // La collection peut survivre à la fenêtre : l'abonnement est retiré
        // à la fermeture.
        _log.Lignes.CollectionChanged += OnLignesChanged;
        // Unsubscribing on close keeps the log from holding this closed window alive.
        Closed += (_, _) => _log.Lignes.CollectionChanged -= OnLignesChanged;
    }

    private void OnLignesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Seul l'ajout d'une trame (insérée en tête) fait défiler la liste.
        if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add) return;
        // An unchecked or indeterminate box both leave the scroll position alone.
        if (ChkAutoScroll.IsChecked != true) return;
        // Guards the index in case the collection was emptied before this handler ran.
        if (_log.Lignes.Count == 0) return;
        // The newest frame sits at index 0, so scrolling to it shows the top of the list.
        ListeTraces.ScrollIntoView(_log.Lignes[0]);
    }

    /// <summary>Efface les lignes affichées.</summary>
    private void Effacer_Click(object sender, RoutedEventArgs e) => _log.Effacer();

    /// <summary>Copie le journal dans le presse-papiers, une trame par ligne, au format colonne.</summary>
    private void Copier_Click(object sender, RoutedEventArgs e)
    {
        // An empty log leaves the clipboard untouched.
        if (_log.Lignes.Count == 0) return;
        var sb = new System.Text.StringBuilder();
        // Columns are tab-separated so the text pastes into a spreadsheet. The order matches the
        // list, newest first.
        foreach (var ligne in _log.Lignes)
            sb.Append(ligne.HeureTexte).Append('\t').Append(ligne.SensTexte).Append('\t')
              .Append(ligne.Libelle).Append('\t').AppendLine(ligne.Details);
        // The clipboard can be held by another process. In that case the copy is dropped silently
        // and the user gets no message.
        try { Clipboard.SetText(sb.ToString()); }
        catch (System.Runtime.InteropServices.ExternalException) { /* presse-papiers verrouillé : copie ratée, pas de crash */ }
    }
}

/*
 * Rich-text editor for the communiqué. The constructor fills the font, size and colour pickers. On
 * load, the stored content goes into the editor, as RTF when possible and otherwise as plain text.
 * Each picker change is applied to the current editor selection. Validate and print both first
 * copy the editor back into the view model as RTF plus trimmed plain text. Validate then saves and
 * closes; print runs the print command and leaves the window open.
 */
namespace DrareTo.App;

using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DrareTo.App.ViewModels;

/// <summary>
/// Éditeur riche du communiqué : choix police / taille / couleur. Le contenu
/// est stocké en RTF dans <see cref="CommuniqueViewModel.Communique"/>.
/// </summary>
public partial class CommuniqueWindow : Window
{
    /// <summary>
    /// OnCouleurChanged looks up this array by ComboCouleur.SelectedIndex, so its order must match
    /// the names list built from it.
    /// </summary>
    private static readonly (string Nom, Color Couleur)[] Couleurs =
    [
        ("Noir", Colors.Black),
        ("Rouge", Colors.Red),
        ("Bleu", Colors.Blue),
        ("Vert", Color.FromRgb(14, 90, 43)),
        ("Orange", Colors.DarkOrange),
        ("Gris", Colors.Gray)
    ];

    private readonly CommuniqueViewModel _viewModel;

    public CommuniqueWindow(CommuniqueViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;

        ComboPolice.ItemsSource = Fonts.SystemFontFamilies
            .Select(f => f.Source).OrderBy(s => s).ToList();
        // The items are ints, which is why OnTailleChanged matches on int before applying the
        // size.
        ComboTaille.ItemsSource = new[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 36 };
        ComboCouleur.ItemsSource = Couleurs.Select(c => c.Nom).ToList();

        Loaded += (_, _) =>
        {
            ChargerContenu(_viewModel.Communique);
            Editeur.Focus();
        };
    }

    private void OnPoliceChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ComboPolice.SelectedItem is string police)
        {
            Editeur.Selection.ApplyPropertyValue(
                TextElement.FontFamilyProperty, new FontFamily(police));
        }
    }

    private void OnTailleChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ComboTaille.SelectedItem is int taille)
        {
            // FontSizeProperty holds a double, so the int from the list is cast first.
            Editeur.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, (double)taille);
        }
    }

    private void OnCouleurChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ComboCouleur.SelectedIndex >= 0)
        {
            Editeur.Selection.ApplyPropertyValue(
                TextElement.ForegroundProperty, new SolidColorBrush(Couleurs[ComboCouleur.SelectedIndex].Couleur));
        }
    }

    private async void OnValider(object sender, RoutedEventArgs e)
    {
        // Done before saving so the view model holds what is currently in the editor, not the
        // content loaded at opening.
        PousserVersVm();
        await _viewModel.EnregistrerAsync();
        Close();
    }

    private async void OnImprimer(object sender, RoutedEventArgs e)
    {
        PousserVersVm();
        await _viewModel.ImprimerCommand.ExecuteAsync(null);
    }

    /// <summary>RTF de l'éditeur → ViewModel + copie en texte plain.</summary>
    private void PousserVersVm()
    {
        TextRange range = new(Editeur.Document.ContentStart, Editeur.Document.ContentEnd);
        _viewModel.CommuniquePlain = range.Text.Trim();
        using MemoryStream flux = new();
        range.Save(flux, DataFormats.Rtf);
        // The RTF bytes are decoded as UTF-8 here, and ChargerContenu encodes them back the same
        // way when reloading.
        _viewModel.Communique = Encoding.UTF8.GetString(flux.ToArray());
    }

    private void ChargerContenu(string contenu)
    {
        // Cleared first, so empty or whitespace content leaves a blank document.
        Editeur.Document.Blocks.Clear();
        if (string.IsNullOrWhiteSpace(contenu))
        {
            return;
        }
        TextRange range = new(Editeur.Document.ContentStart, Editeur.Document.ContentEnd);
        // Only text that begins with "{\rtf" after leading whitespace is tried as RTF. Anything
        // else goes straight to the plain-text branch.
        if (contenu.TrimStart().StartsWith("{\\rtf", StringComparison.Ordinal))
        {
            try
            {
                using MemoryStream flux = new(Encoding.UTF8.GetBytes(contenu));
                range.Load(flux, DataFormats.Rtf);
                return;
            }
            catch
            {
                // RTF corrompu : repli texte plain.
            }
        }
        // Reached for non-RTF text and for RTF that failed to load. The whole string becomes one
        // paragraph, so "Départ 14h" shows as typed.
        Editeur.Document.Blocks.Add(new Paragraph(new Run(contenu)));
    }
}

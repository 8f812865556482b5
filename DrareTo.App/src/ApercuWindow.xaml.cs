using System.ComponentModel;
using System.IO;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrareTo.Application.Reporting;
using Button = System.Windows.Controls.Button;
using Image = System.Windows.Controls.Image;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using PrintDialog = System.Windows.Controls.PrintDialog;
using ScrollViewer = System.Windows.Controls.ScrollViewer;

namespace DrareTo.App;

/// <summary>Fenêtre d'aperçu des documents PDF : affiche les pages rendues en images,
/// avec Imprimer / Exporter. Données + rendu tout en <c>DrareTo.Application</c>.</summary>
public partial class ApercuWindow : Window, INotifyPropertyChanged
{
    private const double LargeurBase = 680; // largeur d'une page à 100 %

    private readonly byte[] _pdf;          // octets d'origine, pour « Exporter »
    private readonly string _nomFichier;
    private readonly List<BitmapImage> _pages; // une image par page

    public ApercuWindow(string titre, DocumentApercu document, string nomFichier)
    {
        InitializeComponent();
        Title = $"Aperçu — {titre}";
        _pdf = document.Pdf;
        _nomFichier = nomFichier;
        _pages = document.PagesPng.Select(ToBitmap).ToList();
        PagesHost.ItemsSource = _pages;
    }

    /// <summary>Largeur d'une page, pilotée par les boutons de zoom et Ctrl + molette :
    /// les pages s'empilent dans le <see cref="ScrollViewer"/> de la fenêtre.</summary>
    public double PageWidth
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ZoomPourcent));
        }
    } = LargeurBase;

    /// <summary>
    /// For example, a width of 816 gives 816 / 680 × 100 = 120 %.
    /// </summary>
    public string ZoomPourcent => $"{Math.Round(PageWidth / LargeurBase * 100)} %";

    private void OnZoomPlus(object sender, RoutedEventArgs e) => Zoom(1.2);

    private void OnZoomMoins(object sender, RoutedEventArgs e) => Zoom(1 / 1.2);

    /// <summary>Ctrl + molette = zoom, molette seule = défilement natif du
    /// <see cref="ScrollViewer"/>.</summary>
    private void OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Without Ctrl the event is left unhandled, so the ScrollViewer still scrolls normally.
        if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
        {
            return;
        }
        Zoom(e.Delta > 0 ? 1.2 : 1 / 1.2);
        // Marking the event handled stops the preview wheel event from also scrolling the view.
        e.Handled = true;
    }

    private void Zoom(double facteur)
    {
        // Clamping at 200 and 2400 keeps the width between about 29 % and 353 % of the 680 base
        // width; each step multiplies or divides by 1.2.
        PageWidth = Math.Clamp(PageWidth * facteur, 200, 2400);
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? nom = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nom));

    /// <summary>Décompresse le PNG de page en <see cref="BitmapImage"/> figé, utilisable
    /// par l'affichage et par l'impression.</summary>
    private static BitmapImage ToBitmap(byte[] png)
    {
        var image = new BitmapImage();
        using (var m = new MemoryStream(png))
        {
            image.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the MemoryStream can be disposed
            // right after.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = m;
            image.EndInit();
        }
        // Freezing makes the image read-only and usable on other threads, such as the print path.
        image.Freeze();
        return image;
    }

    /// <summary>Impression via la boîte d'impression (plage de pages : toutes ou
    /// intervalle). Le papier est choisi dans la boîte d'impression ; l'image est
    /// ajustée dans la zone imprimable, avec correspondance d'orientation.</summary>
    private void OnImprimer(object sender, RoutedEventArgs e)
    {
        // MaxPage is capped at the page count so the dialog bounds the range the user can type.
        var dlg = new PrintDialog { UserPageRangeEnabled = true, MinPage = 1, MaxPage = (uint)_pages.Count };
        if (dlg.ShowDialog() != true)
        {
            return;
        }
        var pages = PagesRetenues(dlg);
        if (pages.Count == 0)
        {
            System.Windows.MessageBox.Show($"Le document ne compte que {_pages.Count} page(s).",
                "Impression", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // The orientation must be set before the printable area is read, since that area follows
        // the ticket's orientation.
        AjusterOrientation(dlg, pages[0]);
        var largeur = dlg.PrintableAreaWidth;
        var hauteur = dlg.PrintableAreaHeight;
        var doc = new FixedDocument();
        foreach (var p in pages)
        {
            var page = new FixedPage { Width = largeur, Height = hauteur };
            var image = new Image
            {
                Source = p,
                Stretch = Stretch.Uniform,
                Width = largeur,
                Height = hauteur,
            };
            page.Children.Add(image);
            var content = new PageContent();
            ((System.Windows.Markup.IAddChild)content).AddChild(page);
            doc.Pages.Add(content);
        }
        dlg.PrintDocument(doc.DocumentPaginator, Title);
    }

    /// <summary>Bascule l'orientation du papier si elle ne suit pas celle de la
    /// première page à imprimer.</summary>
    private static void AjusterOrientation(PrintDialog dlg, BitmapImage page)
    {
        // Only the first page decides the orientation; later pages of the other shape are still
        // fitted by Stretch.Uniform.
        var paysage = page.PixelWidth > page.PixelHeight;
        bool paysageImpo = dlg.PrintableAreaWidth > dlg.PrintableAreaHeight;
        if (paysage == paysageImpo)
        {
            return;
        }
        try
        {
            // The ticket may be null, so a new one is built and assigned back; changing the
            // orientation alone does not update the dialog.
            var ticket = dlg.PrintTicket ?? new PrintTicket();
            ticket.PageOrientation = paysage ? PageOrientation.Landscape : PageOrientation.Portrait;
            dlg.PrintTicket = ticket;
        }
        catch (PrintQueueException)
        {
            // pilote sans ticket modifiable : on imprime tel quel
        }
    }

    private List<BitmapImage> PagesRetenues(PrintDialog dlg)
    {
        if (dlg.PageRangeSelection != PageRangeSelection.UserPages)
        {
            return _pages;
        }
        // Page numbers from the dialog are 1-based; a From below 1 is raised to 1 so Skip never
        // gets a negative count.
        var from = Math.Max(1, dlg.PageRange.PageFrom);
        // A To of zero or less counts as "to the last page". For example, From 3 and To 0 on a
        // 5-page document print pages 3 to 5.
        var to = dlg.PageRange.PageTo <= 0 ? _pages.Count : dlg.PageRange.PageTo;
        to = Math.Min(_pages.Count, to);
        // A range starting past the last page, such as 7–9 on 5 pages, gives an empty list, which
        // the caller reports instead of printing.
        return to < from
            ? []
            : _pages.Skip(from - 1).Take(to - from + 1).ToList();
    }

    /// <summary>Exporter : enregistre le PDF d'origine (vectoriel, net à toute taille)
    /// à l'emplacement choisi.</summary>
    private void OnExporter(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = _nomFichier };
        if (dlg.ShowDialog() != true)
        {
            return;
        }
        try
        {
            System.IO.File.WriteAllBytes(dlg.FileName, _pdf);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            System.Windows.MessageBox.Show($"Impossible d'enregistrer le fichier : {ex.Message}",
                "Exporter", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void OnFermer(object sender, RoutedEventArgs e) => Close();

    /// <summary>Pan à la souris (bouton gauche maintenu) dans la zone des pages.</summary>
    private Point _panDepart;
    private double _hOffset;
    private double _vOffset;
    private bool _pan;

    private void OnPanStart(object sender, MouseButtonEventArgs e)
    {
        _panDepart = e.GetPosition(Scroll);
        _hOffset = Scroll.HorizontalOffset;
        _vOffset = Scroll.VerticalOffset;
        _pan = true;
        // Capturing the mouse keeps move and release events coming even when the pointer leaves
        // the ScrollViewer.
        Scroll.CaptureMouse();
    }

    private void OnPanMove(object sender, MouseEventArgs e)
    {
        if (!_pan)
        {
            return;
        }
        var p = e.GetPosition(Scroll);
        // Offsets are computed from the start position and start offset, not step by step, so
        // small errors do not add up during a drag.
        Scroll.ScrollToHorizontalOffset(_hOffset - (p.X - _panDepart.X));
        Scroll.ScrollToVerticalOffset(_vOffset - (p.Y - _panDepart.Y));
    }

    private void OnPanEnd(object sender, MouseButtonEventArgs e)
    {
        _pan = false;
        Scroll.ReleaseMouseCapture();
    }
}

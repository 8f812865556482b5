namespace DrareTo.App;

/// <summary>Assistant «Importer un ancien tableur» :
/// code-behind minimal, la logique portée par un <see cref="ViewModels.AncienImportViewModel"/>.
/// <see cref="ViewModels.AncienImportViewModel.CloseRequested"/> fixe le résultat de la boîte
/// et la ferme ; le view model est libéré à la fermeture quoi qu'il advienne.</summary>
public partial class AncienImportWindow : System.Windows.Window
{
    public AncienImportWindow(ViewModels.AncienImportViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // Setting DialogResult only works on a window opened with ShowDialog, and the result must
        // be set before Close so the caller reads it.
        viewModel.CloseRequested += (_, ok) => { DialogResult = ok; Close(); };
        // Disposal hangs on Closed so it runs however the window closes, including the title-bar
        // button.
        Closed += (_, _) => viewModel.Dispose();
    }
}

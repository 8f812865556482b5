using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

/// <summary>
/// Fenêtre de gestion des engagements.
///
/// La fermeture remonte par l'event <see cref="EngagementsViewModel.CloseRequested"/>,
/// sans passer par DialogResult.
/// </summary>
public partial class EngagementsWindow : Window
{
    private readonly EngagementsViewModel _viewModel;

    /// <summary>
    /// Unlike the dialogs, this window has no DialogResult. The caller cannot learn the outcome
    /// from ShowDialog.
    /// </summary>
    public EngagementsWindow(EngagementsViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        // Désabonné à la fermeture : le ViewModel peut survivre à la fenêtre.
        _viewModel.CloseRequested += OnCloseRequested;
        // Without this, the view model would keep the closed window alive and could call Close on
        // it again.
        Closed += (_, _) => _viewModel.CloseRequested -= OnCloseRequested;
    }

    private void OnCloseRequested(object? sender, EventArgs e) => Close();
}

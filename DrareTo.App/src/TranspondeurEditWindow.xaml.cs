/*
 * Transponder edit dialog driven by its view model. The close request sets DialogResult from the
 * model's flag, and both loading and FocusNumeroRequested put focus on the number box.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class TranspondeurEditWindow : Window
{
    public TranspondeurEditWindow(TranspondeurEditViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        viewModel.CloseRequested += (_, ok) =>
        {
            DialogResult = ok;
            Close();
        };

        viewModel.FocusNumeroRequested += (_, _) => FocusNumero();

        Loaded += (_, _) => FocusNumero();
    }

    /// <summary>
    /// Selecting all the text lets a new number overwrite the old one directly.
    /// </summary>
    private void FocusNumero()
    {
        NumeroBox.Focus();
        NumeroBox.SelectAll();
    }
}

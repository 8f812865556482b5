namespace DrareTo.App;

using System.Windows;
using DrareTo.App.ViewModels;

/// <summary>
/// Boîte de dialogue Courses : se ferme dès qu'une course est ouverte.
/// </summary>
public partial class CoursesWindow : Window
{
    private readonly CoursesViewModel _viewModel;

    public CoursesWindow(CoursesViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;

        _viewModel.CourseOuverte += OnCourseOuverte;
        // Unsubscribes on close so the view model, which may outlive the window, keeps no
        // reference to it.
        Closed += (_, _) => _viewModel.CourseOuverte -= OnCourseOuverte;
    }

    private void OnCourseOuverte(object? sender, EventArgs e)
    {
        // Setting DialogResult also closes a modal dialog; Close covers the non-modal case.
        DialogResult = true;
        Close();
    }
}

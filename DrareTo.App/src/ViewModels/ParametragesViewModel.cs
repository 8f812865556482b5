/*
 * Groups six settings view models (global parameters, emails, transponders, FFC grids, categories
 * and series) behind one object, so a single settings screen can bind to each through a property
 * and load them together.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DrareTo.App.ViewModels;

public sealed class ParametragesViewModel : ObservableObject
{
    public ParametresViewModel      Globaux       { get; }
    public EmailsViewModel          Emails        { get; }
    public TranspondeursViewModel   Transpondeurs { get; }
    public GrillesFfcViewModel      Grilles       { get; }
    public CategoriesViewModel      Categories    { get; }
    public SeriesViewModel          Series        { get; }

    public ParametragesViewModel(
        ParametresViewModel globaux,
        EmailsViewModel emails,
        TranspondeursViewModel transpondeurs,
        GrillesFfcViewModel grilles,
        CategoriesViewModel categories,
        SeriesViewModel series)
    {
        Globaux       = globaux;
        Emails        = emails;
        Transpondeurs = transpondeurs;
        Grilles       = grilles;
        Categories    = categories;
        Series        = series;
    }

    /// <summary>
    /// Awaits each LoadAsync one after another in this fixed order, so an exception from one stops
    /// the loads after it from starting.
    /// </summary>
    public async Task LoadAllAsync()
    {
        await Globaux.LoadAsync();
        await Emails.LoadAsync();
        await Transpondeurs.LoadAsync();
        await Grilles.LoadAsync();
        await Categories.LoadAsync();
        await Series.LoadAsync();
    }
}

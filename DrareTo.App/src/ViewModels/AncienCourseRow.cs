/*
 * One row of the old-races preview, with fields fixed at creation and a selection flag that
 * updates its bindings when changed; Note reads "déjà en base" only when DejaPresente is true.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DrareTo.App.ViewModels;

/// <summary>Ligne de l'aperçu des anciennes courses.</summary>
public partial class AncienCourseRow : ObservableObject
{
    public int IdAncien { get; init; }
    public string Nom { get; init; } = string.Empty;
    public string Lieu { get; init; }
    public string CodeEpreuve { get; init; }
    public string DateAffichee { get; init; } = string.Empty;
    public string TypeAffiche { get; init; } = string.Empty;
    public int NbEngagements { get; init; }
    public int NbResultats { get; init; }
    public int NbPassages { get; init; }
    public bool DejaPresente { get; init; }

    /// <summary>
    /// The toolkit generates a public Selectionnee property from this field, and that property
    /// raises the change notification.
    /// </summary>
    [ObservableProperty]
    private bool _selectionnee;

    public string Note => DejaPresente ? "déjà en base" : string.Empty;
}

using CommunityToolkit.Mvvm.ComponentModel;

namespace DrareTo.App.ViewModels;

/// <summary>Nombre de droits d'entrée saisi pour une catégorie (la clé reste le libellé).</summary>
public partial class DroitCategorieSaisie : ObservableObject
{
    /// <summary>
    /// The label is the key and cannot change after construction; only the count is editable.
    /// </summary>
    public string Libelle { get; }

    [ObservableProperty]
    private int _nombre;

    public DroitCategorieSaisie(string libelle, int nombre = 0)
    {
        Libelle = libelle;
        // The backing field is set directly so construction raises no change notification.
        _nombre = nombre;
    }
}

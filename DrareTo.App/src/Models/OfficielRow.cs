using CommunityToolkit.Mvvm.ComponentModel;
using DrareTo.Domain.Enums;

namespace DrareTo.App.Models;

/// <summary>Une ligne de l'onglet « Officiels » : un rôle et les champs saisissables.</summary>
public partial class OfficielRow : ObservableObject
{
    public RoleOfficiel Role { get; }
    /// <summary>Libellé affiché (Chef de course, Commissaires 1…, etc.).</summary>
    public string Libelle { get; }

    /// <summary>
    /// These three fields have no initializer, so they stay null until the user types something;
    /// bindings must accept null.
    /// </summary>
    [ObservableProperty] private string _nomPrenom;
    [ObservableProperty] private string _comiteRegional;
    [ObservableProperty] private string _qualification;

    /// <summary>
    /// Role and label are read-only after construction, so each row stays tied to one official
    /// role.
    /// </summary>
    public OfficielRow(RoleOfficiel role, string libelle)
    {
        Role = role;
        Libelle = libelle;
    }
}

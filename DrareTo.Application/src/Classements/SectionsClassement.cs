namespace DrareTo.Application.Classements;

/// <summary>Sections de classement in fine à inclure dans un classement (spec p.12).</summary>
[System.Flags]
public enum SectionsClassement
{
    Aucune = 0,
    Scratch = 1 << 0,
    Categories = 1 << 1,
    Series = 1 << 2,
    Equipes = 1 << 3,
    HorsClassement = 1 << 4,
    /// <summary>
    /// Tout combines every flag; Aucune (zero) selects no section.
    /// </summary>
    Tout = Scratch | Categories | Series | Equipes | HorsClassement,
}

namespace DrareTo.Application.Imports;

/// <summary>Issue d'un import de fichier d'inscriptions / participants FFC (CICLE).</summary>
public sealed record FfcImportResult
{
    /// <summary>Nombre de lignes d'engagement effectivement importées.</summary>
    public int Importes { get; init; }

    /// <summary>
    /// Lignes ignorées : erreur d'analyse syntaxique ou numéro de licence déjà présent dans la course.
    /// </summary>
    public int Ignores { get; init; }

    /// <summary>
    /// Lignes dont le montant a été injecté depuis le fichier CICLE car absent de l'import.
    /// </summary>
    public int MontantsCompletes { get; init; }

    /// <summary>Détail des lignes ignorées, pour le compte rendu affiché au RC.</summary>
    public IReadOnlyList<string> Erreurs { get; init; } = [];

    /// <summary>
    /// Vrai si le fichier annonce une course (<c>CodeEpreuve</c> d'en-tête) différente du tableau de
    /// bord.
    /// </summary>
    public bool NumeroCourseDifferent { get; init; }

    /// <summary>Code d'épreuve porté par l'en-tête du fichier.</summary>
    public string? NumeroCourseFichier { get; init; }

    /// <summary>Code d'épreuve de la course pour laquelle l'import est lancé.</summary>
    public string? NumeroCourseCourse { get; init; }

    /// <summary>
    /// Dossards de l'import en doublon avec un engagé existant. Vide hors conflit.
    /// </summary>
    public IReadOnlyList<int> DossardsEnConflit { get; init; } = [];

    /// <summary>
    /// Vrai lorsque l'import s'est déroulé sans illégalité bloquante. Les lignes ignorées
    /// (doublons de licence) ne constituent pas un échec en elles-mêmes : elles sont listées
    /// dans <see cref="Erreurs"/> mais n'invalident pas le reste du fichier.
    ///
    /// Un conflit de dossards ou une course différente, en revanche, ne donne pas de succès.
    /// </summary>
    public bool Succes => !NumeroCourseDifferent && DossardsEnConflit.Count == 0;
}

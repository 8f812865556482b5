namespace DrareTo.App.Hosting;

/// <summary>Demande de navigation venant d'un écran (ex. la case d'état du clavier) vers la fenêtre principale.</summary>
public sealed class AppSession
{
    /// <summary>Course ouverte dans la fenêtre principale (0 = aucune).</summary>
    public int ActiveCourseId { get; set; }
    /// <summary>Nom de la course ouverte.</summary>
    public string ActiveCourseNom { get; set; } = string.Empty;

    /// <summary>Cible demandée : <c>"podium"</c>, <c>"print"</c>, <c>"courses-export"</c>…</summary>
    public event Action<string>? NavigationDemandee;

    /// <summary>
    /// Handlers run synchronously on the caller's thread; with no subscriber the request is
    /// silently dropped.
    /// </summary>
    public void DemanderNavigation(string cible) => NavigationDemandee?.Invoke(cible);

    /// <summary>Des résultats d'une course ont changé (import, calcul) : les vues doivent se rafraîchir.</summary>
    public event Action<int>? ResultatsModifies;

    /// <summary>
    /// The course id is passed so each view can ignore changes to a course it is not showing.
    /// </summary>
    public void NotifierResultats(int courseId) => ResultatsModifies?.Invoke(courseId);

    /// <summary>Demande à afficher l'application.</summary>
    public event Action? ActivationDemandee;

    public void DemanderActivation() => ActivationDemandee?.Invoke();
}

namespace DrareTo.App.Models;

/// <summary>Sens d'une trame.</summary>
public enum SensTrame { Rx, Tx, Systeme }

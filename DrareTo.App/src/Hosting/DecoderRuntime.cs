namespace DrareTo.App.Hosting;

/// <summary>Source de logs du décodeur côté animateur : locale ou réseau.</summary>
public sealed class DecoderRuntime
{
    /// <summary>
    /// When false, logs come from the local source; Host and Port are used only for the network
    /// source.
    /// </summary>
    public bool Reseau { get; set; }
    public string Host { get; set; } = "192.168.0.10";
    public int Port { get; set; } = 2008;
}

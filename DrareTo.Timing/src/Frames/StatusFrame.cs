/*
 * Decoder status snapshot: displayed clock text, race time, stopped flag and noise level.
 */
using System;

namespace DrareTo.Timing.Frames;

public sealed record StatusFrame : DecoderFrame
{
    public required string Horloge { get; init; }
    public TimeSpan TempsCourse { get; init; }
    public bool ChronoArrete { get; init; }
    public int Bruit { get; init; }
}

/*
 * Decoder frame subtype that adds no data of its own to DecoderFrame.
 */
namespace DrareTo.Timing.Frames;

public sealed record UnknownFrame : DecoderFrame;

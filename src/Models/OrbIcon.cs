namespace WelvaZa.Models;

/// <summary>Glyphs drawn inside the orb's circle buttons.</summary>
public enum OrbIcon { ArrowUpRight, Checkmark, Xmark, Stop, Waveform, Play }

namespace WelvaZa.Models;

/// <summary>Orb surface: crescent dot, expanded orb, or full panel.</summary>
public enum OrbLayoutKind { Crescent, Expanded, Panel }

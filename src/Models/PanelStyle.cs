namespace WelvaZa.Models;

/// <summary>Appearance of the panel surface.</summary>
public enum PanelStyle { Dark, Light, BackToBack }

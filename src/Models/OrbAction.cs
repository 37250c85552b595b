namespace WelvaZa.Models;

/// <summary>User taps that OrbWindow.HandleAction dispatches.</summary>
public enum OrbAction { PrimaryButtonTapped, TopButtonTapped, BottomButtonTapped, DismissTapped }

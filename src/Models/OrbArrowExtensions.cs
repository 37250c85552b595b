namespace WelvaZa.Models;

/// <summary>Display + accessibility helpers for <see cref="OrbArrow"/>.</summary>
public static class OrbArrowExtensions
{
    /// <summary>
    /// Human-readable label for an arrow, for Orb arrow-button
    /// tooltips / aria-labels per §3.11.
    /// </summary>
    public static string Label(this OrbArrow arrow) => arrow switch
    {
        OrbArrow.OpenMellalin          => "Open Mellalin",
        OrbArrow.OpenMeeting         => "Open meeting",
        OrbArrow.OpenCurrentMeeting  => "Open current meeting",
        OrbArrow.OpenNextMeeting     => "Open next meeting",
        _                            => "",
    };

    /// <summary>
    /// UIA AutomationId string the arrow's slot in the Orb should carry:
    /// <c>SplitButtonTop</c> / <c>SplitButtonBottom</c> for the split-mode
    /// arrows, <c>PrimaryButton</c> for all others.
    /// </summary>
    public static string AccessibilityId(this OrbArrow arrow) => arrow switch
    {
        OrbArrow.OpenCurrentMeeting => "SplitButtonTop",
        OrbArrow.OpenNextMeeting    => "SplitButtonBottom",
        _                            => "PrimaryButton",
    };
}

/*
 * Defines the JSON wire shape of a snapshot's top and bottom split buttons, alongside a
 * presentation model that holds OrbIcon values instead of raw icon strings, with four preset
 * factories for fixed button states.
 */
using System.Text.Json.Serialization;

namespace WelvaZa.Models;

/// <summary>Wire shape of the overlay snapshot's split buttons payload: raw strings as they
/// are sent.</summary>
public sealed class SnapshotSplitButtons
{
    [JsonPropertyName("topIcon")] public string? TopIcon { get; init; }
    [JsonPropertyName("topTooltipText")] public string? TopTooltipText { get; init; }
    /// <summary>
    /// A plain bool, so a payload missing the topDisabled key deserializes as false.
    /// </summary>
    [JsonPropertyName("topDisabled")] public bool TopDisabled { get; init; }
    [JsonPropertyName("bottomIcon")] public string? BottomIcon { get; init; }
    [JsonPropertyName("bottomTooltipText")] public string? BottomTooltipText { get; init; }
    [JsonPropertyName("bottomDisabled")] public bool BottomDisabled { get; init; }
}

/// <summary>Presentation model for the orb's split buttons.</summary>
public sealed class SplitButtonsModel
{
    public OrbIcon TopIcon { get; init; }
    /// <summary>
    /// Defaults to an empty string, so a model built without a tooltip holds "" rather than null.
    /// </summary>
    public string TopTooltip { get; init; } = "";
    public bool TopDisabled { get; init; }
    public OrbIcon BottomIcon { get; init; }
    public string BottomTooltip { get; init; } = "";
    public bool BottomDisabled { get; init; }

    /// <summary>
    /// Each factory returns a new instance, and both disabled flags stay false because no preset
    /// sets them.
    /// </summary>
    public static SplitButtonsModel InMeeting() => new()
    {
        TopIcon = OrbIcon.Stop, TopTooltip = "End Meeting",
        BottomIcon = OrbIcon.Waveform, BottomTooltip = "Pause Capture",
    };

    public static SplitButtonsModel Paused() => new()
    {
        TopIcon = OrbIcon.Stop, TopTooltip = "End Meeting",
        BottomIcon = OrbIcon.Play, BottomTooltip = "Resume Capture",
    };

    /// <summary>
    /// Reuses the same two slots for confirm and cancel, replacing the stop and capture controls.
    /// </summary>
    public static SplitButtonsModel ConfirmEnd() => new()
    {
        TopIcon = OrbIcon.Checkmark, TopTooltip = "Confirm",
        BottomIcon = OrbIcon.Xmark, BottomTooltip = "Cancel",
    };

    public static SplitButtonsModel BackToBack() => new()
    {
        TopIcon = OrbIcon.Stop, TopTooltip = "End Meeting",
        BottomIcon = OrbIcon.ArrowUpRight, BottomTooltip = "Jump to Next",
    };
}

public enum ExpandedKind { Ready, InMeeting }

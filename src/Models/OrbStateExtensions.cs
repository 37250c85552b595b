/*
 * Maps between OrbState values and their wire names in both directions. The two switches have to
 * stay in step. A state added to only one of them either fails to parse, or is encoded as
 * "unknown", which FromWireString then rejects as null.
 */
namespace WelvaZa.Models;

/// <summary>
/// Wire-string parsing/encoding for <see cref="OrbState"/> — the IPC protocol
/// uses camelCase state names (e.g. `"crescentIdle"`, `"panelCaptureWarning"`).
/// </summary>
public static class OrbStateExtensions
{
    /// <summary>
    /// Matching is exact and case-sensitive, so "CrescentIdle", " crescentIdle" and any unlisted
    /// name all return null, and the caller decides how to treat that. A null argument also falls
    /// through to the discard and returns null.
    /// </summary>
    public static OrbState? FromWireString(string s) => s switch
    {
        "crescentIdle" => OrbState.CrescentIdle,
        "crescentHover" => OrbState.CrescentHover,
        "expandedReady" => OrbState.ExpandedReady,
        "panelCaptureIntro" => OrbState.PanelCaptureIntro,
        "expandedInMeeting" => OrbState.ExpandedInMeeting,
        "panelConfirmEndCapture" => OrbState.PanelConfirmEndCapture,
        "panelDetectedInstantMeeting" => OrbState.PanelDetectedInstantMeeting,
        "panelDetectedMatchedEngagement" => OrbState.PanelDetectedMatchedEngagement,
        "panelScheduledEngagementStart" => OrbState.PanelScheduledEngagementStart,
        "panelScheduledBackToBack" => OrbState.PanelScheduledBackToBack,
        "panelNobodyCapturing" => OrbState.PanelNobodyCapturing,
        "panelCaptureWarning" => OrbState.PanelCaptureWarning,
        _ => null
    };

    /// <summary>
    /// A value outside the named members, such as (OrbState)99, yields "unknown", which
    /// FromWireString maps back to null. A round trip is therefore lossless only for the twelve
    /// named states.
    /// </summary>
    public static string ToWireString(this OrbState state) => state switch
    {
        OrbState.CrescentIdle => "crescentIdle",
        OrbState.CrescentHover => "crescentHover",
        OrbState.ExpandedReady => "expandedReady",
        OrbState.PanelCaptureIntro => "panelCaptureIntro",
        OrbState.ExpandedInMeeting => "expandedInMeeting",
        OrbState.PanelConfirmEndCapture => "panelConfirmEndCapture",
        OrbState.PanelDetectedInstantMeeting => "panelDetectedInstantMeeting",
        OrbState.PanelDetectedMatchedEngagement => "panelDetectedMatchedEngagement",
        OrbState.PanelScheduledEngagementStart => "panelScheduledEngagementStart",
        OrbState.PanelScheduledBackToBack => "panelScheduledBackToBack",
        OrbState.PanelNobodyCapturing => "panelNobodyCapturing",
        OrbState.PanelCaptureWarning => "panelCaptureWarning",
        _ => "unknown"
    };
}

namespace WelvaZa.Models;

/// <summary>
/// The twelve orb states, in the order of their wire names in <see cref="OrbStateExtensions"/>.
/// CrescentIdle is 0, so a new view model starts idle.
/// </summary>
public enum OrbState
{
    CrescentIdle,
    CrescentHover,
    ExpandedReady,
    PanelCaptureIntro,
    ExpandedInMeeting,
    PanelConfirmEndCapture,
    PanelDetectedInstantMeeting,
    PanelDetectedMatchedEngagement,
    PanelScheduledEngagementStart,
    PanelScheduledBackToBack,
    PanelNobodyCapturing,
    PanelCaptureWarning,
}

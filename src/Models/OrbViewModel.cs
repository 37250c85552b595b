using System;
using System.Collections.Generic;

namespace WelvaZa.Models;

/// <summary>
/// Every member below State is computed from the current properties on each read and is not stored.
/// Changing State changes the layout, style, buttons and indicators together.
/// </summary>
public sealed class OrbViewModel
{
    /// <summary>
    /// A value outside the named states falls through to the Panel layout with a null PanelStyle
    /// and no dismiss, avatars or countdown.
    /// </summary>
    public OrbState State { get; set; }
    public string? Title { get; set; }
    public string? Subtitle { get; set; }
    public DateTimeOffset? StartTime { get; set; }
    /// <summary>
    /// This is shown only through VisibleCaptureStatus, which returns null outside the in-meeting
    /// and capture-warning states.
    /// </summary>
    public CaptureMode? CaptureMode { get; set; }
    public string? MeetingId { get; set; }
    public string? CalendarEventId { get; set; }
    public string? CurrentMeetingTitle { get; set; }
    public string? NextMeetingTitle { get; set; }
    /// <summary>
    /// The Next* fields are read here only for the second target of the back-to-back state.
    /// </summary>
    public DateTimeOffset? NextStartTime { get; set; }
    public string? NextMeetingId { get; set; }
    public string? NextCalendarEventId { get; set; }
    /// <summary>
    /// Defaults to an empty array rather than null.
    /// </summary>
    public OrbAttendee[] Attendees { get; set; } = Array.Empty<OrbAttendee>();

    /// <summary>
    /// Which orb surface this state uses — crescent dot, pill badge, or inner panel.
    /// </summary>
    public OrbLayoutKind Layout => State switch
    {
        OrbState.CrescentIdle or OrbState.CrescentHover => OrbLayoutKind.Crescent,
        OrbState.ExpandedReady or OrbState.ExpandedInMeeting => OrbLayoutKind.Expanded,
        _ => OrbLayoutKind.Panel
    };

    /// <summary>
    /// Panel surface appearance for <see cref="Layout"/> = <see cref="OrbLayoutKind.Panel"/>.
    /// Derived from state — no extra fields on the wire.
    /// </summary>
    public PanelStyle? PanelStyle => State switch
    {
        OrbState.PanelCaptureIntro or OrbState.PanelConfirmEndCapture or OrbState.PanelCaptureWarning => Models.PanelStyle.Dark,
        OrbState.PanelDetectedInstantMeeting or OrbState.PanelDetectedMatchedEngagement
            or OrbState.PanelScheduledEngagementStart or OrbState.PanelNobodyCapturing => Models.PanelStyle.Light,
        OrbState.PanelScheduledBackToBack => Models.PanelStyle.BackToBack,
        _ => null
    };

    /// <summary>Trailing dismiss glyph present (States 6–11).</summary>
    public bool HasDismiss => State
        is OrbState.PanelDetectedInstantMeeting
        or OrbState.PanelDetectedMatchedEngagement
        or OrbState.PanelScheduledEngagementStart
        or OrbState.PanelScheduledBackToBack
        or OrbState.PanelNobodyCapturing
        or OrbState.PanelCaptureWarning;

    /// <summary>Attendee avatar cluster present (States 7–8 only).</summary>
    public bool HasAvatars =>
        State is OrbState.PanelDetectedMatchedEngagement or OrbState.PanelScheduledEngagementStart;

    /// <summary>Countdown present in the meeting column (State 8 only).</summary>
    public bool HasCountdown => State == OrbState.PanelScheduledEngagementStart;

    /// <summary>
    /// The back-to-back state shows two ghost buttons — the current meeting and the
    /// next meeting.
    /// </summary>
    public bool ShowSplitButtons => State == OrbState.PanelScheduledBackToBack;

    /// <summary>Primary ghost arrow present on expanded and panel states.</summary>
    public bool ShowPrimaryButton => Layout != OrbLayoutKind.Crescent && !ShowSplitButtons;

    /// <summary>
    /// Ghost-arrow routing targets. Empty for crescent states. A single-button state
    /// resolves its target meeting from whichever <see cref="MeetingId"/> /
    /// <see cref="CalendarEventId"/> is populated; a <see cref="ShowSplitButtons"/> state uses
    /// the current/next pair.
    /// </summary>
    public IReadOnlyList<OrbArrowTarget> ArrowTargets
    {
        get
        {
            // Crescent states show no ghost button, so they have no routing target.
            if (Layout == OrbLayoutKind.Crescent)
            {
                return Array.Empty<OrbArrowTarget>();
            }

            // The back-to-back state always yields two targets in a fixed order, current then
            // next. They are returned even when the ids are null, so the receiver gets the ids
            // exactly as set.
            if (ShowSplitButtons)
            {
                return
                [
                    new OrbArrowTarget(Models.OrbArrow.OpenCurrentMeeting, MeetingId, CalendarEventId),
                    new OrbArrowTarget(Models.OrbArrow.OpenNextMeeting, NextMeetingId, NextCalendarEventId)
                ];
            }

            // If both ids are null, empty or whitespace, the single button opens the lobby. For
            // example, MeetingId " " with a null CalendarEventId routes to OpenLobbyWindow. The
            // ids are passed through unchanged in either case.
            return
            [
                new OrbArrowTarget(
                    string.IsNullOrWhiteSpace(MeetingId) && string.IsNullOrWhiteSpace(CalendarEventId)
                        ? Models.OrbArrow.OpenLobbyWindow
                        : Models.OrbArrow.OpenMeeting,
                    MeetingId,
                    CalendarEventId)
            ];
        }
    }

    /// <summary>
    /// The in-meeting and capture-warning states show the capture-mode indicator.
    /// </summary>
    public bool ShowsCaptureStatusIndicator =>
        State is OrbState.ExpandedInMeeting or OrbState.PanelCaptureWarning;

    /// <summary>Capture mode to show while the indicator is visible.</summary>
    public CaptureMode? VisibleCaptureStatus =>
        ShowsCaptureStatusIndicator ? CaptureMode : null;
}

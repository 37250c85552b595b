/*
 * Plain data carriers for the orb's display state. In OrbStateSnapshot and SnapshotAttendee,
 * System.Text.Json maps each property to a fixed camelCase JSON name that the web view reads.
 * Renaming a C# property therefore leaves the JSON unchanged, while editing a JsonPropertyName
 * string changes what the page receives. PanelContentModel and BackToBackContentModel carry no
 * JSON names. All properties are init-only, so each instance keeps the values it was built with.
 */
using System.Text.Json.Serialization;

namespace WelvaZa.Models;

/// <summary>
/// Snapshot of window state sent to the web view.
/// </summary>
public sealed class OrbStateSnapshot
{
    [JsonPropertyName("animating")]    public bool Animating { get; init; }
    /// <summary>
    /// State and Layout default to empty strings rather than null, unlike the other text fields.
    /// </summary>
    [JsonPropertyName("state")]        public string State { get; init; } = "";
    [JsonPropertyName("layout")]       public string Layout { get; init; } = "";
    [JsonPropertyName("title")]        public string? Title { get; init; }
    [JsonPropertyName("subtitle")]     public string? Subtitle { get; init; }
    [JsonPropertyName("startTime")]    public string? StartTime { get; init; }
    [JsonPropertyName("captureMode")]  public string? CaptureMode { get; init; }
    [JsonPropertyName("expandedKind")] public string? ExpandedKind { get; init; }
    [JsonPropertyName("meetingId")]    public string? MeetingId { get; init; }
    [JsonPropertyName("calendarEventId")] public string? CalendarEventId { get; init; }
    /// <summary>
    /// Attendees use SnapshotAttendee, whose properties carry JSON names, rather than OrbAttendee.
    /// </summary>
    [JsonPropertyName("attendees")]    public SnapshotAttendee[]? Attendees { get; init; }
    [JsonPropertyName("currentMeetingTitle")] public string? CurrentMeetingTitle { get; init; }
    [JsonPropertyName("nextMeetingTitle")]    public string? NextMeetingTitle { get; init; }
    [JsonPropertyName("nextStartTime")]       public string? NextStartTime { get; init; }
    [JsonPropertyName("arrows")]       public SnapshotArrow[]? Arrows { get; init; }
    [JsonPropertyName("captureStatusIndicator")] public string? CaptureStatusIndicator { get; init; }
    [JsonPropertyName("contentWidth")]  public double ContentWidth { get; init; }
    [JsonPropertyName("contentHeight")] public double ContentHeight { get; init; }
}

public sealed class SnapshotAttendee
{
    [JsonPropertyName("name")]             public string? Name { get; init; }
    [JsonPropertyName("email")]            public string? Email { get; init; }
    [JsonPropertyName("profileImageUrl")]  public string? ProfileImageUrl { get; init; }
}

public sealed class PanelContentModel
{
    public string? Title { get; init; }
    public string? Subtitle { get; init; }
    public PanelStyle Style { get; init; }
    public bool HasDismiss { get; init; }
    public bool HasAvatars { get; init; }
    public bool HasCountdown { get; init; }
}

public sealed class BackToBackContentModel
{
    public string? CurrentMeetingTitle { get; init; }
    public string? NextMeetingTitle { get; init; }
    /// <summary>
    /// Unlike the snapshot, which holds its times as strings, this start time is a typed
    /// DateTimeOffset.
    /// </summary>
    public DateTimeOffset? NextStartTime { get; init; }
}

/*
 * Mirrors a JSON state update: a state name, display texts, attendees, button settings and
 * identifiers for a current and a next meeting. Every field except Type and State may be null, and
 * times stay as strings with no parsing here.
 */
using System.Text.Json.Serialization;

namespace WelvaZa;

internal record StateUpdateMessage {
    /// <summary>
    /// Unlike the other message records, Type defaults to empty, so its value must come from
    /// whoever builds the record or from the incoming JSON.
    /// </summary>
    [JsonPropertyName("type")] public string Type { get; init; } = "";
    [JsonPropertyName("state")] public string State { get; init; } = "";
    [JsonPropertyName("title")] public string? Title { get; init; }
    [JsonPropertyName("subtitle")] public string? Subtitle { get; init; }
    [JsonPropertyName("startTime")] public string? StartTime { get; init; }
    [JsonPropertyName("attendees")] public IpcAttendee[]? Attendees { get; init; }
    [JsonPropertyName("expandedKind")] public string? ExpandedKind { get; init; }
    [JsonPropertyName("captureMode")] public string? CaptureMode { get; init; }
    [JsonPropertyName("splitButtons")] public IpcSplitButtons? SplitButtons { get; init; }
    [JsonPropertyName("primaryButtonIcon")] public string? PrimaryButtonIcon { get; init; }
    [JsonPropertyName("primaryButtonTooltip")] public string? PrimaryButtonTooltip { get; init; }
    [JsonPropertyName("meetingId")] public string? MeetingId { get; init; }
    [JsonPropertyName("calendarEventId")] public string? CalendarEventId { get; init; }
    [JsonPropertyName("currentMeetingTitle")] public string? CurrentMeetingTitle { get; init; }
    [JsonPropertyName("nextMeetingTitle")] public string? NextMeetingTitle { get; init; }
    /// <summary>
    /// The next-meeting fields parallel the current ones, so one update can describe both meetings.
    /// </summary>
    [JsonPropertyName("nextStartTime")] public string? NextStartTime { get; init; }
    [JsonPropertyName("nextMeetingId")] public string? NextMeetingId { get; init; }
    [JsonPropertyName("nextCalendarEventId")] public string? NextCalendarEventId { get; init; }
}

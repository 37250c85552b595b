/*
 * Carries an action request as JSON whose type field defaults to action, with optional meeting and
 * calendar event identifiers.
 */
using System.Text.Json.Serialization;

namespace WelvaZa;

internal record ActionMessage {
    [JsonPropertyName("type")] public string Type { get; init; } = "action";
    [JsonPropertyName("action")] public string Action { get; init; } = "";
    [JsonPropertyName("meetingId")] public string? MeetingId { get; init; }
    [JsonPropertyName("calendarEventId")] public string? CalendarEventId { get; init; }
}

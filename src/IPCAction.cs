/*
 * Holds the snake_case action names as constants so callers share one spelling.
 */
using System.Text.Json.Serialization;

namespace WelvaZa;

internal static class IPCAction
{
    public const string OpenMeeting = "open_meeting";
    public const string Dismiss = "dismiss";
}

/*
 * Records for the JSON carried over IPC, with each property bound to a camelCase JSON name.
 * IpcAttendee can also be turned into the app's OrbAttendee model.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using WelvaZa.Models;

namespace WelvaZa;

/// <summary>
/// Icon, tooltip and disabled flag for each of a top and a bottom button.
/// </summary>
internal record IpcSplitButtons
{
    [JsonPropertyName("topIcon")]
    public string TopIcon { get; init; }

    [JsonPropertyName("topTooltipText")]
    public string TopTooltipText { get; init; }

    [JsonPropertyName("topDisabled")]
    public bool TopDisabled { get; init; }

    [JsonPropertyName("bottomIcon")]
    public string BottomIcon { get; init; }

    [JsonPropertyName("bottomTooltipText")]
    public string BottomTooltipText { get; init; }

    [JsonPropertyName("bottomDisabled")]
    public bool BottomDisabled { get; init; }
}

internal record IpcAttendee
{
    [JsonPropertyName("name")]
    public string Name { get; init; }

    [JsonPropertyName("email")]
    public string Email { get; init; }

    [JsonPropertyName("profileImageUrl")]
    public string ProfileImageUrl { get; init; }

    /// <summary>
    /// Copies the three fields across one by one, with no checks or changes.
    /// </summary>
    public OrbAttendee ToModel() => new()
    {
        Name = Name,
        Email = Email,
        ProfileImageUrl = ProfileImageUrl,
    };
}

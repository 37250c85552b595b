/*
 * Serializes an error notice tagged error, with a shake flag and optional message text.
 */
using System.Text.Json.Serialization;

namespace WelvaZa;

internal record ErrorMessage {
    [JsonPropertyName("type")] public string Type { get; init; } = "error";
    [JsonPropertyName("shake")] public bool Shake { get; init; }
    [JsonPropertyName("message")] public string? Message { get; init; }
}

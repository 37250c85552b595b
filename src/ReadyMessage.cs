/*
 * Holds only a type field that defaults to ready.
 */
using System.Text.Json.Serialization;

namespace WelvaZa;

internal record ReadyMessage {
    [JsonPropertyName("type")] public string Type { get; init; } = "ready";
}

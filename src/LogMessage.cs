/*
 * Describes a log entry as JSON tagged log, with level defaulting to info and optional string
 * key-value context.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace WelvaZa;

internal record LogMessage {
    [JsonPropertyName("type")] public string Type { get; init; } = "log";
    [JsonPropertyName("level")] public string Level { get; init; } = "info";
    [JsonPropertyName("message")] public string Message { get; init; } = "";
    [JsonPropertyName("context")] public Dictionary<string, string>? Context { get; init; }
}

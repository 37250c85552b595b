using System.Text.Json.Serialization;

namespace WelvaZa.Models;

/// <summary>
/// Wire-shape of one arrow entry in a serialized arrow snapshot. The field
/// names on the wire are fixed by the <see cref="JsonPropertyNameAttribute"/>
/// tags below.
/// </summary>
public sealed class SnapshotArrow
{
    /// <summary>
    /// Defaults to an empty string, so an entry missing "id" still deserialises without a null.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; init; } = "";

    [JsonPropertyName("label")]
    public string Label { get; init; } = "";
}

namespace WelvaZa.Models;

/// <summary>Whether the meeting capture is running or paused.</summary>
public enum CaptureMode { Capturing, Paused }

/// <summary>
/// Wire-string parsing/encoding for <see cref="CaptureMode"/>, plus the indicator's accessible name.
/// </summary>
public static class CaptureModeExtensions
{
    /// <summary>
    /// The match is exact and case-sensitive; null or any other string returns null.
    /// </summary>
    public static CaptureMode? FromWireString(string? s) => s switch
    {
        "capturing" => CaptureMode.Capturing,
        "paused" => CaptureMode.Paused,
        _ => null
    };

    public static string ToWireString(this CaptureMode mode) => mode switch
    {
        CaptureMode.Capturing => "capturing",
        CaptureMode.Paused => "paused",
        _ => "unknown"
    };

    public static string Label(this CaptureMode mode) => mode switch
    {
        CaptureMode.Capturing => "Capturing",
        CaptureMode.Paused => "Paused",
        _ => ""
    };
}

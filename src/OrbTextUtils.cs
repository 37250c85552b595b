/*
 * Pure text helpers: a countdown label relative to a start time, tolerant date parsing, and title
 * truncation at a word boundary.
 */
namespace WelvaZa;

internal static class OrbTextUtils
{
    public static string FormatCountdownTime(DateTimeOffset startTime, DateTimeOffset now)
    {
        var delta = startTime - now;
        var seconds = delta.TotalSeconds;

        // Text appears only from 60 s before start until just under 2 minutes after it. For
        // example, 90 s past gives mins 1 and secs 30, so "Scheduled to start 1:30 ago"; outside
        // the window the method returns null.
        if (seconds > 60 || seconds <= -120)
            return null!;

        var isFuture = seconds > 0;
        var abs = delta.Duration();
        var mins = (int)abs.TotalMinutes;
        var secs = abs.Seconds;
        var timeStr = $"{mins}:{secs:D2}";

        return isFuture ? $"Scheduled to start in {timeStr}" : $"Scheduled to start {timeStr} ago";
    }

    public static DateTimeOffset? ParseIso8601(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        if (!DateTimeOffset.TryParse(s, null, System.Globalization.DateTimeStyles.RoundtripKind, out var result))
            return null;
        return result;
    }

    public static string TruncateTitle(string text, int maxLength = 60)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= maxLength) return text ?? "";
        // Searches backward from index maxLength for a space. If there is none, or the only one is
        // at index 0, the title is cut hard at maxLength.
        var cut = text.LastIndexOf(' ', maxLength);
        if (cut <= 0) cut = maxLength;
        return text.Substring(0, cut).TrimEnd() + "…";
    }
}

/*
 * Checks the orb's text helpers, meaning countdown wording, title truncation and attendee
 * initials, together with the waveform bar geometry and its animation, each at its boundary
 * values.
 */
using WelvaZa.Models;
using Xunit;

namespace WelvaZa.Tests;

public sealed class TextAndWaveformTests
{
    /// <summary>
    /// A fixed instant in UTC, so the results depend on neither the clock nor the time zone.
    /// </summary>
    private static readonly DateTimeOffset Start = new(2026, 12, 13, 10, 0, 0, TimeSpan.Zero);

    [Fact]
    public void Countdown_OnlyFromAMinuteBeforeToTwoMinutesAfterStart()
    {
        // The window opens exactly sixty seconds before the start; one second earlier gives null.
        Assert.Null(OrbTextUtils.FormatCountdownTime(Start, Start.AddSeconds(-61)));
        Assert.Equal("Scheduled to start in 1:00", OrbTextUtils.FormatCountdownTime(Start, Start.AddSeconds(-60)));
        // At 59.5 seconds before the start it shows 0:59, so a fractional second is dropped, not
        // rounded up.
        Assert.Equal("Scheduled to start in 0:59", OrbTextUtils.FormatCountdownTime(Start, Start.AddSeconds(-59.5)));
        Assert.Equal("Scheduled to start 1:15 ago", OrbTextUtils.FormatCountdownTime(Start, Start.AddSeconds(75)));
        // Exactly two minutes after the start already gives null, while 75 seconds after shows
        // 1:15 ago.
        Assert.Null(OrbTextUtils.FormatCountdownTime(Start, Start.AddSeconds(120)));
    }

    [Fact]
    public void TruncateTitle_CutsAtTheLastSpaceWithinTheLimit_ElseHard()
    {
        Assert.Equal("Short title", OrbTextUtils.TruncateTitle("Short title"));
        // With a limit of 12 the cut falls at the last space inside the limit, giving Quarterly
        // plus an ellipsis.
        Assert.Equal("Quarterly…", OrbTextUtils.TruncateTitle("Quarterly planning", 12));
        // With no space to cut at, the first 11 characters are kept and the ellipsis is added
        // after them.
        Assert.Equal("Quarterlypl…", OrbTextUtils.TruncateTitle("Quarterlyplanning", 11));
        Assert.Equal("", OrbTextUtils.TruncateTitle(null!));
    }

    [Fact]
    public void Initials_FromFirstAndLastName_ElseEmail_ElseQuestionMark()
    {
        // The name is trimmed and the first and last words give the letters, upper-cased: A and G.
        Assert.Equal("AG", new OrbAttendee { Name = " alpha beta gamma " }.GetInitials());
        Assert.Equal("A", new OrbAttendee { Name = "alpha" }.GetInitials());
        // A blank name falls back to the first letter of the email, upper-cased.
        Assert.Equal("D", new OrbAttendee { Name = " ", Email = "dana@example.com" }.GetInitials());
        Assert.Equal("?", new OrbAttendee().GetInitials());
    }

    [Fact]
    public void BarLayout_CentresEachBarInTheBox_WithAMinimumHeight()
    {
        // The pair is (height, top): scale 1 gives height 10 at top 3, and scale 0.2 gives height
        // 2 at top 7, both centred on 8.
        Assert.Equal((10.0, 3.0), WaveformAnimation.BarLayout(3, 1.0));
        Assert.Equal((2.0, 7.0), WaveformAnimation.BarLayout(0, 0.2));
        var (height, top) = WaveformAnimation.BarLayout(2, 1.15);
        // Any scale keeps the bar's centre at 8, checked to nine decimal places.
        Assert.Equal(8.0, top + height / 2, 9);
    }

    [Fact]
    public void BarScale_RestsAtAFifthUntilEachBarsDelay()
    {
        var waveform = new WaveformAnimation();
        // Before any Update, every bar rests at 0.2.
        Assert.All(Enumerable.Range(0, WaveformAnimation.BarCount), i => Assert.Equal(0.2, waveform.GetBarScale(i)));

        waveform.Update(0.5);
        // After half a second every bar stays within 0.2 to 1.2, and at least one has started to
        // move.
        Assert.All(Enumerable.Range(0, WaveformAnimation.BarCount), i => Assert.InRange(waveform.GetBarScale(i), 0.2, 1.2));
        Assert.Contains(Enumerable.Range(0, WaveformAnimation.BarCount), i => waveform.GetBarScale(i) > 0.2);
    }
}

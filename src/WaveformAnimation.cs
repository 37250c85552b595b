/*
 * Computes a height scale for each bar of a five-bar animated waveform from one accumulated clock.
 * The constructor gives each bar a pattern and a start delay. Update advances the clock by the
 * frame delta, and GetBarScale applies the bar's pattern to the elapsed time minus that bar's
 * delay. The static BarLayout turns a scale into a bar height and top offset. Each pattern is a
 * periodic curve built from eased linear segments, so callers call Update once per frame and then
 * read all five bars.
 */
using System;

namespace WelvaZa;

/// <summary>
/// Smooth (non-linear) bar animation logic.
/// 5 bars, each with an independent timeline: patterns, EaseInOut, slight stagger.
/// </summary>
public sealed class WaveformAnimation
{
    public const int BarCount = 5;
    public const double BarWidth = 2;
    public const double BarGap = 1;
    public const double MaxHeight = 10;
    public const double CornerRadius = 1;

    // Rest height for bars 1-5 (relative to MaxHeight). Bar 4 is tallest.
    public static readonly double[] HeightPercentages = { 0.3, 0.6, 0.85, 1.0, 0.85 };

    private enum Pattern { Wave, Burst, Stutter }

    private double _elapsed;
    private readonly Pattern[] _patterns = new Pattern[BarCount];
    private readonly double[] _delays = new double[BarCount];

    public WaveformAnimation()
    {
        // Random pattern assignment (Wave on most, Burst on one, Stutter on one).
        int seed = (int)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 10 % 100);
        // With seed 23, Burst goes to bar 3 and Stutter to bar 1 (161 % 5). When seed is a
        // multiple of 5, both indices are equal, so that bar is Burst and no bar gets Stutter.
        int burstBar = seed % BarCount;
        int stutterBar = (seed * 7) % BarCount;

        for (int i = 0; i < BarCount; i++)
        {
            if (i == burstBar) _patterns[i] = Pattern.Burst;
            else if (i == stutterBar && stutterBar != burstBar) _patterns[i] = Pattern.Stutter;
            else _patterns[i] = Pattern.Wave;

            // The delays come out as 0.02, 0.08, 0.22, 0.28 and 0.42 for bars 0 to 4, so the bars
            // start in order.
            double stagger = (i % 2 == 0) ? 0.02 : -0.02;
            _delays[i] = i * 0.1 + stagger;
        }
    }

    public void Update(double dt) => _elapsed += dt;

    /// <summary>
    /// Bar dimensions at the current point in time for bar i (0-4).
    /// Returns (bar height, Top); Width = BarWidth constant.
    /// </summary>
    public static (double height, double top) BarLayout(int barIndex, double scale)
    {
        double baseH = MaxHeight * HeightPercentages[barIndex];
        // The floor of 2 keeps a bar visible at low scales.
        double barH = Math.Max(2, baseH * scale);
        // This always reduces to 8, the middle of a 16-unit area, so bars grow and shrink around a
        // shared center line. For the tallest bar at scale 0.2, the height is 2 and top is 7; at
        // scale 1.2, the height is 12 and top is 2.
        double centerY = (16.0 - baseH) / 2.0 + baseH / 2.0;
        double top = centerY - barH / 2.0;
        return (barH, top);
    }

    public double GetBarScale(int barIndex)
    {
        double t = _elapsed - _delays[barIndex];
        // Before its delay passes, a bar rests at 0.2. Every pattern also returns 0.2 at t = 0, so
        // the bar does not jump when it starts.
        if (t < 0) return 0.2;

        return _patterns[barIndex] switch
        {
            Pattern.Wave => WavePattern(t),
            Pattern.Burst => BurstPattern(t),
            Pattern.Stutter => StutterPattern(t),
            _ => 0.2,
        };
    }

    // --- Patterns (cycle-based: (t % period) / period -> EaseInOut lerp) ---

    private static double WavePattern(double t)
    {
        const double period = 1.15;
        // p is the phase within the current cycle, in [0, 1). At t = 1.4, p is 0.25 / 1.15 ≈
        // 0.217, so the bar is still rising.
        double p = (t % period) / period;

        if (p < 0.5)
            return Lerp(0.2, 1.15, EaseInOut(p * 2));
        else
            return Lerp(1.15, 0.2, EaseInOut((p - 0.5) * 2));
    }

    private static double BurstPattern(double t)
    {
        const double period = 1.2;
        double p = (t % period) / period;

        // Burst rises to 1.2, dips to 0.7, peaks again at 1.2 and falls back to 0.2. Each segment
        // ends at the value where the next one begins.
        if (p < 0.3) return Lerp(0.2, 1.2, EaseInOut(p / 0.3));
        if (p < 0.5) return Lerp(1.2, 0.7, EaseInOut((p - 0.3) / 0.2));
        if (p < 0.7) return Lerp(0.7, 1.2, EaseInOut((p - 0.5) / 0.2));
        return Lerp(1.2, 0.2, EaseInOut((p - 0.7) / 0.3));
    }

    private static double StutterPattern(double t)
    {
        const double period = 1.5;
        double p = (t % period) / period;

        // Stutter holds at 0.2 for the first fifth of its cycle before climbing.
        if (p < 0.2) return 0.2;
        if (p < 0.35) return Lerp(0.2, 0.9, EaseInOut((p - 0.2) / 0.15));
        if (p < 0.5) return Lerp(0.9, 1.1, EaseInOut((p - 0.35) / 0.15));
        if (p < 0.65) return Lerp(1.1, 0.6, EaseInOut((p - 0.5) / 0.15));
        if (p < 0.8) return Lerp(0.6, 1.15, EaseInOut((p - 0.65) / 0.15));
        return Lerp(1.15, 0.2, EaseInOut((p - 0.8) / 0.2));
    }

    // --- Lerp / EaseInOut ---

    private static double Lerp(double a, double b, double t) => a + (b - a) * Math.Clamp(t, 0.0, 1.0);

    private static double EaseInOut(double t)
    {
        t = Math.Clamp(t, 0.0, 1.0);
        // This is a quadratic ease. Both branches give 0.5 at t = 0.5, so the curve is continuous,
        // and t = 0.25 yields 0.125.
        return t < 0.5 ? 2 * t * t : 1 - Math.Pow(-2 * t + 2, 2) / 2;
    }
}

/*
 * Draws a five-bar waveform in a fixed 14-by-16 canvas. Bars are laid out once and then resized
 * from a WaveformAnimation frame, or set to a static full-scale pose.
 */
using System.Windows.Controls;
using WelvaZa.Models;

namespace WelvaZa.Views.Controls;

public partial class WaveformIcon : UserControl
{
    private System.Windows.Shapes.Rectangle[] _bars = [];

    public WaveformIcon()
    {
        InitializeComponent();
        _bars = [Bar0, Bar1, Bar2, Bar3, Bar4];
        // Five white bars, BarWidth wide with BarGap between them, in a 14-by-16 box.
        WaveformCanvas.Width = 14;
        WaveformCanvas.Height = 16;
        for (var i = 0; i < _bars.Length; i++)
        {
            _bars[i].Width = WaveformAnimation.BarWidth;
            _bars[i].RadiusX = _bars[i].RadiusY = WaveformAnimation.CornerRadius;
            _bars[i].Fill = OrbColors.WhiteBrush;
            // Bars sit side by side, so bar 2's left edge is at 2 × (BarWidth + BarGap).
            Canvas.SetLeft(_bars[i], i * (WaveformAnimation.BarWidth + WaveformAnimation.BarGap));
        }
    }

    public void Update(WaveformAnimation wf)
    {
        for (var i = 0; i < 5; i++)
            SetBar(i, wf.GetBarScale(i));
    }

    public void ShowStatic()
    {
        for (var i = 0; i < 5; i++)
            SetBar(i, 1.0);
    }

    private void SetBar(int i, double scale)
    {
        // BarLayout supplies both the height and the top offset for this bar index and scale.
        var (h, t) = WaveformAnimation.BarLayout(i, scale);
        _bars[i].Height = h;
        Canvas.SetTop(_bars[i], t);
    }
}

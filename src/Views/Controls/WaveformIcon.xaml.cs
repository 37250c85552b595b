using System.Windows.Controls;
using WelvaZa.Models;

namespace WelvaZa.Views.Controls;

public partial class WaveformIcon : UserControl
{
    private System.Windows.Shapes.Rectangle[] _bars = [];

    public WaveformIcon()
    {
        InitializeComponent();
        // Array index is the bar index passed to GetBarScale and BarLayout; Update and ShowStatic
        // assume exactly five bars.
        _bars = [Bar0, Bar1, Bar2, Bar3, Bar4];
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
        var (h, t) = WaveformAnimation.BarLayout(i, scale);
        _bars[i].Height = h;
        Canvas.SetTop(_bars[i], t);
    }
}

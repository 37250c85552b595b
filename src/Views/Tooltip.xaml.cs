using System;
using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.Views;

public partial class Tooltip : UserControl
{
    private double _fadeOpacity;
    private double _fadeTarget;

    public Tooltip()
    {
        InitializeComponent();
    }

    /// <summary>Shows the tooltip with the given text at the position of the anchor element.</summary>
    public void Show(string text, UIElement anchor, Canvas parent)
    {
        TooltipText.Text = text;
        // Visibility must be set before Measure, because a collapsed element measures to zero
        // width.
        Visibility = Visibility.Visible;
        _fadeTarget = 1.0;

        // Position it to the left of the anchor, vertically centered
        Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        double tooltipWidth = DesiredSize.Width;

        Point anchorPos = anchor.TranslatePoint(new Point(0, 0), parent);
        Canvas.SetLeft(this, anchorPos.X - tooltipWidth - 8);
        // Vertically center: anchor top + (anchor height - tooltip height(20)) / 2
        double anchorHeight = anchor is FrameworkElement fe ? fe.Height : 30;
        // The 20 matches the Border height in the XAML.
        Canvas.SetTop(this, anchorPos.Y + (anchorHeight - 20) / 2);
    }

    public void Hide()
    {
        _fadeTarget = 0.0;
    }

    public bool UpdateFade(double dt)
    {
        // The return value says whether the fade is still moving, so the caller can keep ticking
        // while it returns true.
        if (Math.Abs(_fadeOpacity - _fadeTarget) > 0.01)
        {
            // A full 0-to-1 or 1-to-0 fade takes 150 ms.
            const double speed = 1.0 / 0.15; // 150ms
            _fadeOpacity = _fadeTarget > 0.5
                ? Math.Min(1.0, _fadeOpacity + dt * speed)
                : Math.Max(0.0, _fadeOpacity - dt * speed);
            Opacity = _fadeOpacity;
            // Hide only changes the target. The control collapses here, once the fade-out reaches
            // zero.
            if (_fadeOpacity <= 0.01) Visibility = Visibility.Collapsed;
            return true;
        }
        return false;
    }
}

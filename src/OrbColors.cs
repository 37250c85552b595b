/*
 * Defines the orb's fixed palette as WPF colors parsed from hex strings, plus frozen solid brushes
 * built from those colors. All of them are created once, when the class is first used.
 */
using System.Windows;
using System.Windows.Media;

namespace WelvaZa;

internal static class OrbColors
{
    /// <summary>
    /// Expects "#RRGGBB": it skips the first character and reads each two-digit pair as base 16, so
    /// "#897BD3" gives R=137, G=123, B=211. The result is always fully opaque, and a string that is
    /// too short throws during type initialization.
    /// </summary>
    private static Color C(string hex)
    {
        var r = Convert.ToByte(hex.Substring(1, 2), 16);
        var g = Convert.ToByte(hex.Substring(3, 2), 16);
        var b = Convert.ToByte(hex.Substring(5, 2), 16);
        return Color.FromRgb(r, g, b);
    }

    private static SolidColorBrush Freeze(SolidColorBrush brush)
    {
        // A frozen brush can no longer be changed, and any attempt to change it throws; every
        // caller shares this same instance.
        brush.Freeze();
        return brush;
    }

    // Colors
    public static readonly Color IdleButtonColor = C("#897BD3");
    public static readonly Color HoverButtonColor = C("#7260D4");
    public static readonly Color PanelBackgroundDark = C("#897BD3");
    public static readonly Color PanelBackgroundLight = C("#CAC5F1");
    public static readonly Color LightPanelText = C("#131919");
    public static readonly Color BackToBackHeader = C("#563FD4");
    public static readonly Color BackToBackPrimaryText = C("#13191E");
    public static readonly Color BackToBackSecondaryText = C("#6D7E8C");
    public static readonly Color BackToBackDivider = C("#C6D4DE");
    public static readonly Color GradientTop = C("#5C48D2");
    public static readonly Color GradientCenter = C("#3E3D98");
    public static readonly Color GradientBottom = C("#1C305E");
    public static readonly Color NavySolid = C("#000637");
    public static readonly Color DismissBackground = Colors.White;
    public static readonly Color DismissIcon = C("#13191E");
    public static readonly Color TooltipBackground = C("#080B0D");
    /// <summary>
    /// Alpha 77 of 255 is roughly 30% opaque white, the only color here with transparency.
    /// </summary>
    public static readonly Color EquatorDivider = Color.FromArgb(77, 255, 255, 255);

    // Frozen brushes (safe to share across threads)
    public static readonly SolidColorBrush IdleButtonBrush = Freeze(new SolidColorBrush(IdleButtonColor));
    /// <summary>
    /// Static initializers run in textual order, so these brushes must stay below the colors they
    /// read. Moved above them, a brush would capture a default transparent black color.
    /// </summary>
    public static readonly SolidColorBrush HoverButtonBrush = Freeze(new SolidColorBrush(HoverButtonColor));
    public static readonly SolidColorBrush DarkPanelBrush = Freeze(new SolidColorBrush(PanelBackgroundDark));
    public static readonly SolidColorBrush LightPanelBrush = Freeze(new SolidColorBrush(PanelBackgroundLight));
    public static readonly SolidColorBrush LightPanelTextBrush = Freeze(new SolidColorBrush(LightPanelText));
    public static readonly SolidColorBrush WhiteBrush = Freeze(new SolidColorBrush(Colors.White));
    public static readonly SolidColorBrush TooltipBrush = Freeze(new SolidColorBrush(TooltipBackground));
    public static readonly SolidColorBrush BackToBackHeaderBrush = Freeze(new SolidColorBrush(BackToBackHeader));
    public static readonly SolidColorBrush BackToBackPrimaryBrush = Freeze(new SolidColorBrush(BackToBackPrimaryText));
    public static readonly SolidColorBrush BackToBackSecondaryBrush = Freeze(new SolidColorBrush(BackToBackSecondaryText));
    public static readonly SolidColorBrush BackToBackDividerBrush = Freeze(new SolidColorBrush(BackToBackDivider));
    public static readonly SolidColorBrush DismissIconBrush = Freeze(new SolidColorBrush(DismissIcon));
}

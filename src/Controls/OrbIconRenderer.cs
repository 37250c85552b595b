/*
 * Builds WPF Path shapes that draw small glyphs for the orb UI. CreateIcon and CreateStrokedIcon
 * both take their geometry from GetGeometry, which parses path markup again on each call, so every
 * Path gets its own Geometry object. The two methods differ only in painting: one fills the glyph,
 * the other strokes it with rounded ends. Stretch.Uniform scales the glyph's own coordinate extent
 * to fit the requested square without distortion, so the markup's coordinates never need to match
 * the size. IsStrokedIcon returns false for every icon, and GetIconSize returns 15 for every icon.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using WelvaZa.Models;

namespace WelvaZa.Controls;

internal static class OrbIconRenderer
{
    /// <summary>
    /// With the default size of 16 the glyph sits in a 16×16 box and keeps its aspect ratio, so a
    /// glyph wider than it is tall fills the width and leaves vertical slack. The centre alignments
    /// keep it centred when the parent offers more room than size. An icon with no case in
    /// GetGeometry renders as a solid filled square.
    /// </summary>
    public static Path CreateIcon(OrbIcon icon, Brush fill, double size = 16.0)
    {
        var path = new Path
        {
            Data = GetGeometry(icon),
            Fill = fill,
            Stretch = Stretch.Uniform,
            Width = size,
            Height = size,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        return path;
    }

    /// <summary>
    /// Size of the in-button ghost icon.
    /// </summary>
    public static double GetIconSize(OrbIcon icon) => icon switch
    {
        OrbIcon.Checkmark => 15.0,
        OrbIcon.Xmark => 15.0,
        OrbIcon.ArrowUpRight => 15.0,
        _ => 15.0
    };


    /// <summary>
    /// Inner-panel glyph geometry.
    /// </summary>
    public static Geometry GetGeometry(OrbIcon icon) => icon switch
    {
        OrbIcon.Checkmark => CheckmarkGeometry(),
        OrbIcon.Xmark => XmarkGeometry(),
        OrbIcon.ArrowUpRight => ArrowUpRightGeometry(),
        _ => new RectangleGeometry(new Rect(0, 0, 16, 16))
    };

    /// <summary>
    /// Unlike the x glyph, whose F1 prefix selects the Nonzero rule so that the overlap of its two
    /// figures stays filled, this markup has no prefix and uses the default EvenOdd rule. Its
    /// single closed figure fills the same way under either rule.
    /// </summary>
    private static Geometry CheckmarkGeometry() =>
        Geometry.Parse("M35.6445-0.878906C37.5488-0.878906 39.0625-1.70898 40.1367-3.36914L75.7324-59.668C76.5625-60.9375 76.8555-61.9629 76.8555-62.9883C76.8555-65.3809 75.293-66.9922 72.8516-66.9922C71.0938-66.9922 70.1172-66.4062 69.043-64.6973L35.4492-10.791L17.7734-34.6191C16.6504-36.1328 15.5762-36.7676 13.9648-36.7676C11.5234-36.7676 9.76562-35.0586 9.76562-32.6172C9.76562-31.5918 10.2051-30.4688 11.0352-29.3945L31.0059-3.4668C32.373-1.70898 33.7402-0.878906 35.6445-0.878906Z");

    /// <summary>Filled "x" glyph.</summary>
    private static Geometry XmarkGeometry() =>
        Geometry.Parse("F1 M64.4043-64.7461L10.8887-11.2305C9.42383-9.76562 9.375-7.17773 10.8887-5.66406C12.4512-4.15039 14.9902-4.15039 16.5039-5.66406L69.9707-59.1309C71.4844-60.6445 71.5332-63.2324 69.9707-64.7461C68.4082-66.2109 65.918-66.2598 64.4043-64.7461ZM69.9707-11.2305L16.5039-64.7461C14.9902-66.2109 12.4023-66.2598 10.8887-64.7461C9.42383-63.1836 9.42383-60.6445 10.8887-59.1309L64.4043-5.66406C65.8691-4.15039 68.457-4.15039 69.9707-5.66406C71.4844-7.22656 71.4844-9.76562 69.9707-11.2305Z");

    /// <summary>North-east arrow glyph.</summary>
    private static Geometry ArrowUpRightGeometry() =>
        Geometry.Parse("M11.0352-7.95898C12.6465-6.39648 14.8926-6.34766 16.5527-7.95898L54.0039-45.4102L62.207-54.248C63.623-55.7129 63.623-57.7148 62.207-59.1309C60.7422-60.5957 58.7402-60.5957 57.2754-59.1309L48.4375-51.0254L10.9863-13.5254C9.32617-11.8652 9.375-9.61914 11.0352-7.95898ZM58.6914-32.5684L58.6914-21.0449C58.6914-18.9941 60.498-17.0898 62.6953-17.0898C64.7949-17.0898 66.6504-18.8477 66.6504-21.2402L66.6504-59.3262C66.6504-61.8164 65.0391-63.5742 62.4023-63.5742L24.3164-63.5742C21.8262-63.5742 20.2148-61.7188 20.2148-59.5703C20.2148-57.4707 22.0703-55.6641 24.1211-55.6641L35.4492-55.6641L59.7656-56.543Z");

    /// <summary>
    /// Creates a stroked-only icon path.
    /// </summary>
    public static Path CreateStrokedIcon(OrbIcon icon, Brush stroke, double strokeThickness = 2.0, double size = 14.0)
    {
        // The same outline geometry that CreateIcon fills is stroked here, so the result traces
        // the edges of each shape rather than a centre line. No Fill is set, so the inside stays
        // transparent. Round caps and joins soften the ends and corners of each figure.
        var path = new Path
        {
            Data = GetGeometry(icon),
            Stroke = stroke,
            StrokeThickness = strokeThickness,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round,
            Stretch = Stretch.Uniform,
            Width = size,
            Height = size,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        return path;
    }

    /// <summary>
    /// Returns true if this icon should be rendered as a stroked path rather than filled.
    /// </summary>
    public static bool IsStrokedIcon(OrbIcon icon) => false;
}

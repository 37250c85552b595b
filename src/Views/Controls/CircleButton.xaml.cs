/*
 * A clickable circle that draws an OrbIcon glyph and reports presses and hover changes as bubbling
 * routed events. Changes to IconType and BackgroundBrush are pushed into the named XAML elements
 * by property-change callbacks. A left mouse press on the border and a UI Automation Invoke on the
 * peer both raise the same ButtonClicked event, so handlers cannot tell which one fired it. Each
 * hover change updates IsHovered before raising ButtonHoverChanged, so handlers read the new
 * state.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WelvaZa.Controls;
using WelvaZa.Models;

namespace WelvaZa.Views.Controls;

public partial class CircleButton : UserControl
{
    /// <summary>
    /// The icon drawn inside the circle. Bind a property to adapt the icon
    /// when the Orb's layout changes (split between two meetings, etc.).
    /// </summary>
    public static readonly DependencyProperty IconTypeProperty =
        DependencyProperty.Register(nameof(IconType), typeof(OrbIcon), typeof(CircleButton),
            new PropertyMetadata(OrbIcon.ArrowUpRight, OnIconTypeChanged));

    /// <summary>
    /// Visual override for the circle's fill. When null (default), the XAML's
    /// <c>ButtonBg</c> SolidColorBrush is used. When non-null, the supplied
    /// brush is applied directly to the Border's Background.
    /// </summary>
    public static readonly DependencyProperty BackgroundBrushProperty =
        DependencyProperty.Register(nameof(BackgroundBrush), typeof(Brush), typeof(CircleButton),
            new PropertyMetadata(null, OnBackgroundBrushChanged));

    public OrbIcon IconType
    {
        get => (OrbIcon)GetValue(IconTypeProperty);
        set => SetValue(IconTypeProperty, value);
    }

    public Brush? BackgroundBrush
    {
        get => (Brush?)GetValue(BackgroundBrushProperty);
        set => SetValue(BackgroundBrushProperty, value);
    }

    public CircleButton()
    {
        InitializeComponent();
        // The default IconType value does not trigger OnIconTypeChanged, so the initial icon has
        // to be drawn here. It must come after InitializeComponent, because ApplyIcon writes to
        // the IconPath element that InitializeComponent creates.
        ApplyIcon();
    }

    // -- Routed events --

    public static readonly RoutedEvent ButtonClickedEvent = EventManager.RegisterRoutedEvent(
        nameof(ButtonClicked), RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(CircleButton));

    public event RoutedEventHandler ButtonClicked
    {
        add => AddHandler(ButtonClickedEvent, value);
        remove => RemoveHandler(ButtonClickedEvent, value);
    }

    public static readonly RoutedEvent ButtonHoverChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(ButtonHoverChanged), RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(CircleButton));

    public event RoutedEventHandler ButtonHoverChanged
    {
        add => AddHandler(ButtonHoverChangedEvent, value);
        remove => RemoveHandler(ButtonHoverChangedEvent, value);
    }

    /// <summary>
    /// Set only by the mouse enter and leave handlers, each time just before ButtonHoverChanged is
    /// raised.
    /// </summary>
    public bool IsHovered { get; private set; }

    /// <summary>
    /// Returns the inner Border itself, not the UserControl.
    /// </summary>
    public Border AnchorElement => ButtonBorder;

    /// <summary>
    /// Raises the routed ButtonClicked event without a WPF mouse event,
    /// e.g. from UI Automation's Invoke pattern.
    /// </summary>
    internal void RaiseButtonClicked()
    {
        RaiseEvent(new RoutedEventArgs(ButtonClickedEvent, this));
    }

    // -- Private --

    private static void OnIconTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is CircleButton c) c.ApplyIcon();
    }

    private void ApplyIcon()
    {
        // The geometry and a single size both come from OrbIconRenderer. The size is used for both
        // width and height, so the icon box is always square.
        IconPath.Data = OrbIconRenderer.GetGeometry(IconType);

        var size = OrbIconRenderer.GetIconSize(IconType);
        IconPath.Width = size;
        IconPath.Height = size;

        // Stroked icons get a white 2.0 outline with round caps and joins and no fill. Filled
        // icons get a white fill and no stroke. Each branch clears the other brush, because
        // IconType can switch between the two kinds and a leftover fill or stroke from the
        // previous icon would still be drawn.
        if (OrbIconRenderer.IsStrokedIcon(IconType))
        {
            IconPath.Fill = null;
            IconPath.Stroke = Brushes.White;
            IconPath.StrokeThickness = 2.0;
            IconPath.StrokeStartLineCap = PenLineCap.Round;
            IconPath.StrokeEndLineCap = PenLineCap.Round;
            IconPath.StrokeLineJoin = PenLineJoin.Round;
        }
        else
        {
            IconPath.Fill = Brushes.White;
            IconPath.Stroke = null;
        }
    }

    private static void OnBackgroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not CircleButton c) return;
        // null = restore the XAML's ButtonBg; non-null = override.
        // ButtonBorder.Background can only host ONE brush at a time, so the
        // two paths are mutually exclusive — setting one discards the other.
        if (e.NewValue is Brush b)
            c.ButtonBorder.Background = b;
        else
            c.ButtonBorder.Background = c.ButtonBg;
    }

    /// <summary>
    /// One factor is applied to both axes, so the circle keeps its shape. For example, 0.5 halves
    /// both the rendered width and height, and 1.0 restores the size from the layout.
    /// </summary>
    public void SetScale(double scale)
    {
        ButtonScale.ScaleX = ButtonScale.ScaleY = scale;
    }

    // -- Event handlers --

    private void ButtonBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        RaiseEvent(new RoutedEventArgs(ButtonClickedEvent, this));
        // Marking the press handled stops it from bubbling further as a mouse event, so only the
        // routed ButtonClicked reaches ancestors. The click fires on press, not on release.
        e.Handled = true;
    }

    private void ButtonBorder_MouseEnter(object sender, MouseEventArgs e)
    {
        IsHovered = true;
        RaiseEvent(new RoutedEventArgs(ButtonHoverChangedEvent, this));
    }

    private void ButtonBorder_MouseLeave(object sender, MouseEventArgs e)
    {
        IsHovered = false;
        RaiseEvent(new RoutedEventArgs(ButtonHoverChangedEvent, this));
    }

    // -- Automation --

    protected override AutomationPeer OnCreateAutomationPeer()
        => new CircleButtonAutomationPeer(this);
}

public sealed class CircleButtonAutomationPeer : FrameworkElementAutomationPeer, IInvokeProvider
{
    public CircleButtonAutomationPeer(CircleButton owner) : base(owner)
    {
    }

    /// <summary>
    /// Automation clients see the class name "CircleButton" and the control type Button, so screen
    /// readers announce the control as a button.
    /// </summary>
    protected override string GetClassNameCore() => "CircleButton";

    protected override AutomationControlType GetAutomationControlTypeCore()
        => AutomationControlType.Button;

    public override object? GetPattern(PatternInterface patternInterface)
    {
        // The peer is its own Invoke provider, so an automation client that asks for the Invoke
        // pattern ends up calling Invoke below. Every other pattern falls back to the base peer.
        if (patternInterface == PatternInterface.Invoke)
            return this;
        return base.GetPattern(patternInterface);
    }

    public void Invoke()
    {
        // Following the UI Automation convention, a disabled control rejects Invoke with
        // ElementNotEnabledException instead of doing nothing.
        if (!IsEnabled())
            throw new ElementNotEnabledException();

        var owner = (CircleButton)Owner;
        // Automation calls can arrive off the UI thread, so the event is marshalled to the owner's
        // dispatcher. Dispatcher.Invoke is synchronous, so this method returns only after the
        // ButtonClicked handlers have run.
        owner.Dispatcher.Invoke(() => owner.RaiseButtonClicked());
    }
}

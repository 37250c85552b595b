/*
 * A button that raises a bubbling DismissClicked routed event on a left mouse press. It grows
 * slightly while the pointer is over its border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelvaZa.Controls;

namespace WelvaZa.Views.Controls;

public partial class DismissButton : UserControl
{
    public DismissButton()
    {
        InitializeComponent();
    }

    // -- Routed events --

    public static readonly RoutedEvent DismissClickedEvent = EventManager.RegisterRoutedEvent(
        nameof(DismissClicked), RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(DismissButton));

    public event RoutedEventHandler DismissClicked
    {
        add => AddHandler(DismissClickedEvent, value);
        remove => RemoveHandler(DismissClickedEvent, value);
    }

    // -- Event handlers --

    private void ButtonBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        RaiseEvent(new RoutedEventArgs(DismissClickedEvent, this));
        // Marking the press handled keeps the raw mouse event from bubbling further, so ancestors
        // see only DismissClicked.
        e.Handled = true;
    }

    private void ButtonBorder_MouseEnter(object sender, MouseEventArgs e)
    {
        // A scale of 1.05 enlarges the button by 5% while hovered. Leaving resets it to exactly
        // 1.0.
        HoverScale.ScaleX = HoverScale.ScaleY = 1.05;
    }

    private void ButtonBorder_MouseLeave(object sender, MouseEventArgs e)
    {
        HoverScale.ScaleX = HoverScale.ScaleY = 1.0;
    }
}

/*
 * Hosts three alternative layouts, Dark, Light and BackToBack, and shows one at a time according
 * to PanelStyle. Each dependency property has a change callback that pushes the new value straight
 * into named XAML elements. Title and subtitle go into both the Dark and the Light blocks, so
 * switching style shows matching text. Attendees and ShowAvatars are forwarded to the embedded
 * AvatarRow, while the public Set methods write to elements directly and bypass the properties.
 * Callbacks run only when a value changes from its default, so until a property is set its
 * elements show what the XAML declares.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using WelvaZa.Models;

namespace WelvaZa.Views.Layout;

public partial class PanelContent : UserControl
{
    /// <summary>
    /// The type is nullable so null can mean no style. The null default never invokes the callback,
    /// so the XAML decides the initial layout visibility.
    /// </summary>
    public static readonly DependencyProperty PanelStyleProperty =
        DependencyProperty.Register(nameof(PanelStyle), typeof(PanelStyle?), typeof(PanelContent),
            new PropertyMetadata(null, OnPanelStyleChanged));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(PanelContent),
            new PropertyMetadata("", OnTitleChanged));

    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(PanelContent),
            new PropertyMetadata("", OnSubtitleChanged));

    public static readonly DependencyProperty AttendeesProperty =
        DependencyProperty.Register(nameof(Attendees), typeof(OrbAttendee[]), typeof(PanelContent),
            new PropertyMetadata(Array.Empty<OrbAttendee>(), OnAttendeesChanged));

    /// <summary>
    /// WPF does not call the callback for the default value of false. The avatar row's starting
    /// visibility therefore comes from the XAML until ShowAvatars changes.
    /// </summary>
    public static readonly DependencyProperty ShowAvatarsProperty =
        DependencyProperty.Register(nameof(ShowAvatars), typeof(bool), typeof(PanelContent),
            new PropertyMetadata(false, OnShowAvatarsChanged));

    public static readonly DependencyProperty CurrentMeetingTitleProperty =
        DependencyProperty.Register(nameof(CurrentMeetingTitle), typeof(string), typeof(PanelContent),
            new PropertyMetadata("", OnCurrentMeetingTitleChanged));

    public static readonly DependencyProperty NextMeetingTitleProperty =
        DependencyProperty.Register(nameof(NextMeetingTitle), typeof(string), typeof(PanelContent),
            new PropertyMetadata("", OnNextMeetingTitleChanged));

    public static readonly DependencyProperty CountdownTextProperty =
        DependencyProperty.Register(nameof(CountdownText), typeof(string), typeof(PanelContent),
            new PropertyMetadata("", OnCountdownTextChanged));

    public PanelStyle? PanelStyle
    {
        get => (PanelStyle?)GetValue(PanelStyleProperty);
        set => SetValue(PanelStyleProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }

    public OrbAttendee[] Attendees
    {
        get => (OrbAttendee[])GetValue(AttendeesProperty);
        set => SetValue(AttendeesProperty, value);
    }

    public bool ShowAvatars
    {
        get => (bool)GetValue(ShowAvatarsProperty);
        set => SetValue(ShowAvatarsProperty, value);
    }

    public string CurrentMeetingTitle
    {
        get => (string)GetValue(CurrentMeetingTitleProperty);
        set => SetValue(CurrentMeetingTitleProperty, value);
    }

    public string NextMeetingTitle
    {
        get => (string)GetValue(NextMeetingTitleProperty);
        set => SetValue(NextMeetingTitleProperty, value);
    }

    public string CountdownText
    {
        get => (string)GetValue(CountdownTextProperty);
        set => SetValue(CountdownTextProperty, value);
    }

    public PanelContent()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only the Dark layout's margin changes. The Light and BackToBack layouts keep theirs.
    /// </summary>
    public void SetContentMargin(Thickness margin)
    {
        DarkLayout.Margin = margin;
    }

    /// <summary>
    /// Sets horizontal margins on the Light text stack only, and keeps top and bottom at zero.
    /// </summary>
    public void SetTextMargins(double left, double right)
    {
        LightTextStack.Margin = new Thickness(left, 0, right, 0);
    }

    /// <summary>
    /// Writes the Light subtitle directly without going through Subtitle, so the Dark subtitle and
    /// the automation names are not updated. The next change to Subtitle overwrites this text. If
    /// Subtitle is then set to its current value, no callback fires and this text stays.
    /// </summary>
    public void SetSubtitleText(string text)
    {
        LightSubtitleBlock.Text = text;
    }

    private static void OnPanelStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PanelContent self) return;
        // All three layouts are collapsed first, so afterwards exactly one is visible. None is
        // visible when the new value is null or is not one of the three cases.
        self.DarkLayout.Visibility = Visibility.Collapsed;
        self.LightLayout.Visibility = Visibility.Collapsed;
        self.BackToBackLayout.Visibility = Visibility.Collapsed;
        // e.NewValue holds a boxed PanelStyle or null, and the as cast unboxes it into the
        // nullable for the switch.
        switch (e.NewValue as WelvaZa.Models.PanelStyle?)
        {
            case WelvaZa.Models.PanelStyle.Dark:
                self.DarkLayout.Visibility = Visibility.Visible;
                break;
            case WelvaZa.Models.PanelStyle.Light:
                self.LightLayout.Visibility = Visibility.Visible;
                break;
            case WelvaZa.Models.PanelStyle.BackToBack:
                self.BackToBackLayout.Visibility = Visibility.Visible;
                break;
        }
    }

    private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PanelContent self) return;
        // A null assignment becomes an empty string, so the text blocks never receive null.
        string raw = e.NewValue as string ?? "";
        // The truncation is computed once, with 60 passed to TruncateTitle, and both layouts show
        // the same result.
        string truncated = OrbTextUtils.TruncateTitle(raw, 60);
        self.DarkTitleBlock.Text = truncated;
        self.LightTitleBlock.Text = truncated;
        // Screen readers get the full, untruncated title.
        AutomationProperties.SetName(self.DarkTitleBlock, raw);
        AutomationProperties.SetName(self.LightTitleBlock, raw);
    }

    private static void OnSubtitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PanelContent self) return;
        string text = e.NewValue as string ?? "";
        self.DarkSubtitleBlock.Text = text;
        self.LightSubtitleBlock.Text = text;
        // Unlike the title, the subtitle uses the same string for its visible text and its
        // automation name.
        AutomationProperties.SetName(self.DarkSubtitleBlock, text);
        AutomationProperties.SetName(self.LightSubtitleBlock, text);
    }

    private static void OnAttendeesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PanelContent self) return;
        // Null is replaced by an empty array, so AvatarRow always receives a non-null value.
        self.AvatarRowControl.Attendees = e.NewValue as OrbAttendee[] ?? Array.Empty<OrbAttendee>();
    }

    private static void OnShowAvatarsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PanelContent self) return;
        // Collapsed, unlike Hidden, makes the row take no layout space while it is not shown.
        self.AvatarRowControl.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
    }

    private static void OnCurrentMeetingTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PanelContent self) return;
        // Unlike Title, these meeting titles are written as given, with no truncation and no
        // automation name set here.
        self.CurrentTitleRun.Text = e.NewValue as string ?? "";
    }

    private static void OnNextMeetingTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PanelContent self) return;
        self.NextTitleRun.Text = e.NewValue as string ?? "";
    }

    private static void OnCountdownTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PanelContent self) return;
        string text = e.NewValue as string ?? "";
        self.CountdownBlock.Text = text;
        // The countdown's automation name follows each text change, so screen readers can read the
        // current value.
        AutomationProperties.SetName(self.CountdownBlock, text);
    }
}

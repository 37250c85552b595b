/*
 * Renders a horizontal strip of overlapping circular avatars for a list of attendees. Setting
 * Attendees triggers OnAttendeesChanged, which rebuilds AvatarPanel from scratch with up to eight
 * circles from CreateAvatarCircle and then a "+N" badge for the rest. Each circle starts as a
 * colored disc with initials. ApplyImage then switches it to the attendee's photo, either at once
 * or when the photo's download completes.
 */
using System;
using System.Windows;
using WelvaZa.Models;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace WelvaZa.Views.Controls;

public partial class AvatarRow : UserControl
{
    /// <summary>
    /// The callback fires only when a different value is assigned. Arrays compare by reference, so
    /// editing the current array in place does not rebuild the row.
    /// </summary>
    public static readonly DependencyProperty AttendeesProperty =
        DependencyProperty.Register(nameof(Attendees), typeof(OrbAttendee[]), typeof(AvatarRow),
            new PropertyMetadata(Array.Empty<OrbAttendee>(), OnAttendeesChanged));

    public OrbAttendee[] Attendees
    {
        get => (OrbAttendee[])GetValue(AttendeesProperty);
        set => SetValue(AttendeesProperty, value);
    }

    public AvatarRow()
    {
        InitializeComponent();
    }

    private static void OnAttendeesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is AvatarRow self) self.Populate();
    }

    private void Populate()
    {
        // Every change rebuilds the row from nothing, so earlier circles and the badge are
        // discarded rather than updated.
        AvatarPanel.Children.Clear();

        OrbAttendee[]? attendees = Attendees;
        // Attendees can be null when it is set explicitly. Null and empty both leave the panel
        // empty.
        if (attendees == null || attendees.Length == 0) return;

        // Show up to 8 avatars, with an "+N" overflow badge.
        int maxVisible = 8;
        int showCount = Math.Min(attendees.Length, maxVisible);

        for (int i = 0; i < showCount; i++)
        {
            Border circle = CreateAvatarCircle(attendees[i], i);
            AvatarPanel.Children.Add(circle);
        }

        if (attendees.Length > maxVisible)
        {
            // With 11 attendees, showCount is 8 and overflow is 3, so the badge reads "+3".
            int overflow = attendees.Length - maxVisible;
            // At least one circle always precedes the badge here, so its -8 left margin overlaps
            // the last avatar. The badge keeps the default z-index of 0, so it is drawn beneath
            // that circle.
            var badge = new Border
            {
                Width = 32,
                Height = 32,
                CornerRadius = new CornerRadius(16),
                Background = Brushes.White,
                BorderBrush = OrbColors.WhiteBrush,
                BorderThickness = new Thickness(2),
                Margin = new Thickness(showCount > 0 ? -8 : 0, 0, 0, 0),
                Child = new TextBlock
                {
                    Text = $"+{overflow}",
                    Foreground = Brushes.Black,
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                },
            };
            // The automation id and name let UI automation find the badge and read the same +N
            // text.
            AutomationProperties.SetAutomationId(badge, "AttendeeOverflowBadge");
            AutomationProperties.SetName(badge, $"+{overflow}");
            AvatarPanel.Children.Add(badge);
        }
    }

    /// <summary>
    /// Builds one 32-unit circle. The index decides how the circle overlaps its neighbor and where
    /// it stacks.
    /// </summary>
    private static Border CreateAvatarCircle(OrbAttendee attendee, int index)
    {
        var border = new Border
        {
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(16),
            Background = OrbColors.IdleButtonBrush,
            BorderBrush = OrbColors.WhiteBrush,
            BorderThickness = new Thickness(2),
            Margin = new Thickness(index > 0 ? -8 : 0, 0, 0, 0),
        };
        // Earlier avatars get a higher z-index (100, 99, 98 and so on), so each circle covers the
        // part of its right-hand neighbor that the -8 margin overlaps.
        Panel.SetZIndex(border, 100 - index);

        var initials = new TextBlock
        {
            Text = attendee.GetInitials(),
            Foreground = Brushes.White,
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        border.Child = initials;

        // Live-avatar path: colored circle with initials first, then
        // swap in the fetched image as a brush once it has arrived and decoded.
        if (!string.IsNullOrWhiteSpace(attendee.ProfileImageUrl))
        {
            try
            {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                // A relative or malformed URL makes the Uri constructor throw, and the catch below
                // absorbs it.
                bmp.UriSource = new Uri(attendee.ProfileImageUrl);
                // OnLoad reads the whole image into memory when loading finishes, so the source is
                // not held open afterwards.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.DecodePixelWidth = 64;  // decode at 2x of the 32dp circle
                bmp.EndInit();

                // A remote source is still downloading after EndInit. The handlers attached here
                // swap the photo in later, and a failed download only writes a console line, so
                // the initials stay.
                if (bmp.IsDownloading)
                {
                    bmp.DownloadCompleted += (_, _) => ApplyImage(border, bmp);
                    bmp.DownloadFailed += (_, e) =>
                        System.Console.WriteLine($"[Avatar] Download failed for {attendee.ProfileImageUrl}: {e.ErrorException?.Message}");
                }
                else
                {
                    // The image is already available here, so it is applied immediately.
                    ApplyImage(border, bmp);
                }
            }
            catch
            {
                // Leave the colored+initials circle visible on any error
            }
        }

        return border;
    }

    private static void ApplyImage(Border border, BitmapImage bmp)
    {
        // UniformToFill scales the photo to cover the whole circle and crops the overflow, and the
        // rounded border gives it the circular shape.
        border.Background = new ImageBrush(bmp) { Stretch = Stretch.UniformToFill };
        // Removing the initials TextBlock keeps the letters from drawing over the photo.
        border.Child = null;
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelvaZa.Models;
using WelvaZa.Views.Controls;
using Microsoft.Win32;

namespace WelvaZa;

public partial class OrbWindow : Window
{
    /// <summary>
    /// Width of the capsule in device-independent units, driven by a damped spring toward
    /// _springTarget: 10 for the crescent, 64 for the expanded orb, 376 for the full panel.
    /// </summary>
    private double _springValue;
    private double _springTarget;
    private double _springVelocity;
    private bool _springActive;
    /// <summary>
    /// Hover progress from 0 to 1. It is a timed ease rather than a spring and only sets the width
    /// while the spring rests near idle.
    /// </summary>
    private double _hoverValue;
    private double _hoverTarget;
    private double _hoverElapsed;
    private readonly Stopwatch _stopwatch = new();

    // Anchor: right edge + center Y (fraction of working area height)
    private double _anchorRight;          // screen X of right edge
    /// <summary>
    /// The vertical position is stored as a fraction of the work area so the orb keeps its relative
    /// place when the display resolution or work area changes.
    /// </summary>
    private double _anchorCenterYPercent = 0.5; // center Y as fraction of working area
    private double _anchorCenterY;        // actual center Y in screen coordinates (updated on display change)

    // Design constants
    private const double Mass = 1.0;
    /// <summary>
    /// With Mass 1 the critical damping is 2·√185.6 ≈ 27.2. Damping 24 is below that, so the spring
    /// overshoots its target slightly before settling.
    /// </summary>
    private const double Stiffness = 185.6;
    private const double Damping = 24.0;
    private const double OrbWidth = 64.0;
    private const double OrbHeight = 128.0;
    /// <summary>
    /// Total window width. The window never resizes; the orb and panel are positioned and clipped
    /// inside this fixed width instead.
    /// </summary>
    private const double MaxWidth = 376.0;    // OrbWidth (64) + 312 panel extension
    private const double IdleWidth = 10.0;
    private const double HoverWidth = 23.0;
    /// <summary>
    /// IdleWidth and HoverWidth set the crescent width; these set its height. At idle the clip is
    /// inset (128 − 76) / 2 = 26 from the top and bottom.
    /// </summary>
    private const double IdleHeight = 76.0;  // ~0.6 of OrbHeight
    private const double HoverHeight = 108.0; // ~0.84 of OrbHeight
    private const double HoverDuration = 0.1;
    private const double ButtonHoverDuration = 0.12; // seconds, slightly longer than orb hover
    private const double ButtonHoverScale = 1.05;
    private double _buttonHoverValue;
    private double _buttonHoverElapsed;
    private double _buttonHoverTarget;
    private CircleButton? _hoveredButton;

    private readonly WaveformAnimation _waveform = new();

    // Timers
    private System.Windows.Threading.DispatcherTimer? _collapseTimer;
    private System.Windows.Threading.DispatcherTimer? _countdownTimer;
    private readonly Models.OrbViewModel _vm = new();

    // Drag state
    private bool _isMouseDown;
    private bool _isDragging;
    private double _dragStartMouseY;
    private double _dragStartAnchorCenterY;
    /// <summary>
    /// Pixels of vertical movement before a press turns into a drag. Under this, releasing the
    /// button counts as a tap.
    /// </summary>
    private const double DragThreshold = 5.0;

    // IPC
    private IpcServer? _ipc;

    // Shake
    private double _shakeOffset;
    private double _shakeTimer;
    /// <summary>
    /// −1 means no shake is running. Values 0 to 5 step through the damped offsets in OnRender.
    /// </summary>
    private int _shakeStep = -1;
    private const double ShakeDistance = 8.0;
    private const double ShakeStepDuration = 0.05;

    // Diagnostics context: inside-meeting expanded surface visible.
    private bool _isInMeetingContext;

    // Drop shadow
    private readonly System.Windows.Media.Effects.DropShadowEffect _defaultShadow = new()
    {
        Color = Colors.White,
        Opacity = 0.5,
        BlurRadius = 4.0,
        ShadowDepth = 1.0,
        Direction = 180
    };

    public OrbWindow()
    {
        InitializeComponent();
    }

    internal void SetIpcServer(IpcServer ipc)
    {
        _ipc = ipc;
    }

    /// <summary>
    /// Runs once the HWND exists and before the window is first shown, so the extended styles apply
    /// from the start.
    /// </summary>
    private void Window_SourceInitialized(object? sender, EventArgs e)
    {
        // Keep the window from taking focus and out of the taskbar / Alt-Tab
        var hwnd = new WindowInteropHelper(this).Handle;
        var exStyle = NativeMethods.GetWindowLongPtr(hwnd, -20); // GWL_EXSTYLE
        // NOACTIVATE stops clicks on the orb from taking focus from the user's current app.
        // TOOLWINDOW keeps it out of Alt-Tab.
        exStyle |= (nint)(0x08000000 | 0x80); // WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW
        NativeMethods.SetWindowLongPtr(hwnd, -20, exStyle);
    }

    private void Window_Loaded(object? sender, RoutedEventArgs e)
    {
        // Position orb on screen
        var screenBounds = SystemParameters.WorkArea;
        _anchorRight = screenBounds.Right;
        // Same anchoring as SystemEvents_DisplaySettingsChanged. It is repeated here so the fields
        // are set before the first ApplyVisualState.
        _anchorCenterY = screenBounds.Top + screenBounds.Height * _anchorCenterYPercent;

        // Initial state: idle
        _springValue = IdleWidth;
        _springTarget = IdleWidth;
        _springVelocity = 0;
        _hoverValue = 0;
        _hoverTarget = 0;
        // Setting elapsed to the full duration marks the hover ease as finished, so OnRender does
        // not animate it.
        _hoverElapsed = HoverDuration;

        // Setup orb interactions
        OrbContainer.MouseLeftButtonDown += Orb_MouseLeftButtonDown;
        OrbContainer.MouseMove += Orb_MouseMove;
        OrbContainer.MouseLeftButtonUp += Orb_MouseLeftButtonUp;
        OrbContainer.MouseEnter += Orb_MouseEnter;
        OrbContainer.MouseLeave += Orb_MouseLeave;

        // Setup button clicks
        PrimaryButton.ButtonClicked += CircleButton_Clicked;
        TopButton.ButtonClicked += CircleButton_Clicked;
        BottomButton.ButtonClicked += CircleButton_Clicked;
        PrimaryButton.ButtonHoverChanged += CircleButton_HoverChanged;
        TopButton.ButtonHoverChanged += CircleButton_HoverChanged;
        BottomButton.ButtonHoverChanged += CircleButton_HoverChanged;
        // A dismiss tap goes through HandleAction so it is logged like the other clicks.
        DismissBtn.DismissClicked += (_, _) => HandleAction(OrbAction.DismissTapped);

        // Handle display changes
        SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
        SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

        ApplyVisualState();

        _stopwatch.Start();
        // Seeds the previous-frame time so the first frame's delta is measured from here, not from
        // zero.
        _lastTickMs = _stopwatch.ElapsedMilliseconds;
        // CompositionTarget.Rendering fires once per composed frame.
        System.Windows.Media.CompositionTarget.Rendering += OnRender;
    }

    /// <summary>
    /// Rendering and SystemEvents are static events. Without unsubscribing, they keep this window
    /// reachable after it closes.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        System.Windows.Media.CompositionTarget.Rendering -= OnRender;
        SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        _collapseTimer?.Stop();
        _countdownTimer?.Stop();
        base.OnClosed(e);
    }

    private long _lastTickMs;

    private void OnRender(object? sender, EventArgs e)
    {
        long currentMs = _stopwatch.ElapsedMilliseconds;
        // Frame delta in seconds, measured from the stopwatch rather than assumed from the refresh
        // rate.
        double currentTime = (currentMs - _lastTickMs) / 1000.0;
        _lastTickMs = currentMs;

        // Guard against dropped frames or startup spikes producing huge dt
        if (currentTime <= 0 || currentTime > ShakeStepDuration)
            currentTime = 0.016666666666666666; // 60 Hz fallback

        bool anyActivity = false;

        // Continuous spring physics (not fixed timer)
        if (_springActive)
        {
            // Semi-implicit Euler: velocity is updated first, then position uses the new velocity,
            // which keeps this stiff spring stable at 60 Hz steps.
            double displacement = _springValue - _springTarget;
            double springForce = -Stiffness * displacement - Damping * _springVelocity;
            _springVelocity += (springForce / Mass) * currentTime;
            _springValue += _springVelocity * currentTime;

            // The spring counts as settled once it is within 0.05 units and moving under 0.1
            // units/s. It then snaps exactly to the target so the threshold checks in
            // OnSpringSettled compare against a clean value.
            if (Math.Abs(displacement) < 0.05 && Math.Abs(_springVelocity) < 0.1)
            {
                _springValue = _springTarget;
                _springVelocity = 0;
                _springActive = false;
                OnSpringSettled();
            }
            anyActivity = true;
        }

        // Hover spring
        if (_hoverElapsed < HoverDuration)
        {
            _hoverElapsed += currentTime;
            double t = Math.Clamp(_hoverElapsed / HoverDuration, 0, 1);
            // Apply bouncy timing curve: cubic-bezier(0.42, 1.04, 0.89, 1)
            double eased = CubicBezierY(t, 0.42, 1.04, 0.89, 1.0);
            // The same forward curve serves both directions. Leaving runs it as 1 − eased, so exit
            // mirrors entry.
            _hoverValue = _hoverTarget > 0.5 ? eased : (1.0 - eased);
            anyActivity = true;
        }

        // Button hover spring
        if (_buttonHoverElapsed < ButtonHoverDuration)
        {
            _buttonHoverElapsed += currentTime;
            double t = Math.Clamp(_buttonHoverElapsed / ButtonHoverDuration, 0, 1);
            // Symmetrical ease-in-out for button hover (no bounce, just a clean pop)
            double eased = EaseInOut(t);
            // Scales between 1.0 and 1.05. The starting point is the fixed endpoint, not the
            // current scale, so reversing mid-animation jumps to the endpoint.
            _buttonHoverValue = _buttonHoverTarget > 0.5 ? Lerp(1.0, ButtonHoverScale, eased) : Lerp(ButtonHoverScale, 1.0, eased);
            // After hover leaves, _hoveredButton still points at the button that was left, so its
            // shrink-back plays out.
            _hoveredButton?.SetScale(_buttonHoverValue);
            anyActivity = true;
        }

        // Advance the waveform animation while capturing
        if (_vm.VisibleCaptureStatus == Models.CaptureMode.Capturing)
        {
            // Only advanced while capturing. When paused, ApplyStateVisibility shows a static
            // waveform instead.
            _waveform.Update(currentTime);
            CaptureStatusIndicator.Update(_waveform);
            anyActivity = true;
        }

        // Shake with damped steps and physical displacement
        if (_shakeStep >= 0)
        {
            _shakeTimer += currentTime;
            // The offset changes in discrete 50 ms steps, not continuously. A full shake lasts
            // about 5 steps, roughly 0.25 s.
            if (_shakeTimer >= ShakeStepDuration)
            {
                _shakeTimer = 0;
                _shakeStep++;

                // Damped oscillation: +8, -8, +4, -4, 0
                _shakeOffset = _shakeStep switch
                {
                    0 => ShakeDistance,
                    1 => -ShakeDistance,
                    2 => ShakeDistance * 0.5,
                    3 => -ShakeDistance * 0.5,
                    4 => 0,
                    _ => 0
                };

                // Step 5 leaves the offset at 0 and ends the shake. TriggerShake already applied
                // +8 for step 0, so the first tick moves to −8.
                if (_shakeStep >= 5)
                {
                    _shakeStep = -1;
                }
                anyActivity = true;
            }
        }

        // The tooltip reports whether its fade is still running, which keeps frames applying until
        // it finishes.
        anyActivity |= TooltipControl.UpdateFade(currentTime);

        // Keep repositioning the window while dragging.
        if (_isDragging)
        {
            // Forces a layout every frame while dragging, because Orb_MouseMove only moves the
            // anchor and does not reposition the window itself.
            anyActivity = true;
        }

        // Idle frames skip layout entirely, so a settled orb costs no per-frame property writes.
        if (anyActivity)
        {
            ApplyVisualState();
        }
    }

    private void ApplyVisualState()
    {
        // Capsule width = orb contribution + panel extension beyond the orb
        double visualWidth;
        // 11 sits just above IdleWidth (10). A spring resting at idle hands width control to the
        // hover ease; anything wider, or still moving, follows the spring.
        if (_springActive || _springValue > 11)
        {
            visualWidth = _springValue;
        }
        else
        {
            visualWidth = Lerp(IdleWidth, HoverWidth, _hoverValue);
        }
        // Width is clamped to 1…413.6, allowing about 10% overshoot past MaxWidth (376) while the
        // underdamped spring bounces.
        visualWidth = Math.Clamp(visualWidth, 1.0, 413.6);

        // Orb visual width = min(visualWidth, OrbWidth)
        // Panel visual width = max(0, visualWidth - OrbWidth) — extension beyond the orb
        double orbVisW = Math.Clamp(visualWidth, 1.0, OrbWidth);
        // Example: a spring value of 200 gives an orb width of 64 and a panel extension of 136.
        double panelVisW = Math.Max(0, visualWidth - OrbWidth);

        // Height follows the spring while expanding, otherwise the hover animation
        double animH;
        if (_springActive || _springValue > 11)
        {
            // poleFlatness: 0 at idle, 1 at expanded (maps width range to height)
            double poleFlatness = Math.Clamp((_springValue - IdleWidth) / (OrbWidth - IdleWidth), 0, 1);
            animH = Lerp(IdleHeight, OrbHeight, poleFlatness);
        }
        else
        {
            animH = Lerp(IdleHeight, HoverHeight, _hoverValue);
        }
        double animY = (OrbHeight - animH) / 2.0;

        // Reveal clip: uses orb's visual width (0–64) and animated height
        RevealClip.Rect = new Rect(0, animY, orbVisW, animH);

        // Window stays at full max width; the orb slides in from the right edge as width increases
        Canvas.SetLeft(OrbContainer, MaxWidth - orbVisW + _shakeOffset);

        // Panel background reveals horizontally as width expands
        if (panelVisW > 0.5)
        {
            // Extension beyond orb capped at 312
            double shownExt = Math.Min(panelVisW, 312.0);
            PanelBackground.Visibility = Visibility.Visible;

            // Panel capsule total width = orb width (64) + visible extension (capped at 312)
            double panelCapW = shownExt + OrbWidth;
            // Example: an extension of 136 gives a capsule 200 wide starting at x 176 in the
            // window.
            double panelX = MaxWidth - panelCapW;

            // Clip is the capsule bounds (panelX, 0, panelCapW, OrbHeight).
            PanelClip.Rect = new Rect(panelX, 0, panelCapW, OrbHeight);

            // Shifts the panel with the shake so the panel and orb move together.
            Canvas.SetLeft(PanelBackground, _shakeOffset);
        }
        else
        {
            PanelBackground.Visibility = Visibility.Collapsed;
        }

        // Fill layer opacity switching
        bool showSolidGradient = !(_vm.State is OrbState.CrescentIdle or OrbState.CrescentHover)
                                 || _springValue > Damping;
        // True only while the spring is heading back to idle. The crossfade then follows width, so
        // the gradient fades out in step with the shrink.
        bool shouldFadeToFlat = _springActive && _springTarget <= IdleWidth;

        if (shouldFadeToFlat)
        {
            // Crossfade back to navy while settling to idle width
            double durationProgress = Math.Clamp((_springValue - IdleWidth) / (OrbWidth - IdleWidth), 0, 1);
            GradientLayer.Opacity = durationProgress;
            NavyLayer.Opacity = 1.0 - durationProgress;
            InnerCircle.Opacity = 0;
        }
        else if (showSolidGradient)
        {
            // Solid gradient outside the crescent or once wider than the crescent
            GradientLayer.Opacity = 1.0;
            NavyLayer.Opacity = 0.0;
            InnerCircle.Opacity = 0.0;
        }
        else
        {
            // Normal state: full crossfade with hover animation
            GradientLayer.Opacity = _hoverValue;
            NavyLayer.Opacity = 1.0 - _hoverValue;
            InnerCircle.Opacity = _hoverValue;
        }

        // Apply/remove drop shadow
        bool shouldHaveShadow = !showSolidGradient || shouldFadeToFlat;
        // The shadow is shown on the navy crescent and during the fade back to it, but not on the
        // solid gradient look.
        NavyLayer.Effect = shouldHaveShadow ? _defaultShadow : null;
        GradientLayer.Effect = shouldHaveShadow ? _defaultShadow : null;

        // Update visibility of controls based on state
        ApplyStateVisibility();

        // Keep the window at full max width so panel + orb stay anchored — no window resize
        Width = MaxWidth;
        Height = OrbHeight;

        // Position window: right edge on the anchor, vertically centered on the anchor Y.
        Left = _anchorRight - MaxWidth;
        // Window top is the anchor centre minus half of 128.
        Top = _anchorCenterY - (OrbHeight / 2.0);
    }

    private void ApplyStateVisibility()
    {
        (OrbState snapState, OrbLayoutKind lay) = (_vm.State, _vm.Layout);
        bool isExpanded = lay == OrbLayoutKind.Panel;

        PrimaryButton.Visibility = _vm.ShowPrimaryButton ? Visibility.Visible : Visibility.Collapsed;
        // Inner circle only in crescent states
        InnerCircle.Visibility = snapState is OrbState.CrescentIdle or OrbState.CrescentHover ? Visibility.Visible : Visibility.Collapsed;

        // Split buttons (top+bottom)
        SplitButtonsPanel.Visibility = _vm.ShowSplitButtons ? Visibility.Visible : Visibility.Collapsed;

        // Arrow tooltips, refreshed on every state change.
        foreach (var btn in new[] { PrimaryButton, TopButton, BottomButton })
        {
            // Tooltips and automation names are rebuilt from the current arrow targets, so a
            // button re-labelled by a state update while hovered shows its new text.
            string? tip = GetButtonTooltip(btn);
            if (tip is not null)
            {
                System.Windows.Automation.AutomationProperties.SetName(btn, tip);
                if (btn.IsHovered)
                {
                    TooltipControl.Show(tip, btn.AnchorElement, MainCanvas);
                }
            }
        }

        // Capture status indicator
        var captureStatus = _vm.VisibleCaptureStatus;
        CaptureStatusSlot.Visibility = captureStatus != null ? Visibility.Visible : Visibility.Collapsed;

        if (captureStatus != null)
        {
            System.Windows.Automation.AutomationProperties.SetName(CaptureStatusIndicator,
                captureStatus.Value.Label());
            // Paused state: static waveform (no animation); capturing: live animation via OnRender.
            if (captureStatus == Models.CaptureMode.Paused)
            {
                CaptureStatusIndicator.ShowStatic();
            }

            // Fades in as the orb expands; always visible in panel layout.
            var indicatorAlpha = Math.Clamp((_springValue - IdleWidth) / (OrbWidth - IdleWidth), 0.0, 1.0);
            // Outside the panel layout the indicator stays hidden until the expansion is over 80%
            // done, i.e. a spring value above 53.2. It then appears at that alpha instead of
            // fading from zero.
            CaptureStatusSlot.Opacity = isExpanded ? 1.0 : (indicatorAlpha > 0.8 ? indicatorAlpha : 0);
        }

        // Panel content
        PanelContent.Visibility = Visibility.Collapsed;
        DismissBtn.Visibility = Visibility.Collapsed;
        if (isExpanded)
        {
            // Left text inset leaves room for the dismiss button when present.
            double contentLeft = _vm.HasDismiss ? 54.0 : 32.0;

            // Panel is visible now
            PanelContent.Visibility = Visibility.Visible;
            PanelContent.PanelStyle = _vm.PanelStyle;
            PanelContent.Title = _vm.Title ?? "";
            PanelContent.Subtitle = _vm.Subtitle ?? "";
            switch (_vm.PanelStyle)
            {
                case Models.PanelStyle.Dark:
                    PanelBackground.Background = OrbColors.DarkPanelBrush;
                    PanelContent.SetContentMargin(new Thickness(contentLeft, 0, 16, 0));
                    break;
                case Models.PanelStyle.Light:
                    PanelBackground.Background = OrbColors.LightPanelBrush;
                    PanelContent.SetTextMargins(contentLeft, 16);
                    PanelContent.Attendees = _vm.Attendees;
                    PanelContent.ShowAvatars = _vm.HasAvatars && _vm.Attendees.Length > 0;
                    break;
                case Models.PanelStyle.BackToBack:
                    PanelBackground.Background = OrbColors.LightPanelBrush;
                    PanelContent.CurrentMeetingTitle = _vm.CurrentMeetingTitle ?? "";
                    PanelContent.NextMeetingTitle = _vm.NextMeetingTitle ?? "";
                    UpdateBackToBackCountdown();
                    break;
            }

            // Dismiss button visible only for panels with HasDismiss = true
            if (_vm.HasDismiss)
            {
                DismissBtn.Visibility = Visibility.Visible;
            }
        }

    }

    private void OnSpringSettled()
    {
        // Panel width: collapse is driven by the state's own timers
        if (_springTarget >= 375.0)
        {
            // Panel states start their own timers in HandleStateUpdate, so settling at full width
            // starts nothing here.
            return;
        }

        if (_springTarget >= 63.0)
        {
            switch (_vm.State)
            {
                case OrbState.ExpandedReady:
                    StartCollapseTimer(2.5);
                    break;
                case OrbState.ExpandedInMeeting:
                    StartInMeetingAutoCollapseIfPaused();
                    break;
            }
        }
        else if (_springTarget <= 11)
        {
            // Reaching idle width is what returns the state to the crescent, so a collapse
            // finishes in a consistent state even if it was started by a timer or dismiss.
            _vm.State = OrbState.CrescentIdle;
            // Reset hover to 0 when collapsing completes.
            _hoverValue = 0;
            _hoverTarget = 0;
            _hoverElapsed = HoverDuration;
        }
    }

    private void Orb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Orb-layout: start drag tracking (don't fire tap yet)
        if (_vm.Layout == OrbLayoutKind.Panel)
        {
            // In panel layout, don't start drag
            e.Handled = true;
            return;
        }

        // Record mouse screen position and anchor at drag start
        var pos = OrbContainer.PointToScreen(e.GetPosition(OrbContainer));
        _dragStartMouseY = pos.Y;
        _dragStartAnchorCenterY = _anchorCenterY;
        _isMouseDown = true;
        _isDragging = false;
        // Mouse capture keeps move and up events arriving even when the cursor leaves the narrow
        // orb during a drag.
        OrbContainer.CaptureMouse();
        e.Handled = true;
    }

    private void Orb_MouseMove(object sender, MouseEventArgs e)
    {
        if (!_isMouseDown) return;

        var pos = OrbContainer.PointToScreen(e.GetPosition(OrbContainer));
        double dy = pos.Y - _dragStartMouseY;

        // Check drag threshold
        if (!_isDragging && Math.Abs(dy) >= DragThreshold)
        {
            _isDragging = true;
        }

        if (_isDragging)
        {
            // Move the anchor within the work area
            var screenBounds = SystemParameters.WorkArea;
            // The margin is 64, half of OrbHeight, so the clamped centre keeps the whole 128-tall
            // window inside the work area.
            double minCenterY = screenBounds.Top + OrbWidth;
            double maxCenterY = screenBounds.Bottom - OrbWidth;
            double newAnchor = Math.Clamp(_dragStartAnchorCenterY + dy, minCenterY, maxCenterY);
            _anchorCenterY = newAnchor;
            // The fraction is stored so a later display change repositions the orb proportionally.
            _anchorCenterYPercent = (newAnchor - screenBounds.Top) / screenBounds.Height;
        }
    }

    private void Orb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Releases the capture taken on mouse down, including when the press ended as a drag.
        Mouse.Capture(null);

        // Only a press that never crossed the drag threshold counts as a tap, and only in the
        // crescent layout; other layouts handle clicks on their buttons.
        if (_isMouseDown && !_isDragging)
        {
            // A click (not a drag) on orb - handle tap
            if (_vm.Layout == OrbLayoutKind.Crescent)
            {
                HandleAction(OrbAction.PrimaryButtonTapped);
            }
        }

        _isMouseDown = false;
        _isDragging = false;
        e.Handled = true;
    }

    private void Orb_MouseEnter(object sender, MouseEventArgs e)
    {
        // Hover changes are ignored mid-drag, because capture makes the cursor wander outside the
        // orb without a real leave.
        if (_isDragging) return;

        // Trigger hover state
        if (_vm.State == OrbState.CrescentIdle)
        {
            _vm.State = OrbState.CrescentHover;
            _hoverTarget = 1.0;
            _hoverElapsed = 0;
        }
    }

    private void Orb_MouseLeave(object sender, MouseEventArgs e)
    {
        if (_isDragging) return;

        if (_vm.State == OrbState.CrescentHover)
        {
            _vm.State = OrbState.CrescentIdle;
            _hoverTarget = 0;
            _hoverElapsed = 0;
        }
        TooltipControl.Hide();
    }

    private void CircleButton_Clicked(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is CircleButton btn)
        {
            if (btn == PrimaryButton)
            {
                HandleAction(OrbAction.PrimaryButtonTapped);
            }
            else if (btn == TopButton)
            {
                HandleAction(OrbAction.TopButtonTapped);
            }
            else if (btn == BottomButton)
            {
                HandleAction(OrbAction.BottomButtonTapped);
            }
        }
        e.Handled = true;
    }

    private void CircleButton_HoverChanged(object sender, RoutedEventArgs e)
    {
        // Gentle pop animation on individual circle hover
        if (e.OriginalSource is CircleButton btn)
        {
            if (btn.IsHovered)
            {
                _hoveredButton = btn;
                _buttonHoverTarget = 1.0;
                _buttonHoverElapsed = 0;
                btn.BackgroundBrush = OrbColors.HoverButtonBrush;

                if (GetButtonTooltip(btn) is string tip)
                {
                    TooltipControl.Show(tip, btn.AnchorElement, MainCanvas);
                }
            }
            else
            {
                // The button is kept as the animation target so its scale eases back to 1.0 rather
                // than snapping.
                _hoveredButton = btn;
                _buttonHoverTarget = 0.0;
                _buttonHoverElapsed = 0;
                btn.BackgroundBrush = OrbColors.IdleButtonBrush;

                TooltipControl.Hide();
            }
        }
    }

    private string? GetButtonTooltip(CircleButton btn)
    {
        // Tooltip only applies to arrow targets.
        if (ArrowTargetFor(btn) is not { } target) return null;
        return target.Arrow.Label();
    }

    private Models.OrbArrowTarget? ArrowTargetFor(CircleButton btn)
    {
        var id = System.Windows.Automation.AutomationProperties.GetAutomationId(btn);
        // Buttons are matched to arrow targets through their automation id. A button with no
        // matching target yields null and has no tooltip or destination.
        return _vm.ArrowTargets.FirstOrDefault(t => t.Arrow.AccessibilityId() == id);
    }

    // Send an IPC action with optional routing fields
    private void SendIPCAction(string action, string? meetingId = null, string? calendarEventId = null)
    {
        // Fire-and-forget: the send is not awaited, so UI code never blocks on the pipe. The
        // diagnostic is logged regardless of the send's outcome.
        _ = _ipc!.SendActionAsync(action, meetingId, calendarEventId);
        var context = new Dictionary<string, string>
        {
            ["action"] = action
        };
        if (meetingId is not null)
        {
            context["meeting_id"] = meetingId;
        }
        if (calendarEventId is not null)
        {
            context["calendar_event_id"] = calendarEventId;
        }
        EmitLog("info", "orb.ipc.action_sent", context);
    }

    // Diagnostics emission: writes to stdout and forwards to the backend over IPC when wired.
    internal void EmitLog(string level, string evt, Dictionary<string, string>? context = null)
    {
        // Keys are sorted so the console line is stable across runs for the same context.
        var joined = context == null ? "" : string.Join(" ", context.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value));
        Console.WriteLine("[Orb] " + evt + " " + joined);
        // Null-conditional: before an IPC server is set, logs only go to stdout.
        _ = _ipc?.SendLogAsync(level, evt, context);
    }

    private void HandleAction(OrbAction action)
    {
        // State is logged before dispatch, so the line shows the state the tap was made in.
        Console.WriteLine($"[Orb] Action: {action}, State: {_vm.State}");

        // Log the click with its context, then dispatch
        var (eventName, button) = action switch
        {
            OrbAction.PrimaryButtonTapped => ("orb.click.primary", "primary"),
            OrbAction.TopButtonTapped => ("orb.click.top_button", "top"),
            OrbAction.BottomButtonTapped => ("orb.click.bottom_button", "bottom"),
            OrbAction.DismissTapped => ("orb.click.dismiss", "dismiss"),
            _ => ("orb.click.other", action.ToString())
        };
        var context = new Dictionary<string, string>
        {
            ["button"] = button,
            ["state"] = _vm.State.ToWireString(),
            ["in_meeting_context"] = _isInMeetingContext ? "true" : "false",
        };
        if (_vm.CaptureMode is Models.CaptureMode mode)
        {
            context["capture_mode"] = mode.ToWireString();
        }
        if (_vm.MeetingId is { } meetingId)
        {
            context["meeting_id"] = meetingId;
        }
        if (_vm.CalendarEventId is { } calendarEventId)
        {
            context["calendar_event_id"] = calendarEventId;
        }
        if (_vm.NextMeetingId is { } nextMeetingId)
        {
            context["next_meeting_id"] = nextMeetingId;
        }
        EmitLog("info", eventName, context);

        switch (action)
        {
            case OrbAction.PrimaryButtonTapped:
                HandlePrimaryButton();
                break;
            case OrbAction.TopButtonTapped:
                HandleTopButton();
                break;
            case OrbAction.BottomButtonTapped:
                HandleBottomButton();
                break;
            case OrbAction.DismissTapped:
                HandleDismiss();
                break;
        }
    }

    private void HandlePrimaryButton()
    {
        if (_vm.Layout == OrbLayoutKind.Crescent)
        {
            // Orb-layout: tap to expand the orb.
            _vm.State = _isInMeetingContext ? OrbState.ExpandedInMeeting : OrbState.ExpandedReady;
            Expand();
        }
        else
        {
            // Panel-layout: open the primary arrow's destination
            if (_vm.State == OrbState.ExpandedReady)
            {
                // Interacting with the ready panel cancels its 2.5 s auto-collapse.
                CancelCollapseTimer();
            }
            OpenArrowDestination(PrimaryButton);
        }
    }

    private void HandleTopButton()
    {
        OpenArrowDestination(TopButton);
    }

    private void HandleBottomButton()
    {
        OpenArrowDestination(BottomButton);
    }

    // Shared destination resolution for all three arrow buttons. Post the matching
    // open_meeting action with routing fields; the backend owns URL construction.
    // No-op if the panel's ArrowTargets doesn't include this button.
    private void OpenArrowDestination(CircleButton btn)
    {
        if (ArrowTargetFor(btn) is { } target)
        {
            SendIPCAction("open_meeting", target.MeetingId, target.CalendarEventId);
        }
    }

    private void HandleDismiss()
    {
        // Timers are stopped before collapsing so a pending auto-collapse cannot send a second
        // dismiss.
        CancelCollapseTimer();
        StopCountdownTimer();
        SendIPCAction("dismiss");
        Collapse();
    }

    private void Expand()
    {
        _springTarget = OrbWidth;
        _springActive = true;
        // Hover is pinned to fully on, so the orb keeps its hovered look while expanded and the
        // hover ease does not run.
        _hoverValue = 1.0;
        _hoverTarget = 1.0;
        _hoverElapsed = HoverDuration;
        CancelCollapseTimer();
    }

    private void ExpandToPanel()
    {
        _springTarget = MaxWidth;
        _springActive = true;
        _hoverValue = 1.0;
        _hoverTarget = 1.0;
        _hoverElapsed = HoverDuration;
        CancelCollapseTimer();
    }

    private void CollapseToExpanded()
    {
        _springTarget = OrbWidth;
        _springActive = true;
        CancelCollapseTimer();
        StopCountdownTimer();
    }

    private void Collapse()
    {
        _springTarget = IdleWidth;
        _springActive = true;
        CancelCollapseTimer();
        StopCountdownTimer();
    }

    /// <summary>
    /// Each call replaces any running collapse timer, so only one is ever pending.
    /// </summary>
    private void StartCollapseTimer(double seconds)
    {
        CancelCollapseTimer();
        _collapseTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(seconds)
        };
        // Collapse behavior on expiry:
        // - Expanded termini: collapse back to the crescent
        // - PanelCaptureIntro: shrink to the ExpandedInMeeting terminus
        // - Detected/scheduled/nobody-capturing panels: dismiss, then collapse
        // - Confirm-end-capture and back-to-back panels: stay
        _collapseTimer.Tick += (_, _) =>
        {
            // The timer is one-shot: it is cancelled on its first tick before acting, and the
            // handlers below may start a new one.
            CancelCollapseTimer();
            switch (_vm.State)
            {
                case OrbState.ExpandedReady:
                case OrbState.ExpandedInMeeting:
                    Collapse();
                    break;
                case OrbState.PanelCaptureIntro:
                    _vm.State = OrbState.ExpandedInMeeting;
                    // Shrinking from the capture intro enters the in-meeting context, so a later
                    // tap on the orb expands to ExpandedInMeeting.
                    _isInMeetingContext = true;
                    CollapseToExpanded();
                    StartInMeetingAutoCollapseIfPaused();
                    break;
                case OrbState.PanelDetectedInstantMeeting:
                case OrbState.PanelDetectedMatchedEngagement:
                case OrbState.PanelScheduledEngagementStart:
                case OrbState.PanelNobodyCapturing:
                    SendIPCAction("dismiss");
                    Collapse();
                    break;
            }
        };
        _collapseTimer.Start();
    }

    // While capture is paused, the in-meeting terminus collapses after 10 s.
    private void StartInMeetingAutoCollapseIfPaused()
    {
        // Only a paused capture auto-collapses. While capturing, the in-meeting orb stays
        // expanded.
        if (_vm.CaptureMode == Models.CaptureMode.Paused)
        {
            StartCollapseTimer(10.0);
        }
    }

    private void CancelCollapseTimer()
    {
        _collapseTimer?.Stop();
        _collapseTimer = null;
    }

    private void StartCountdownTimer()
    {
        StopCountdownTimer();
        _countdownTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _countdownTimer.Tick += (_, _) =>
        {
            UpdateCountdownDisplay();
        };
        _countdownTimer.Start();
        // Called once immediately so the countdown text is correct before the first one-second
        // tick.
        UpdateCountdownDisplay();
    }

    private void StopCountdownTimer()
    {
        _countdownTimer?.Stop();
        _countdownTimer = null;
    }

    private void UpdateCountdownDisplay()
    {
        if (_vm.State == OrbState.PanelScheduledEngagementStart)
        {
            if (_vm.StartTime.HasValue)
            {
                var now = DateTimeOffset.UtcNow;
                var text = OrbTextUtils.FormatCountdownTime(_vm.StartTime.Value, now);
                if (text is not null)
                {
                    PanelContent.SetSubtitleText(text);
                }
            }
        }
        else if (_vm.State == OrbState.PanelScheduledBackToBack)
        {
            if (_vm.NextStartTime.HasValue)
            {
                UpdateBackToBackCountdown();
            }
        }
    }

    private void UpdateBackToBackCountdown()
    {
        if (_vm.NextStartTime.HasValue)
        {
            var now = DateTimeOffset.UtcNow;
            PanelContent.CountdownText = OrbTextUtils.FormatCountdownTime(_vm.NextStartTime.Value, now) ?? "";
        }
    }

    private void TriggerShake()
    {
        // Step 0 starts at +8 right away. OnRender then walks the remaining offsets every 50 ms.
        _shakeStep = 0;
        _shakeTimer = 0;
        _shakeOffset = ShakeDistance;
    }

    private void SystemEvents_DisplaySettingsChanged(object? sender, EventArgs e)
    {
        var screenBounds = SystemParameters.WorkArea;
        // Keep the anchor on the display's right work-area edge across display changes.
        _anchorRight = screenBounds.Right;
        // The stored fraction is re-applied to the new work area. Example: 0.5 on a 1040-tall area
        // at top 0 gives centre 520.
        _anchorCenterY = screenBounds.Top + screenBounds.Height * _anchorCenterYPercent;
        // Idle frames skip layout, so the window is moved to the new anchor here.
        ApplyVisualState();
    }

    private static double Lerp(double a, double b, double t) => a + (b - a) * t;

    private static double CubicBezierY(double t, double x1, double y1, double x2, double y2)
    {
        // Approximate y value for given t in cubic bezier timing function
        double u = 1.0 - t;
        // Evaluates only the y polynomial of the curve at parameter t; x1 and x2 are not used. The
        // start point y0 is 0, so it drops out.
        return 3.0 * u * u * t * y1 + 3.0 * u * t * t * y2 + t * t * t;
    }

    private static double EaseInOut(double t)
    {
        t = Math.Clamp(t, 0, 1);
        // Quadratic ease-in-out. Example: t = 0.25 → 0.125, t = 0.75 → 0.875.
        return t < 0.5 ? 2.0 * t * t : 1.0 - Math.Pow(-2.0 * t + 2.0, 2.0) / 2.0;
    }

    internal void RequestClose() => Close();

    // Snapshot of the live visual state for the test surface.
    internal Models.OrbStateSnapshot GetStateSnapshot()
    {
        // Animation is reported only while something is still moving. A finished hover whose value
        // equals its target does not count.
        bool animating = _springActive
            || (_hoverElapsed < HoverDuration && Math.Abs(_hoverValue - _hoverTarget) > 0.001)
            || _shakeStep >= 0;
        // The reported size is the nominal size for the layout, not the current animated width.
        double w = _vm.Layout switch
        {
            OrbLayoutKind.Crescent => _vm.State == OrbState.CrescentHover ? HoverWidth : IdleWidth,
            OrbLayoutKind.Expanded => OrbWidth,
            OrbLayoutKind.Panel => MaxWidth,
            _ => IdleWidth
        };
        double h = _vm.Layout == OrbLayoutKind.Crescent
            ? (_vm.State == OrbState.CrescentHover ? HoverHeight : IdleHeight)
            : OrbHeight;
        var arrowSnaps = _vm.ArrowTargets
            .Select(t => new Models.SnapshotArrow
            {
                Id = t.Arrow.AccessibilityId(),
                Label = t.Arrow.Label()
            }).ToArray();
        var attendeeSnaps = _vm.Attendees.Select(a => new Models.SnapshotAttendee
        {
            Name = a.Name,
            Email = a.Email,
            ProfileImageUrl = a.ProfileImageUrl
        }).ToArray();
        return new Models.OrbStateSnapshot
        {
            State = _vm.State.ToWireString(),
            Animating = animating,
            Title = _vm.Title,
            Subtitle = _vm.Subtitle,
            StartTime = _vm.StartTime?.ToString("yyyy-MM-ddTHH:mm:ssZ"),
            // Capture mode is only reported in capture states
            CaptureMode = _vm.State is OrbState.PanelCaptureIntro or OrbState.ExpandedInMeeting or OrbState.PanelCaptureWarning
                ? _vm.CaptureMode?.ToWireString()
                : null,
            ExpandedKind = _vm.State is (OrbState.ExpandedReady or OrbState.PanelDetectedInstantMeeting
                or OrbState.PanelDetectedMatchedEngagement or OrbState.PanelScheduledEngagementStart
                or OrbState.PanelNobodyCapturing) ? "ready"
                : _vm.State is (OrbState.PanelCaptureIntro or OrbState.ExpandedInMeeting
                    or OrbState.PanelConfirmEndCapture or OrbState.PanelScheduledBackToBack
                    or OrbState.PanelCaptureWarning) ? "inMeeting" : null,
            MeetingId = _vm.MeetingId,
            CalendarEventId = _vm.CalendarEventId,
            Attendees = attendeeSnaps.Length > 0 ? attendeeSnaps : null,
            CaptureStatusIndicator = _vm.VisibleCaptureStatus?.ToWireString(),
            Arrows = arrowSnaps.Length > 0 ? arrowSnaps : null,
            CurrentMeetingTitle = _vm.CurrentMeetingTitle,
            NextMeetingTitle = _vm.NextMeetingTitle,
            NextStartTime = _vm.NextStartTime?.ToString("yyyy-MM-ddTHH:mm:ssZ"),
            Layout = _vm.Layout switch
            {
                OrbLayoutKind.Crescent => "crescent",
                OrbLayoutKind.Expanded => "expanded",
                OrbLayoutKind.Panel => "panel",
                _ => "crescent"
            },
            ContentWidth = w,
            ContentHeight = h,
        };
    }

    // PNG capture of the orb (or the full panel), cropped from the window's right edge.
    internal byte[] CaptureScreenshot()
    {
        var dpi = VisualTreeHelper.GetDpi(this);
        int pxW = (int)Math.Ceiling(ActualWidth * dpi.DpiScaleX);
        int pxH = (int)Math.Ceiling(ActualHeight * dpi.DpiScaleY);

        var rtb = new RenderTargetBitmap(pxW, pxH, dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
        rtb.Render(this);

        // Crop width in device pixels. Example: at 150% scaling, the panel layout gives 564 pixels
        // and the orb layouts 96.
        int cropW = (int)Math.Ceiling((_vm.Layout == OrbLayoutKind.Panel ? MaxWidth : OrbWidth) * dpi.DpiScaleX);
        int cropX = pxW - cropW; // crop the rightmost portion of the window
        var cropped = new CroppedBitmap(rtb, new Int32Rect(cropX, 0, cropW, pxH));

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(cropped));
        using var ms = new System.IO.MemoryStream();
        encoder.Save(ms);
        return ms.ToArray();
    }

    // For the test surface: feed a state-update as if it arrived over IPC from the real backend.
    internal void DeliverStateUpdate(StateUpdateMessage msg) => HandleStateUpdate(msg);

    internal void DeliverError(ErrorMessage msg) => HandleError(msg);

    // Shared by real IPC and the test surface.
    private void HandleStateUpdate(StateUpdateMessage msg)
    {
        Console.WriteLine($"[Orb] State: {msg.State}, captureMode={msg.CaptureMode}");
        // Timers from the previous state are stopped first. Otherwise they could fire against the
        // new state, even when the message is rejected below.
        StopCountdownTimer();
        CancelCollapseTimer();

        if (OrbStateExtensions.FromWireString(msg.State) is not { } newState)
        {
            Console.WriteLine($"[Orb] Unknown state: {msg.State}");
            EmitLog("warn", "orb.ipc.state_update_parse_failed", new Dictionary<string, string>
            {
                ["raw_state"] = msg.State
            });
            return;
        }

        var prevState = _vm.State;
        EmitLog("info", "orb.state.transition", new Dictionary<string, string>
        {
            ["from_state"] = prevState.ToWireString(),
            ["to_state"] = newState.ToWireString(),
            ["trigger"] = "ipc"
        });

        var ipcReceivedContext = new Dictionary<string, string>
        {
            ["to_state"] = newState.ToWireString()
        };
        if (msg.MeetingId is not null)
        {
            ipcReceivedContext["meeting_id"] = msg.MeetingId;
        }
        if (msg.CalendarEventId is not null)
        {
            ipcReceivedContext["calendar_event_id"] = msg.CalendarEventId;
        }
        if (msg.CaptureMode is not null)
        {
            ipcReceivedContext["capture_mode"] = msg.CaptureMode;
        }
        if (msg.ExpandedKind is not null)
        {
            ipcReceivedContext["expanded_kind"] = msg.ExpandedKind;
        }
        EmitLog("info", "orb.ipc.state_update_received", ipcReceivedContext);
        // Every field is overwritten, including with null, so data from the previous state never
        // leaks into the new one.
        _vm.State = newState;
        _vm.Title = msg.Title;
        _vm.Subtitle = msg.Subtitle;
        _vm.StartTime = OrbTextUtils.ParseIso8601(msg.StartTime);
        _vm.MeetingId = msg.MeetingId;
        _vm.CalendarEventId = msg.CalendarEventId;
        _vm.CurrentMeetingTitle = msg.CurrentMeetingTitle;
        _vm.NextMeetingTitle = msg.NextMeetingTitle;
        _vm.NextStartTime = OrbTextUtils.ParseIso8601(msg.NextStartTime);
        _vm.NextMeetingId = msg.NextMeetingId;
        _vm.NextCalendarEventId = msg.NextCalendarEventId;
        _vm.CaptureMode = Models.CaptureModeExtensions.FromWireString(msg.CaptureMode);
        // A present but unrecognised capture mode is logged. A missing one is normal and silently
        // becomes null.
        if (_vm.CaptureMode is null && msg.CaptureMode is not null)
        {
            EmitLog("warn", "orb.ipc.capture_mode_unknown", new Dictionary<string, string>
            {
                ["raw_capture_mode"] = msg.CaptureMode,
            });
        }
        _vm.Attendees = msg.Attendees?.Select(a => a.ToModel()).ToArray() ?? Array.Empty<Models.OrbAttendee>();

        // States where a capture is live mark the in-meeting context; the crescent idle state
        // clears it, and all other states keep the previous value.
        switch (newState)
        {
            case OrbState.PanelCaptureIntro:
            case OrbState.ExpandedInMeeting:
            case OrbState.PanelCaptureWarning:
                _isInMeetingContext = true;
                break;
            case OrbState.CrescentIdle:
                _isInMeetingContext = false;
                break;
        }

        switch (newState)
        {
            case OrbState.CrescentIdle:
                // Collapse if currently showing (springValue>11) or animating (springActive).
                if (_springValue > 11 || _springActive)
                {
                    Collapse();
                }
                break;
            case OrbState.CrescentHover:
                _hoverTarget = 1.0;
                _hoverElapsed = 0;
                break;
            case OrbState.ExpandedReady:
                // Expand to terminus width if collapsed or targeting a smaller width
                if (_springValue < 63 || _springTarget < OrbWidth)
                {
                    Expand();
                }
                StartCollapseTimer(2.5);
                break;
            case OrbState.PanelCaptureIntro:
                // Capture just started: show the panel for 4 s, then shrink to ExpandedInMeeting
                _isInMeetingContext = true;
                // ExpandToPanel is skipped when already at or heading to full width, so a repeated
                // state update does not reset the hover values mid-animation.
                if (_springValue < 375 || _springTarget < MaxWidth)
                {
                    ExpandToPanel();
                }
                StartCollapseTimer(4.0);
                break;
            case OrbState.ExpandedInMeeting:
                // Expand from the crescent, shrink from the panel, otherwise hold at orb width.
                if (_springValue < 63)
                {
                    Expand();
                }
                else if (_springValue > OrbWidth + 1)
                {
                    CollapseToExpanded();
                }
                else
                {
                    // Already at orb width: only the target is pinned, so an idle spring is not
                    // restarted.
                    _springTarget = OrbWidth;
                }
                // Keep the orb fully in its hovered look.
                _hoverValue = 1.0;
                _hoverTarget = 1.0;
                _hoverElapsed = HoverDuration;
                StartInMeetingAutoCollapseIfPaused();
                break;
            case OrbState.PanelConfirmEndCapture:
                // Same geometry as the panel capture intro.
                if (_springValue < 375 || _springTarget < MaxWidth)
                {
                    ExpandToPanel();
                }
                // Holds until the user chooses; no auto-collapse timer.
                break;
            case OrbState.PanelDetectedInstantMeeting:
            case OrbState.PanelDetectedMatchedEngagement:
                // Show the panel, then stay 10 s before dismissing.
                if (_springValue < 375 || _springTarget < MaxWidth)
                {
                    ExpandToPanel();
                }
                StartCollapseTimer(10.0);
                break;
            case OrbState.PanelScheduledEngagementStart:
                if (_springValue < 375 || _springTarget < MaxWidth)
                {
                    ExpandToPanel();
                }
                StartCountdownTimer();
                if (_vm.StartTime is not null)
                {
                    var now = DateTimeOffset.UtcNow;
                    // The panel stays until 2 minutes after the scheduled start, and at least 1 s.
                    // Example: start in 3 minutes → 300 s; start 5 minutes ago → 1 s.
                    var pStart = _vm.StartTime.Value.AddMinutes(2);
                    var remaining = (pStart - now).TotalSeconds;
                    StartCollapseTimer(Math.Max(1.0, remaining));
                }
                else
                {
                    StartCollapseTimer(10.0);
                }
                break;
            case OrbState.PanelScheduledBackToBack:
                if (_springValue < 375 || _springTarget < MaxWidth)
                {
                    ExpandToPanel();
                }
                // No auto-collapse; count down to the next meeting.
                StartCountdownTimer();
                break;
            case OrbState.PanelNobodyCapturing:
                if (_springValue < 375 || _springTarget < MaxWidth)
                {
                    ExpandToPanel();
                }
                StartCollapseTimer(10.0);
                break;
            case OrbState.PanelCaptureWarning:
                // Capture warning panel; holds without an auto-collapse timer.
                _isInMeetingContext = true;
                if (_springValue < 375 || _springTarget < MaxWidth)
                {
                    ExpandToPanel();
                }
                break;
        }

        // Applies the new state at once instead of waiting for the next animated frame, because an
        // unchanged spring would not trigger a layout.
        ApplyVisualState();
    }

    // Shared by real IPC and the test surface. The backend posts an Error IPC message
    // and the orb shakes when asked to.
    private void HandleError(ErrorMessage msg)
    {
        Console.WriteLine($"[Orb] Error: shake={msg.Shake}, message={msg.Message}");
        EmitLog("warn", "orb.ipc.error_received", new Dictionary<string, string>
        {
            ["shake"] = msg.Shake ? "true" : "false",
        });
        if (msg.Shake)
        {
            // Shake is requested per error by the backend. Errors without it are only logged.
            TriggerShake();
        }
    }
}

/*
 * Checks what OrbViewModel derives for the view from its State and meeting ids: layout, panel
 * style, which buttons show, arrow targets and the capture indicator. Also checks that OrbState
 * and CaptureMode wire names round-trip and that unknown names give null.
 */
using WelvaZa.Models;
using Xunit;

namespace WelvaZa.Tests;

public sealed class OrbViewModelTests
{
    [Fact]
    public void Layout_AndPanelStyle_FollowTheState()
    {
        var vm = new OrbViewModel();
        Assert.Equal(OrbState.CrescentIdle, vm.State);
        Assert.Equal(OrbLayoutKind.Crescent, vm.Layout);
        // PanelStyle is null for every layout except the panel.
        Assert.Null(vm.PanelStyle);

        vm.State = OrbState.ExpandedInMeeting;
        Assert.Equal(OrbLayoutKind.Expanded, vm.Layout);
        Assert.Null(vm.PanelStyle);

        vm.State = OrbState.PanelCaptureWarning;
        Assert.Equal(OrbLayoutKind.Panel, vm.Layout);
        Assert.Equal(PanelStyle.Dark, vm.PanelStyle);
        Assert.True(vm.HasDismiss);

        vm.State = OrbState.PanelScheduledEngagementStart;
        Assert.Equal(PanelStyle.Light, vm.PanelStyle);
        Assert.True(vm.HasAvatars);
        Assert.True(vm.HasCountdown);

        vm.State = OrbState.PanelScheduledBackToBack;
        Assert.Equal(PanelStyle.BackToBack, vm.PanelStyle);
        // Back-to-back swaps the single primary button for the two split buttons.
        Assert.True(vm.ShowSplitButtons);
        Assert.False(vm.ShowPrimaryButton);
    }

    [Fact]
    public void ArrowTargets_NoneOnTheCrescent()
    {
        // Even with a meeting id set, a crescent state offers no arrow.
        var vm = new OrbViewModel { State = OrbState.CrescentHover, MeetingId = "m-1" };

        Assert.Empty(vm.ArrowTargets);
    }

    [Fact]
    public void ArrowTargets_WithoutIds_OpenTheLobbyFromThePrimaryButton()
    {
        // A whitespace-only MeetingId counts as no id, so the single arrow falls back to the
        // lobby.
        var vm = new OrbViewModel { State = OrbState.ExpandedReady, MeetingId = " " };

        var target = Assert.Single(vm.ArrowTargets);
        Assert.Equal(OrbArrow.OpenLobbyWindow, target.Arrow);
        Assert.Equal("PrimaryButton", target.Arrow.AccessibilityId());
        // OpenLobbyWindow shares its value with OpenMellalin, so the label is that arrow's label.
        Assert.Equal("Open Mellalin", target.Arrow.Label());
    }

    [Fact]
    public void ArrowTargets_WithMeetingId_OpenTheMeetingFromThePrimaryButton()
    {
        var vm = new OrbViewModel { State = OrbState.PanelDetectedMatchedEngagement, MeetingId = "m-1", CalendarEventId = "e-1" };

        var target = Assert.Single(vm.ArrowTargets);
        // Comparing with a new instance relies on OrbArrowTarget comparing by value.
        Assert.Equal(new OrbArrowTarget(OrbArrow.OpenMeeting, "m-1", "e-1"), target);
        Assert.Equal("PrimaryButton", target.Arrow.AccessibilityId());
        Assert.Equal("Open meeting", target.Arrow.Label());
    }

    [Fact]
    public void ArrowTargets_BackToBack_CurrentThenNext()
    {
        var vm = new OrbViewModel
        {
            State = OrbState.PanelScheduledBackToBack,
            MeetingId = "m-1", CalendarEventId = "e-1",
            NextMeetingId = "m-2", NextCalendarEventId = "e-2",
        };

        // Order matters: the current meeting comes first and maps to the top split button, the
        // next meeting to the bottom.
        Assert.Equal(
            [new OrbArrowTarget(OrbArrow.OpenCurrentMeeting, "m-1", "e-1"), new OrbArrowTarget(OrbArrow.OpenNextMeeting, "m-2", "e-2")],
            vm.ArrowTargets);
        Assert.Equal(["SplitButtonTop", "SplitButtonBottom"], vm.ArrowTargets.Select(t => t.Arrow.AccessibilityId()));
    }

    [Fact]
    public void CaptureIndicator_OnlyInMeetingAndCaptureWarning()
    {
        // CaptureMode stays Paused throughout, so any change in the indicator comes from the state
        // alone.
        var vm = new OrbViewModel { CaptureMode = CaptureModeExtensions.FromWireString("paused") };

        // Walking every enum value means a state added later is checked too.
        foreach (var state in Enum.GetValues<OrbState>())
        {
            vm.State = state;
            var shown = state is OrbState.ExpandedInMeeting or OrbState.PanelCaptureWarning;
            Assert.Equal(shown, vm.ShowsCaptureStatusIndicator);
            // VisibleCaptureStatus is null wherever the indicator is hidden, even though
            // CaptureMode is still set.
            Assert.Equal(shown ? CaptureMode.Paused : null, vm.VisibleCaptureStatus);
        }
    }

    [Fact]
    public void WireNames_RoundTrip_AndUnknownNamesGiveNull()
    {
        var states = Enum.GetValues<OrbState>();
        // Pins the count, so adding or removing a state breaks this test on purpose.
        Assert.Equal(12, states.Length);
        foreach (var state in states)
            Assert.Equal(state, OrbStateExtensions.FromWireString(state.ToWireString()));
        // The enum member's own name is not a wire name; wire names start lower-case, so this
        // gives null.
        Assert.Null(OrbStateExtensions.FromWireString("CrescentIdle"));

        foreach (var mode in Enum.GetValues<CaptureMode>())
            Assert.Equal(mode, CaptureModeExtensions.FromWireString(mode.ToWireString()));
        Assert.Null(CaptureModeExtensions.FromWireString("Capturing"));
        // Both a differently cased name and null give null.
        Assert.Null(CaptureModeExtensions.FromWireString(null));
    }
}

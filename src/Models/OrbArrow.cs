namespace WelvaZa.Models;

/// <summary>
/// What an orb arrow button opens. <see cref="OpenLobbyWindow"/> is the same arrow as
/// <see cref="OpenMellalin"/> under a second name.
/// </summary>
public enum OrbArrow
{
    OpenMellalin,
    OpenMeeting,
    OpenCurrentMeeting,
    OpenNextMeeting,
    OpenLobbyWindow = OpenMellalin,
}

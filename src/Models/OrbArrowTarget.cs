namespace WelvaZa.Models;

/// <summary>
/// §3.4 — what an Orb arrow opens when chosen. Carries the
/// <see cref="OrbArrow"/> enum plus the project-scoped identities needed
/// to open a meeting.
/// </summary>
/// <param name="Arrow">Which arrow this target represents.</param>
/// <param name="MeetingId">Project-scoped meeting id; required for
/// <see cref="OrbArrow.OpenMeeting"/>, <see cref="OrbArrow.OpenCurrentMeeting"/>,
/// and <see cref="OrbArrow.OpenNextMeeting"/>.</param>
/// <param name="CalendarEventId">Calendar-provided event_id (Google's
/// <c>Event.id</c>, CalDAV's <c>UID</c>, etc.); required alongside
/// <paramref name="MeetingId"/> for the same arrows.</param>
/// <remarks>
/// Empty strings are tolerated for the <see cref="OrbArrow.OpenMellalin"/>
/// arrow, which never carries meeting identity.
/// </remarks>
public sealed record OrbArrowTarget(OrbArrow Arrow, string MeetingId, string CalendarEventId);

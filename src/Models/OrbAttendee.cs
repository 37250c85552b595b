/*
 * Holds an attendee's optional name, email and image link, and derives a short initials label from
 * them.
 */
namespace WelvaZa.Models;

public sealed class OrbAttendee
{
    public string? Name { get; init; }
    public string? Email { get; init; }
    public string? ProfileImageUrl { get; init; }

    public string GetInitials()
    {
        if (!string.IsNullOrWhiteSpace(Name))
        {
            var parts = Name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Two or more words give the first and last initials, so "ada b lovelace" gives "AL";
            // otherwise it uses one name letter, then the email's first letter, then "?".
            if (parts.Length >= 2)
                return $"{char.ToUpper(parts[0][0])}{char.ToUpper(parts[^1][0])}";
            if (parts.Length == 1 && parts[0].Length > 0)
                return char.ToUpper(parts[0][0]).ToString();
        }
        if (!string.IsNullOrWhiteSpace(Email) && Email.Length > 0)
            return char.ToUpper(Email[0]).ToString();
        return "?";
    }
}

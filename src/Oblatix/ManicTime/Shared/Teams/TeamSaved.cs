namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// Published by the team store after a team is saved.
/// </summary>
public record TeamSaved(Team Team);

namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// A member of a team: a user, or a user through an environment (EnvironmentId set).
/// </summary>
public record TeamMember(int UserId, int? EnvironmentId = null);

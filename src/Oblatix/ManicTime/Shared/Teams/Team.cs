namespace Oblatix.ManicTime.Shared.Teams;

public record Team(int Id, string Name)
{
    public TeamMember[] Members { get; init; } = [];

    /// <summary>
    /// Returns a copy. Removing a user who is not a member gives an equal team.
    /// </summary>
    public Team RemoveMember(int userId) => this with { Members = Members.Where(member => member.UserId != userId).ToArray() };
}

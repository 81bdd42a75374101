namespace Oblatix.ManicTime.Shared.Teams;

public record Team(int Id, string Name)
{
    public TeamMember[] Members { get; init; } = [];
}

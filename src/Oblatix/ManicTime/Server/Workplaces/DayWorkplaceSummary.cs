namespace Oblatix.ManicTime.Server.Workplaces;

/// <summary>
/// A user's active time of one day by workplace; null where the day has none there.
/// </summary>
public record DayWorkplaceSummary(DateOnly Date, WorkplaceActiveTime? Remote, WorkplaceActiveTime? Office);

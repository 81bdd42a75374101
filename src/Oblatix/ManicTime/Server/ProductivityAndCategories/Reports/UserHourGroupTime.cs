namespace Oblatix.ManicTime.Server.ProductivityAndCategories.Reports;

/// <summary>
/// A user's time in seconds in one group (a category or a productivity type) within one hour of a day.
/// </summary>
public record UserHourGroupTime<T>(DateOnly Date, int Hour, T GroupId, int TotalTime);

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

/// <summary>
/// TotalHours are doubles, so fractions of an hour survive.
/// </summary>
public record ProductivityByHourSeries(string Name, double[] TotalHours);

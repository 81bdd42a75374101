namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// Percent has one decimal place; Time is already display text.
/// </summary>
public record CategoriesDonutChartValue(string Name, string Color, decimal Percent, string Time);

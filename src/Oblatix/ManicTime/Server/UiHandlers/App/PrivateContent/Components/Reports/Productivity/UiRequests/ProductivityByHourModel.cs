using Oblatix.ManicTime.Server.ProductivityAndCategories.Reports;
using Oblatix.ManicTime.Server.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.ProductivityAndCategories;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

/// <summary>
/// Hours per productivity type for each hour of the day, the day starting at the shifted hour:
/// DisplayHours[i] is the clock hour of ChartData[..].TotalHours[i].
/// </summary>
public record ProductivityByHourModel(ProductivityByHourSeries[] ChartData, int[] DisplayHours)
{
    public static ProductivityByHourModel Create(ProductivityTypeName[] typeNames, IEnumerable<UserHourGroupTime<ProductivityType>?> times, DayStartShift dayStartShift)
    {
        var displayHours = Enumerable.Range(0, 24).Select(index => (index + dayStartShift.Hours) % 24).ToArray();
        var groupTimes = times.OfType<UserHourGroupTime<ProductivityType>>().ToArray();

        return new ProductivityByHourModel(
            typeNames.Select(typeName => new ProductivityByHourSeries(
                typeName.Name,
                displayHours.Select(hour => groupTimes.Where(time => time.GroupId == typeName.ProductivityType && time.Hour == hour).Sum(time => time.TotalTime) / 3600.0).ToArray())).ToArray(),
            displayHours);
    }
}

using Oblatix.ManicTime.Server.ProductivityAndCategories.Reports;
using Oblatix.ManicTime.Server.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// The share of each category in the given times, in the category order; null when there is no time.
/// </summary>
public record CategoriesDonutChartModel(CategoriesDonutChartValue[] Values)
{
    public static CategoriesDonutChartModel? Create(UserHourGroupTime<int>[] times, IReadOnlyList<CategoryModel> categories, int[] categoryOrder, ITranslation translation, string decimalSeparator, TimeSpanFormat format)
    {
        // Summed as long so many large totals cannot overflow int; zero time gives null rather
        // than dividing by zero.
        var total = times.Sum(time => (long)time.TotalTime);
        if (total == 0)
        {
            return null;
        }

        // Groups follow categoryOrder; an id not in it gets index -1 and sorts first. Each group
        // id must match exactly one category, or Single throws. Math.Round rounds halves to even,
        // so 12.25 gives 12.2 and the shares need not total 100.
        return new CategoriesDonutChartModel(times.GroupBy(time => time.GroupId)
            .OrderBy(group => Array.IndexOf(categoryOrder, group.Key))
            .Select(group => (Category: categories.Single(category => category.Id == group.Key), Seconds: group.Sum(time => (long)time.TotalTime)))
            .Select(value => new CategoriesDonutChartValue(
                value.Category.Name,
                value.Category.Color,
                Math.Round(value.Seconds * 100m / total, 1),
                new TimeSpanSeconds(value.Seconds).ToTimeSpanString(new FormatTimeSpanOptions(decimalSeparator, format, null, false, false, true, true))))
            .ToArray());
    }
}

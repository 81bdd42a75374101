/*
 * Builds the data sections of a personal daily summary mail from per-day work summaries, hourly
 * category and productivity times, and workplace summaries, all passed in once through the
 * constructor. Each public getter reads only these stored arrays plus the settings snapshot and
 * translation, so the getters can be called in any order. Today's figures are paired with the
 * previous work date's figures when one is given, while the week and month totals sum only days
 * before today. The category percentages and the peak productive hour come from the dashboard
 * chart models.
 */
using Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.ManicTime.Server.ProductivityAndCategories.Reports;
using Oblatix.ManicTime.Server.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Server.Reporting.Formatting;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;
using Oblatix.ManicTime.Server.Workplaces;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Display;
using Oblatix.ManicTime.Shared.ProductivityAndCategories;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.TranslationServices;
using System.Web;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;

public class PersonalDailyMailReport
{
    private readonly DateOnly _today;
    private readonly DateOnly? _previousWorkDate;

    private readonly UserHourGroupTime<int>[] _categoryTimes;
    private readonly IReadOnlyList<CategoryModel> _categories;
    private readonly int[] _categoryOrder;

    private readonly UserHourGroupTime<ProductivityType>[] _productivityTimes;
    private readonly ProductivityTypeName[] _productivityTypeNames;

    private readonly DayWorkplaceSummary[] _dayWorkplaceSummaries;
    private readonly DayWorkSummary[] _dayWorkSummaries;
    private readonly IGlobalAppSettingsSnapshot _snapshot;
    private readonly ITranslation _translation;

    /// <summary>
    /// Stores the arguments without checking them, so a null array only surfaces as an exception
    /// when a getter enumerates it.
    /// </summary>
    public PersonalDailyMailReport(DateOnly today, DateOnly? previousWorkDate, DayWorkSummary[] dayWorkSummaries, IGlobalAppSettingsSnapshot snapshot, ITranslation translation, UserHourGroupTime<int>[] categoryTimes, IReadOnlyList<CategoryModel> categories, int[] categoryOrder, UserHourGroupTime<ProductivityType>[] productivityTimes, ProductivityTypeName[] productivityTypeNames, DayWorkplaceSummary[] dayWorkplaceSummaries)
    {
        _today = today;
        _previousWorkDate = previousWorkDate;

        _dayWorkSummaries = dayWorkSummaries;
        _snapshot = snapshot;
        _translation = translation;

        _categoryTimes = categoryTimes;
        _categories = categories;
        _categoryOrder = categoryOrder;

        _productivityTimes = productivityTimes;
        _productivityTypeNames = productivityTypeNames;
        _dayWorkplaceSummaries = dayWorkplaceSummaries;
    }

    public PersonalReportLeave? GetUpcomingUserLeave()
    {
        return PersonalReportHelper.GetUpcomingUserLeave(_dayWorkSummaries, _today, _translation);
    }

    public PersonalReportDailyComparison GetComparisonData()
    {
        var todayComparison = GetComparisonDataForRange(_today);

        // The previous day's entry is null when no previous work date is given or when no summary
        // exists for that date.
        PersonalReportDailyComparisonDay? workDayComparison = _previousWorkDate == null ? null : GetComparisonDataForRange(_previousWorkDate.Value);

        return new PersonalReportDailyComparison(todayComparison, workDayComparison);
    }

    public PersonalReportDayOvertimeBalanceAndTotalHours GetWeekMonthOvertimeAndTotalHours()
    {
        var weekOvertime = TimeSpanSeconds.Zero;
        var weekWorkTime = TimeSpanSeconds.Zero;

        // Sums from the week start, taken from the configured first day of the week, up to
        // yesterday. Today is left out, so on the first day of the week both totals stay zero. For
        // example, if the week starts on Monday and today is Wednesday, only Monday and Tuesday
        // are added.
        foreach (var weekData in _dayWorkSummaries.Where(a => a.Date >= _today.WeekStart(_snapshot.GetGeneralFirstDayOfWeek()) && a.Date < _today))
        {
            weekOvertime = weekOvertime.Add(weekData.Overtime);
            weekWorkTime = weekWorkTime.Add(weekData.WorkTime);
        }

        var monthOvertime = TimeSpanSeconds.Zero;
        var monthExpectedWorkTime = TimeSpanSeconds.Zero;
        var monthWorkTime = TimeSpanSeconds.Zero;

        // Uses the same window for the month: from the first of the month up to yesterday, so
        // nothing is summed on the 1st.
        foreach (var monthData in _dayWorkSummaries.Where(a => a.Date >= _today.MonthStart() && a.Date < _today))
        {
            monthExpectedWorkTime = monthExpectedWorkTime.Add(monthData.ExpectedWorkTime);
            monthWorkTime = monthWorkTime.Add(monthData.WorkTime);
            monthOvertime = monthOvertime.Add(monthData.Overtime);
        }

        // The last flag is true only when the elapsed month days had some expected work time,
        // which separates a real zero balance from days with no expectation.
        return new PersonalReportDayOvertimeBalanceAndTotalHours(weekOvertime, monthOvertime, weekWorkTime, monthWorkTime, monthExpectedWorkTime > TimeSpanSeconds.Zero);
    }

    public PersonalReportDayCategoriesComparison? GetCategoriesComparison()
    {
        var today = GetTopCategoriesForRange(_today);
        var previous = _previousWorkDate == null ? null : GetTopCategoriesForRange(_previousWorkDate.Value);
        // Returns null only when neither day has category data; otherwise either side may be null
        // on its own.
        if (today == null && previous == null)
            return null;

        return new PersonalReportDayCategoriesComparison(today, previous);
    }

    public PersonalReportUntaggedTime? GetUntaggedData()
    {
        // SingleOrDefault throws if two summaries share today's date. With no summary the untagged
        // time is null, but an object is still returned.
        var today = _dayWorkSummaries.SingleOrDefault(a => a.Date == _today);
        return new PersonalReportUntaggedTime(today?.UntaggedTime);
    }

    private PersonalReportIntervalCategory[]? GetTopCategoriesForRange(DateOnly date)
    {
        var categoryData = _categoryTimes.Where(c => c.Date == date).ToArray();

        // The donut model can return null, and the method then returns null as well.
        var categoriesHours = CategoriesDonutChartModel.Create(categoryData, _categories, _categoryOrder, _translation, _snapshot.GetDisplayDecimalSeparator(), _snapshot.GetDisplayStatisticsTimeSpanFormat());
        // Keeps the three categories with the largest share and drops those at zero percent.
        // Convert.ToInt32 rounds halves to even, so 12.5 becomes 12 and 13.5 becomes 14.
        return categoriesHours?.Values
                .Where(g => g.Percent > 0)
                .OrderByDescending(i => i.Percent)
                .Take(3)
                .Select(p => new PersonalReportIntervalCategory(p.Name, p.Color, Convert.ToInt32(p.Percent)))
                .ToArray();
    }

    private PersonalReportDailyComparisonDay? GetComparisonDataForRange(DateOnly date)
    {
        // SingleOrDefault throws on duplicate dates. A missing summary makes the whole day's
        // comparison null.
        var dayData = _dayWorkSummaries.SingleOrDefault(summary => summary.Date == date);

        if (dayData == null)
            return null;

        var overtime = dayData.Overtime;
        var dayDuration = dayData.DayDuration;
        var activeTime = dayData.ActiveTime;
        var dayInterval = dayData.DayInterval;
        TimeOnlyMinutes? startTime = dayInterval?.Start;
        TimeOnlyMinutes? endTime = dayInterval?.End;

        var productivityData = _productivityTimes.Where(time => time.Date == date).ToArray();
        var sumProductivity = productivityData.Where(time => time.GroupId == ProductivityType.Productive).Sum(time => time.TotalTime);
        string? mostProductiveBetween;
        // With no productive time recorded for the date there is no peak hour to report, so the
        // phrase is left null.
        if (sumProductivity == 0)
        {
            mostProductiveBetween = null;
        }
        else
        {
            // Only the productive entry with the largest TotalTime goes into the hourly model.
            var productiveProductivity = productivityData.Where(time => time.GroupId == ProductivityType.Productive).MaxBy(time => time.TotalTime);

            // Falls back to an empty name, which the Single lookup below must then match exactly.
            var productiveProductivityTypeName = _productivityTypeNames.FirstOrDefault(typeName => typeName.ProductivityType == ProductivityType.Productive)?.Name ?? "";

            var productivityByHourModel = ProductivityByHourModel.Create(_productivityTypeNames, [productiveProductivity], _snapshot.GetDayStartShift());
            // Takes the index of the hour with the highest value. OrderByDescending is stable, so
            // a tie goes to the earliest hour.
            var peak = productivityByHourModel.ChartData.Single(chart => chart.Name == productiveProductivityTypeName).TotalHours.Select((value, hour) => new { Hour = hour, Value = value }).OrderByDescending(pair => pair.Value).First().Hour;

            // Converts the chart index into the clock hour shown on the chart, which takes the
            // configured day start shift into account.
            var from = productivityByHourModel.DisplayHours[peak];

            string fromString, toString;

            if (_snapshot.GetDisplayHourFormat() == DisplayHourFormat.Hour24)
            {
                fromString = new TimeOnly(from, 0, 0).ToString("HH:mm");
                // The modulo turns 24 into 0, because TimeOnly rejects hour 24. A peak at 23
                // therefore reads 23:00 to 00:00.
                toString = new TimeOnly((from + 1) % 24, 0, 0).ToString("HH:mm");
            }
            else
            {
                // With the "htt" format and an English culture, hour 14 prints as "2PM". The
                // output follows the current culture.
                fromString = new TimeOnly(from, 0, 0).ToString("htt");
                toString = new TimeOnly((from + 1) % 24, 0, 0).ToString("htt");
            }

            // Puts the formatted hours into the translated sentence in place of the {from} and
            // {to} placeholders.
            mostProductiveBetween = _translation.Translate("myDashboard.mostProductiveBetween").Replace("{from}", fromString).Replace("{to}", toString);
        }

        var dayWorkplaceSummary = _dayWorkplaceSummaries.SingleOrDefault(summary => summary.Date == date);
        var dayRemote = dayWorkplaceSummary?.Remote?.ActiveTime;
        // A missing office entry counts as zero, while a missing remote entry stays null.
        TimeSpanSeconds? dayOffice = dayWorkplaceSummary?.Office?.ActiveTime ?? TimeSpanSeconds.Zero;

        // Remote share of active time, rounded. Example: 3600 s remote and 10800 s office give
        // 3600*100/14400 = 25. It is null when no remote entry exists or the remote and office
        // total is zero, while a missing office entry counts as zero so a fully remote day gives 100.
        int? dayRemotePercent = dayRemote == null || (dayOffice + dayRemote)!.Value.Seconds == 0 ? null :
            Convert.ToInt32((decimal)dayRemote.Value.Seconds * 100 / (dayOffice + dayRemote)!.Value.Seconds);

        // A day with no recorded interval reports midnight for both its start and its end.
        return new PersonalReportDailyComparisonDay(overtime, dayDuration, activeTime, startTime ?? TimeOnlyMinutes.Midnight, dayData.ArrivedLate, endTime ?? TimeOnlyMinutes.Midnight, dayData.LeftEarly, mostProductiveBetween, dayRemotePercent);
    }
}

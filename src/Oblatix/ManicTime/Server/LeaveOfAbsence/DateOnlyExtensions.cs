using Oblatix.ManicTime.Shared.Helpers;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// Extensions for <see cref="DateOnly"/>.
/// </summary>
public static class DateOnlyExtensions
{
    /// <summary>
    /// Converts <see cref="DateOnly"/> to <see cref="DateTime"/>.
    /// </summary>
    /// <param name="date">An input date.</param>
    /// <returns>An equivalent <see cref="DateTime"/>.</returns>
    public static DateTime ToDateTime(this DateOnly date) => date.ToDateTime(TimeOnly.MinValue);

    /// <summary>
    /// Converts <see cref="DateOnly"/> to <see cref="Shared.Date"/>.
    /// </summary>
    /// <param name="date">An input date.</param>
    /// <returns>An equivalent <see cref="Shared.Date"/>.</returns>
    public static Shared.Date ToDate(this DateOnly date) => date.ToDateTime(TimeOnly.MinValue).ToDate();
}

using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// When a work day started and ended, local time.
/// </summary>
public record DayInterval(TimeOnlyMinutes Start, TimeOnlyMinutes End);

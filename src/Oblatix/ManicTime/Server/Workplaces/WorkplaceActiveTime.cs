using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Workplaces;

public record WorkplaceActiveTime(TimeSpanSeconds ActiveTime);

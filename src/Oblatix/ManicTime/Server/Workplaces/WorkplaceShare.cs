namespace Oblatix.ManicTime.Server.Workplaces;

/// <summary>
/// The share of active time spent remote, in percent.
/// </summary>
public record WorkplaceShare(int RemotePct);

using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Multitenancy;

/// <summary>
/// With multitenancy each user is a tenant: settings such as the e-mail reports are kept in that
/// user's settings scope.
/// </summary>
public interface IMultitenancySettings
{
    bool Enabled { get; }
}

public class MultitenancySettings(GlobalAppSettings appSettings) : IMultitenancySettings
{
    public bool Enabled => appSettings.GetSnapshot().Get<bool>("multitenancy.enabled");
}

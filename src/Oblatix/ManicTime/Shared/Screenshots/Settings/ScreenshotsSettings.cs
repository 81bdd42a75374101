namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

/// <summary>
/// The screenshot settings under "screenshots.*"; a null Dir is the default folder. No settings key
/// holds the third and fifth constructor arguments, so they are not kept.
/// </summary>
public class ScreenshotsSettings
{
    public ScreenshotsSettings(bool enabled, string? dir, object? third, int? keepDays, bool fifth)
    {
        Enabled = enabled;
        Dir = dir;
        KeepDays = keepDays;
    }

    public bool Enabled { get; }

    public string? Dir { get; }

    public int? KeepDays { get; }
}

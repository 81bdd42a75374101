namespace Oblatix.ManicTime.Shared;

/// <summary>
/// A stamp that changes on every change of what it stamps; Zero for what was never stored.
/// </summary>
public readonly record struct RandomSequence(long Value)
{
    public static RandomSequence Zero => default;
}

namespace Oblatix.ManicTime.Shared.ConsoleWriting;

/// <summary>
/// Whether a console write ends its line or continues it.
/// </summary>
public enum ConsoleLineEnding
{
    End,
    Continue
}

namespace Oblatix.ManicTime.Shared.ConsoleWriting;

/// <summary>
/// Kind of console entry: information or error.
/// </summary>
public enum ConsoleWriterEntryType
{
    Info,
    Error
}

namespace Oblatix.ManicTime.Shared.ConsoleWriting;

/// <summary>
/// Where ConsoleWriter's entries go. An entry ending with Continue is the start of a line that a
/// later entry finishes.
/// </summary>
public interface IConsoleWriterOutput
{
    void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding);
}

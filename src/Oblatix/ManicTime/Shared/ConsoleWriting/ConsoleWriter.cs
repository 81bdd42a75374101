namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public static class ConsoleWriter
{
    /// <summary>
    /// Set at start (--json-console); without one, lines are written to the console as they are.
    /// </summary>
    public static IConsoleWriterOutput? Output { get; set; }

    public static void Info(string message)
    {
        if (Output == null)
        {
            Console.WriteLine(message);
        }
        else
        {
            Output.Write(ConsoleWriterEntryType.Info, message, ConsoleLineEnding.End);
        }
    }
}

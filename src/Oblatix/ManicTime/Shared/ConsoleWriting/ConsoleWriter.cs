namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public static class ConsoleWriter
{
    public static void Info(string message) => Console.WriteLine(message);
}

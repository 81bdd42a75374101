/*
 * Writes console output as one JSON object per line, with Type and Data fields, for Info and Error
 * entries only; other entry types are dropped silently. Fragments written with Continue are
 * buffered, and the joined text goes out when an End fragment arrives. The buffer is shared across
 * calls, so all access to it is serialized by the lock.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
    public class JsonSerializedConsoleWriterOutput : IConsoleWriterOutput
    {
        private readonly object _syncRoot = new object();
        private readonly StringBuilder _continueOutputBuffer = new StringBuilder();

        public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
        {
            lock (_syncRoot)
            {
                if (entryType == ConsoleWriterEntryType.Info || entryType == ConsoleWriterEntryType.Error)
                {
                    _continueOutputBuffer.Append(entry);

                    switch (lineEnding)
                    {
                        case ConsoleLineEnding.End:
                            // Example: Write(Info, "a", Continue) then Write(Info, "b", End)
                            // prints one object with Data "ab". Type comes from the End call, even
                            // if earlier fragments had another type.
                            Console.WriteLine(JsonConvert.SerializeObject(new { Type = entryType.ToString(), Data = _continueOutputBuffer.ToString()} ));
                            _continueOutputBuffer.Clear();
                            break;
                        case ConsoleLineEnding.Continue:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(lineEnding), lineEnding, null);
                    }
                }
            }
        }
    }
}

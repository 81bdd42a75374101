/*
 * Writes an async sequence to a stream as newline-delimited JSON. Each item is serialized with the
 * non-indented UI request options, ended by a newline and flushed, so a reader can take items one
 * at a time as they arrive.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.Ui;

public static class AsyncEnumerableUiRequestExtensions
{
	private static readonly byte[] NewLine = "\n"u8.ToArray();

	public static async Task WriteToNdJsonStreamAsync<T>(this IAsyncEnumerable<T> items, Stream stream, CancellationToken cancellationToken = default)
	{
		await foreach (var item in items.WithCancellation(cancellationToken))
		{
			// Use CancellationToken.None to avoid leaving a written item half way through.

			await JsonSerializer.SerializeAsync(stream, item, typeof(T), UiRequestJsonOptions.DefaultNotIndented, CancellationToken.None);
			// The newline is the only separator between items, so it relies on the non-indented
			// options keeping each item on one line.
			await stream.WriteAsync(NewLine, cancellationToken); // End of item.
			await stream.FlushAsync(cancellationToken);
		}
	}
}

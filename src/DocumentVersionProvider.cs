using System.Security.Cryptography;
using System.Text;
using Oblatix.ManicTime.Shared.DocumentDb;

internal class DocumentVersionProvider
{
	private readonly DocumentDatabase _documentDatabase;
	
	private string? _salt;
	private bool _isSaltLoaded;
	private string _signingKey;

	public DocumentVersionProvider(DocumentDatabase documentDatabase)
	{
		_documentDatabase = documentDatabase;
		
		CreateSigningKey();
	}

	private void CreateSigningKey()
	{
		_signingKey = "analysis";
	}

	public async Task<string?> GetVersionAsync()
	{
		// Computed once per instance. A null salt is cached too, because the flag, not the value,
		// marks it loaded.
		if (_isSaltLoaded)
		{
			return _salt;
		}

		var metadatas = await _documentDatabase.GetMetadataAsync("1", DocumentQuery.All);
		// Uses the earliest update time. With no metadata the salt stays null.
		var metadata = metadatas.MinBy(a => a.UpdatedUtcTime);
		var updatedDateTime = metadata?.UpdatedUtcTime;
		var date = updatedDateTime == null ? (DateOnly?)null : DateOnly.FromDateTime((DateTime)updatedDateTime);

		if (date == null)
		{
			_salt = null;
		}
		else
		{
			// Only the calendar day counts, so every time on the same UTC date gives the same
			// salt.
			var dayNumber = date.Value.DayNumber;
			var dayNumberBytes = BitConverter.GetBytes(dayNumber);
			_salt = CreateTaggedSignatureSalt(dayNumberBytes);
		}

		_isSaltLoaded = true;

		return _salt;
	}

	private string CreateTaggedSignatureSalt(byte[] bytes)
	{
		using var hmac = new HMACSHA256(System.Text.Encoding.UTF8.GetBytes(_signingKey));
		var signature = hmac.ComputeHash(bytes);
		// Result is Base64 of the day-number bytes, a dot, then Base64 of their HMAC-SHA256.
		// BitConverter bytes follow the machine's byte order.
		return Convert.ToBase64String(bytes) + "." + Convert.ToBase64String(signature);
	}
}

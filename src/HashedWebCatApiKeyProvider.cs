using System.Security.Cryptography;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Shared;
using Microsoft.Extensions.DependencyInjection;

internal class HashedWebCatApiKeyProvider : IWebCatApiKeyProvider
{
	private readonly LicenseStatusService _licenseStatusService;
	private readonly DocumentVersionProvider _documentVersionProvider;
	private readonly HashAlgorithm _md5 = MD5.Create();

	public HashedWebCatApiKeyProvider(IServiceProvider serviceProvider)
	{
		_licenseStatusService = serviceProvider.GetRequiredService<LicenseStatusService>();
		_documentVersionProvider = serviceProvider.GetRequiredService<DocumentVersionProvider>();
	}

	public async Task<string?> GetApiKeyAsync()
	{
		var status = _licenseStatusService.GetStatus();
		// No key when the license status is unknown or the server runs on premises.
		if (status == null || status.HostingEnvironment.IsOnPremises)
		{
			return null;
		}

		var cloudOptions = status.CloudOptions;
		// Without a hash type, falls back to the salt derived from document metadata.
		if (cloudOptions.HashType == default)
		{
			return await _documentVersionProvider.GetVersionAsync();
		}

		// Otherwise the key is the Base64 MD5 of the cloud hash's UTF-8 bytes.
		return Convert.ToBase64String(_md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(cloudOptions.Hash)));
	}
}

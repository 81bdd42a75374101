using System.Security.Cryptography;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DocumentDb;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

/// <summary>
/// Reads the key from app settings lazily. A settings change only marks it stale, and the next call
/// rereads it.
/// </summary>
public class CloudWebCatApiKeyProvider : IWebCatApiKeyProvider, IDisposable
{
	private readonly GlobalAppSettings _appSettings;
	private readonly ILogger<CloudWebCatApiKeyProvider> _logger;
	private readonly IDisposable _appSettingsSubscription;

	private readonly object _syncRoot = new object();
	private string? _apiKey;
	private bool _refreshApiKey = true;

	public CloudWebCatApiKeyProvider(
		GlobalAppSettings appSettings,
		ILogger<CloudWebCatApiKeyProvider> logger)
	{
		_appSettings = appSettings;
		_logger = logger;
		
		// The subscription is released in Dispose.
		_appSettingsSubscription = _appSettings.Subscribe(OnAppSettingsChanged);
	}

	public Task<string?> GetApiKeyAsync()
	{
		// The same lock guards the stale flag set by the settings callback, so a change is never
		// cleared before it has been read.
		lock (_syncRoot)
		{
			if (_refreshApiKey)
			{
				var oldApiKey = _apiKey;
				_apiKey = _appSettings.GetSnapshot().Get<string?>("automaticCategoryAssignment.apiKey");
					
				// Logs only when the value actually changes, not on every refresh.
				if (_apiKey != oldApiKey)
				{
					_logger.LogInformation(string.IsNullOrEmpty(_apiKey) ? "WebCat API key is not set" : "WebCat API key has been set");
				}
				
				_refreshApiKey = false;
			}
			
			return Task.FromResult(_apiKey);
		}
	}

	public void Dispose()
	{
		_appSettingsSubscription.Dispose();
	}

	private void OnAppSettingsChanged(IGlobalAppSettingsSnapshot snapshot)
	{
		lock (_syncRoot)
		{
			_refreshApiKey = true;
		}
	}
}

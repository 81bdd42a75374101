/*
 * Represents a Windows account as a user source, keyed by its security identifier string. Create
 * rejects a null identity and an anonymous one without a user SID. The display name lookup is
 * optional and is called with UserKey when details are asked for. WaitAsync ends the wait with a
 * TimeoutException once the timeout passes.
 */
using System;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Windows;

namespace Oblatix.ManicTime.Server.Users;

[SupportedOSPlatform("windows")]
public class WindowsUser : IUserSource
{
	private readonly Func<string, CancellationToken, Task<string>> _getDisplayNameBySidAsync;

	public string UserType => "Windows";

	public string UserKey { get; }

	public string Username { get; }

	public WindowsUser(string securityId, string username, Func<string, CancellationToken, Task<string>>? getDisplayNameBySidAsync = null)
	{
		UserKey = securityId;
		Username = username;
		_getDisplayNameBySidAsync = getDisplayNameBySidAsync;
	}

	public static WindowsUser Create(WindowsIdentity windowsIdentity, Func<string, CancellationToken, Task<string>>? getDisplayNameBySidAsync = null)
	{
		if (windowsIdentity == null)
			throw new ArgumentNullException(nameof(windowsIdentity));

		if (windowsIdentity.User == null)
			throw new ArgumentException("Cannot create anonymous windows user.", nameof(windowsIdentity));

		// The SID in string form becomes UserKey, and the identity's account name becomes
		// Username.
		var securityId = windowsIdentity.User.ToString();
		return new WindowsUser(securityId, windowsIdentity.Name, getDisplayNameBySidAsync);
	}

	/// <summary>
	/// The display name comes from the lookup the finder handed in; without one there is none.
	/// </summary>
	public async Task<UserDetails> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken) =>
		new(_getDisplayNameBySidAsync == null ? null : await _getDisplayNameBySidAsync(UserKey, cancellationToken).WaitAsync(timeout, cancellationToken));
}

/*
 * Resolves Windows accounts by name or by SID into WindowsUser objects and supplies their display
 * names. Both lookups end in FindByIdentityReference, which maps the SID back to an account name
 * and hands GetDisplayNameAsync to the new user as its name lookup. Display names are read on a
 * worker thread, first from the local machine and then from the domain.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Windows;

namespace Oblatix.ManicTime.Server.Users;

public class WindowsUserFinder : IWindowsUserFinder
{
	[SupportedOSPlatform("windows")]
	public WindowsUser? Find(string username)
	{
		// Names without a domain get the machine's NetBIOS domain: "alice" becomes that domain
		// plus "\alice", while "DOM\alice" and "alice@dom" are used unchanged.
		var account = new NTAccount(username.Contains('\\') || username.Contains('@') ? username : SharedWindowsHelper.GetMachineNetBiosDomain() + "\\" + username);
		try
		{
			var securityIdentifier = account.Translate(typeof(SecurityIdentifier));
			return FindByIdentityReference(securityIdentifier);
		}
		catch (SystemException)
		{
			// A name that cannot be translated to a SID gives null rather than an exception.
			return null;
		}
	}

	[SupportedOSPlatform("windows")]
	public WindowsUser? FindBySecurityId(string securityIdentifier)
	{
		// A malformed SID string throws from the SecurityIdentifier constructor, which this method
		// does not catch.
		return FindByIdentityReference(new SecurityIdentifier(securityIdentifier));
	}

	[SupportedOSPlatform("windows")]
	public Task<string?> GetDisplayNameAsync(string securityIdentifier, CancellationToken cancellationToken)
	{
		return Task.Run(delegate
		{
			try
			{
				// The local machine is tried first, so a local account's name wins over a domain
				// account with the same SID.
				foreach (ContextType contextType in new[] { ContextType.Machine, ContextType.Domain })
				{
					cancellationToken.ThrowIfCancellationRequested();
					string? displayName = GetDisplayName(securityIdentifier, contextType);
					// Checked again after each lookup, which can block, so a cancellation that
					// arrives during the call is seen before a name is returned.
					cancellationToken.ThrowIfCancellationRequested();
					if (displayName != null)
					{
						return displayName;
					}
				}
			}
			catch (Exception e) when (e is not OperationCanceledException)
			{
				// Other failures are logged and give null; cancellation still ends the task.
				ApplicationLog.WriteError(e);
			}

			return null;
		}, cancellationToken);
	}

	[SupportedOSPlatform("windows")]
	private string? GetDisplayName(string sid, ContextType context)
	{
		try
		{
			using PrincipalContext pc = new PrincipalContext(context);
			// Any error, including an unreachable domain, is logged and treated as not found.
			UserPrincipal? userPrincipal = UserPrincipal.FindByIdentity(pc, sid);
			if (userPrincipal != null)
			{
				return userPrincipal.DisplayName;
			}
		}
		catch (Exception e)
		{
			ApplicationLog.WriteError(e);
		}

		return null;
	}

	[SupportedOSPlatform("windows")]
	private WindowsUser? FindByIdentityReference(IdentityReference identityReference)
	{
		try
		{
			// An unmapped SID gives null.
			var ntAccount = identityReference.Translate(typeof(NTAccount));
			return new WindowsUser(identityReference.ToString(), ntAccount.Value, GetDisplayNameAsync);
		}
		catch (IdentityNotMappedException)
		{
			return null;
		}
	}
}

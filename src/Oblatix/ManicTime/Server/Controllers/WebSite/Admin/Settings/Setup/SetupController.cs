using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.Versioning;
using ContextType = System.DirectoryServices.AccountManagement.ContextType;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup;

[Route("ui-api/setup")]
public class SetupController : Controller
{
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
	private readonly GlobalAppSettings _globalAppSettings;
	private readonly IUserDatabase _userDatabase;
	private readonly ILogger<SetupController> _logger;


	public SetupController(
		IAuthorizationTokenAccessor authorizationTokenAccessor,
		GlobalAppSettings globalAppSettings,
		IUserDatabase userDatabase,
		ILogger<SetupController> logger)
	{
		_authorizationTokenAccessor = authorizationTokenAccessor;
		_globalAppSettings = globalAppSettings;
		_userDatabase = userDatabase;
		_logger = logger;
	}


	[Authorize]
	[HttpGet("")]
	public DeploymentFileDto Get()
	{
		_authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

		var currentSettings = _globalAppSettings.GetSnapshot().GetDeploymentContent();
		// Protect is called with true here, while CheckUser calls it with false before it reads
		// the stored password.
		DeploymentFilePassword.Protect(currentSettings, true);
		return currentSettings;
	}


	[Authorize]
	[HttpGet("checkUser")]
	public async Task<object> CheckUser(string clientUsername, string clientPassword, bool updateClientPassword, CancellationToken cancellationToken)
	{
		_authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

		try
		{
			// An empty or null username never reaches a lookup and is reported as Invalid.
			if (string.IsNullOrEmpty(clientUsername))
			{
				return ClientValidStatus.Invalid;
			}

			var appSettings = _globalAppSettings.GetSnapshot();
			if (appSettings.AuthenticationType() == "ManicTime")
			{
				// Usernames are matched in lowercase. No match means Invalid, an unlocked match
				// (LockSecret null) means Valid, and only locked matches mean Locked. More than
				// one unlocked match makes SingleOrDefault throw, and the catch turns that into
				// Invalid.
				var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", clientUsername.ToLower()), cancellationToken);
				if (users.Length == 0)
				{
					return ClientValidStatus.Invalid;
				}

				var user = users.SingleOrDefault(a => a.LockSecret == null);
				return user != null ? ClientValidStatus.Valid : ClientValidStatus.Locked;
			}

			// Other authentication types expect exactly one backslash: "CORP\alice" gives domain
			// CORP and user alice, while "alice" or "a\b\c" is Invalid.
			var userLogonInfo = clientUsername.Split('\\');
			if (userLogonInfo.Length != 2)
			{
				return ClientValidStatus.Invalid;
			}

			// Without a new password, the password saved in the deployment content is checked
			// instead. It is null when no content or server section is stored.
			if (!updateClientPassword)
			{
				var deploymentContent = _globalAppSettings.GetSnapshot().GetDeploymentContent();
				DeploymentFilePassword.Protect(deploymentContent, false);
				clientPassword = deploymentContent?.Server?.Password;
			}

			return CheckWindowsUser(userLogonInfo[0], userLogonInfo[1], clientPassword) ? ClientValidStatus.Valid : ClientValidStatus.Invalid;
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Error checking user {user}", clientUsername);
			return ClientValidStatus.Invalid;
		}
	}


	[SupportedOSPlatform("windows")]
	private bool CheckWindowsUser(string domain, string user, string password)
	{
		// A domain equal to this machine's name, ignoring case, is checked against local accounts.
		// Any other name is treated as a domain.
		var contextType = domain.EqualsIgnoringCase(Environment.MachineName) ? ContextType.Machine : ContextType.Domain;

		try
		{
			using var principalContext = new PrincipalContext(contextType, domain);
			return principalContext.ValidateCredentials(user, password);
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Error checking Windows user {user}", user);
			return false;
		}
	}


	[Authorize]
	[HttpPost("")]
	public object Post(CancellationToken cancellationToken)
	{
		_authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

		Response.ContentType = MediaTypes.ApplicationJson;
		// Content-Disposition attachment makes the browser save the response as
		// ManicTimeTrackerSettings.json.
		Response.Headers.Append("Content-Disposition", "attachment; filename=ManicTimeTrackerSettings.json");

		// A missing content or server section is filled with empty objects so the URL default can
		// apply. An unset URL becomes the current request's scheme and host.
		var deploymentContent = _globalAppSettings.GetSnapshot().GetDeploymentContent() ?? new DeploymentFileDto();
		deploymentContent.Server ??= new ClientSettingsServerDto();
		deploymentContent.Server.Url ??= $"{Request.Scheme}://{Request.Host}";
		deploymentContent._override = "forbid";

		// The file is indented, uses camelCase names and leaves out null values, so unset fields
		// do not appear in it.
		return Json(
			deploymentContent,
			new JsonSerializerSettings { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore, ContractResolver = new CamelCasePropertyNamesContractResolver() });
	}
}

/*
 * Middleware that authenticates some UI requests before the rest of the pipeline runs. When
 * routing has matched a UiRequests Post action with a requestName, the name is resolved to a type
 * through the request type cache. If that type carries a UiRequestAttribute with any access other
 * than None, the schemes of the default authorization policy authenticate the caller. No request
 * is rejected here, and the next middleware is always invoked.
 */
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Server.Ui;

public class UiRequestAuthenticationMiddleware
{
	private readonly RequestDelegate _next;

	public UiRequestAuthenticationMiddleware(RequestDelegate next)
	{
		_next = next;
	}

	public async Task Invoke(HttpContext context)
	{
		var uiRequestName = GetUiRequestName(context.GetRouteData());
		if (uiRequestName != null)
			await AuthenticateUiRequestAsync(context, uiRequestName);

		await _next.Invoke(context);
	}

	private static string? GetUiRequestName(RouteData routeData)
	{
		// All three route values must match; any other route gives null and skips authentication.
		if (routeData.Values["controller"] as string == "UiRequests" && routeData.Values["action"] as string == "Post" && routeData.Values["requestName"] is string result)
			return result;

		return null;
	}

	private static async Task AuthenticateUiRequestAsync(HttpContext context, string requestName)
	{
		var type = context.RequestServices.GetRequiredService<RequestTypeCache>().GetType(requestName);
		// An unknown request name gives a null type, and the request continues unauthenticated.
		var uiRequestAttribute = type?.GetCustomAttribute<UiRequestAttribute>(false);
		if (uiRequestAttribute != null && uiRequestAttribute.Access != UiRequestAccess.None)
		{
			var policyProvider = context.RequestServices.GetRequiredService<Microsoft.AspNetCore.Authorization.IAuthorizationPolicyProvider>();
			var policy = await policyProvider.GetDefaultPolicyAsync();
			var policyEvaluator = context.RequestServices.GetRequiredService<IPolicyEvaluator>();
			// Only authenticates; the result is not checked, so access checks are left to later
			// code.
			await policyEvaluator.AuthenticateAsync(policy, context);
		}
	}
}

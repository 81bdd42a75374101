using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.Ui;

/// <summary>
/// Takes UI requests by name: the JSON body is read into the request type of that name and sent to
/// its handler. A response that is an IAsyncEnumerable is written as newline-delimited JSON. With
/// multitenancy, the signed-in user's context (and so its settings scope) is current while the
/// handler runs.
/// </summary>
[Route("ui-api/requests")]
public class UiRequestsController(RequestTypeCache requestTypeCache, Mediator mediator, IMultitenancySettings multitenancySettings,
    IUserAccessor userAccessor, IAuthorizationTokenAccessor authorizationTokenAccessor, IUserContextScopeFactory userContextScopeFactory) : Controller
{
    [HttpPost("{requestName}")]
    public async Task<IActionResult> Post(string requestName, CancellationToken cancellationToken)
    {
        var requestType = requestTypeCache.GetType(requestName);
        if (requestType == null)
        {
            return NotFound();
        }

        using var reader = new StreamReader(Request.Body);
        var body = await reader.ReadToEndAsync(cancellationToken);
        var request = JsonSerializer.Deserialize(string.IsNullOrWhiteSpace(body) ? "{}" : body, requestType, UiRequestJsonOptions.Default)!;
        using var userContextScope = multitenancySettings.Enabled && userAccessor.User is { } user
            ? userContextScopeFactory.Create(new UserContext(user, authorizationTokenAccessor.Token, SettingsScopes.User(user.UserId)))
            : null;
        var response = await mediator.SendAsync(request, cancellationToken);

        var asyncEnumerable = response?.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAsyncEnumerable<>));
        if (asyncEnumerable != null)
        {
            Response.ContentType = "application/x-ndjson";
            var write = typeof(AsyncEnumerableUiRequestExtensions).GetMethod(nameof(AsyncEnumerableUiRequestExtensions.WriteToNdJsonStreamAsync))!
                .MakeGenericMethod(asyncEnumerable.GetGenericArguments()[0]);
            await (Task)write.Invoke(null, [response, Response.Body, cancellationToken])!;
            return new EmptyResult();
        }

        return new ObjectResult(response) { Formatters = { UiRequestJsonOutputFormatter.Default } };
    }
}

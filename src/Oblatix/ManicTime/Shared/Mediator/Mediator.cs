using System.Reflection;

namespace Oblatix.ManicTime.Shared.Mediator;

/// <summary>
/// Sends a request to its handler, resolved from the request's service provider.
/// </summary>
public class Mediator(IServiceProvider serviceProvider)
{
    public async Task<object?> SendAsync(object request, CancellationToken cancellationToken)
    {
        var requestType = request.GetType();
        // The handler type is IRequestHandler<request type, response type>, both known only at run
        // time.
        var handlerType = typeof(IRequestHandler<,>).MakeGenericType(requestType, RequestTypeCache.GetResponseType(requestType)!);
        var handler = serviceProvider.GetRequiredService(handlerType);
        // DoNotWrapExceptions lets a handler's exception reach the caller as itself, not wrapped
        // in a TargetInvocationException.
        var task = (Task)handlerType.GetMethod("Handle")!.Invoke(handler, BindingFlags.DoNotWrapExceptions, null, [request, cancellationToken], null)!;
        await task.ConfigureAwait(false);
        // Result is read by reflection because the task's result type is known only at run time.
        return task.GetType().GetProperty("Result")!.GetValue(task);
    }
}

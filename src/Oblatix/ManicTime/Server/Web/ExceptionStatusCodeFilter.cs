using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Oblatix.ManicTime.Server.Web;

/// <summary>
/// Answers the exceptions that stand for a refused request with their HTTP status and message.
/// </summary>
public class ExceptionStatusCodeFilter : IExceptionFilter
{
    /// <summary>
    /// Exceptions not listed are left unhandled for the next handler.
    /// </summary>
    public void OnException(ExceptionContext context)
    {
        // Subtypes match too, so for example ObjectDisposedException also becomes 400. Arms are
        // tried in order.
        int? statusCode = context.Exception switch
        {
            UnauthorizedAccessException => StatusCodes.Status403Forbidden,
            Shared.Timelines.NotFoundException => StatusCodes.Status404NotFound,
            Shared.OperationValidationException => StatusCodes.Status400BadRequest,
            InvalidOperationException => StatusCodes.Status400BadRequest,
            Shared.ArgumentValidationException => StatusCodes.Status400BadRequest,
            System.Text.Json.JsonException => StatusCodes.Status400BadRequest,
            _ => null
        };

        if (statusCode != null)
        {
            // The exception message becomes the response body.
            context.Result = new ObjectResult(context.Exception.Message) { StatusCode = statusCode };
            context.ExceptionHandled = true;
        }
    }
}

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// The operations the signed-in user holds.
/// </summary>
public class AuthorizationToken(IReadOnlySet<Operation> operations)
{
    public bool IsAuthorized(Operation operation) => operations.Contains(operation);

    /// <summary>
    /// Throws UnauthorizedAccessException, which the server answers with HTTP 403.
    /// </summary>
    public void AssertAuthorized(Operation operation)
    {
        if (!IsAuthorized(operation))
        {
            throw new UnauthorizedAccessException($"Operation {operation} is not allowed.");
        }
    }
}

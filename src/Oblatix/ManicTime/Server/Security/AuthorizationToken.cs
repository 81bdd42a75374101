namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// The operations the signed-in user holds.
/// </summary>
public class AuthorizationToken(IReadOnlySet<Operation> operations)
{
    /// <summary>
    /// No operations: for work that runs in a user's context on the server's own behalf.
    /// </summary>
    public static AuthorizationToken NotSet { get; } = new(new HashSet<Operation>());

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

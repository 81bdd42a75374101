using System.Reactive.Disposables;

namespace Oblatix.ManicTime.Server.Security;

public interface IUserContextScopeFactory
{
    IDisposable Create(UserContext context);
}

/// <summary>
/// The context is current for the calling async flow until the returned scope is disposed; then the
/// one before it is current again.
/// </summary>
public class UserContextScopeFactory : IUserContextScopeFactory
{
    public IDisposable Create(UserContext context)
    {
        var previous = UserContext.Ambient.Value;
        UserContext.Ambient.Value = context;
        return Disposable.Create(() => UserContext.Ambient.Value = previous);
    }
}

namespace Oblatix.ManicTime.Shared.Mediator;

/// <summary>
/// Finds request types by their type name among the server's request types.
/// </summary>
public class RequestTypeCache
{
    private readonly Dictionary<string, Type> _types = MainAssembly.Current.GetTypes()
        .Where(type => !type.IsAbstract && GetResponseType(type) != null)
        .ToDictionary(type => type.Name);

    public Type? GetType(string requestName) => _types.GetValueOrDefault(requestName);

    public static Type? GetResponseType(Type requestType) => requestType.GetInterfaces()
        .SingleOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRequest<>))?
        .GetGenericArguments()[0];
}

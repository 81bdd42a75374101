namespace Oblatix.ManicTime.Shared;

/// <summary>
/// A request's values do not pass its rules; the server answers with HTTP 400.
/// </summary>
public class ArgumentValidationException(string message) : Exception(message);

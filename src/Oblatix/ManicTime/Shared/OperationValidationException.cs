namespace Oblatix.ManicTime.Shared;

/// <summary>
/// The operation cannot be done with what it was given; the server answers it with HTTP 400.
/// </summary>
public class OperationValidationException(string message) : Exception(message);

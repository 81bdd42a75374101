namespace Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// What was asked for does not exist; the server answers it with HTTP 404.
/// </summary>
public class NotFoundException(string message) : Exception(message);

namespace Oblatix.ManicTime.Server.Screenshots;

/// <summary>
/// The record of a screenshot a user's computer sent.
/// </summary>
public record ScreenshotRecord(string Id, string UserId);

namespace Oblatix.ManicTime.Server.Notifications;

/// <summary>
/// A notification for a user.
/// </summary>
public record Notification(int Id, int UserId);

using System.Net.Mail;
using Oblatix.ManicTime.Server.Mailing;

namespace Oblatix.ManicTime.Shared.AppSettings;

public static partial class GlobalAppSettingsExtensions
{
    /// <summary>
    /// The SMTP server of the e-mail settings (email.*). The password is stored encrypted; a user
    /// name turns authentication on.
    /// </summary>
    public static EmailSettings GetEmailSettings(this IGlobalAppSettingsSnapshot snapshot) => new(
        snapshot.Get<string>("email.hostName"),
        snapshot.Get<int?>("email.port"),
        snapshot.Get<bool>("email.sslEnabled"),
        !string.IsNullOrEmpty(snapshot.Get<string>("email.username")),
        snapshot.Get<string>("email.username") ?? "",
        snapshot.Get<string>("email.password") ?? "");

    /// <summary>
    /// Null when no sender address is set; mails without a sender cannot be sent.
    /// </summary>
    public static MailAddress? GetFromMailAddress(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<string>("email.fromAddress") is { } address ? new MailAddress(address, snapshot.Get<string>("email.fromDisplayName")) : null;
}

namespace Oblatix.ManicTime.Server.Mailing;

public interface IMailSender
{
    /// <summary>
    /// Throws MailSendException when any message could not be sent.
    /// </summary>
    Task SendAsync(Mail mail, bool throwOnFirstError, CancellationToken cancellationToken);
}

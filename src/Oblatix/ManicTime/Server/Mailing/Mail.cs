using System.Net.Mail;

namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// One HTML mail to its recipients, with its attachments (inline images among them).
/// </summary>
public class Mail
{
    public MailAddress? From { get; init; }

    public required IReadOnlyCollection<MailAddress> To { get; init; }

    public required string Subject { get; init; }

    public required string HtmlContent { get; init; }

    public IEnumerable<Attachment> Attachments { get; init; } = [];
}

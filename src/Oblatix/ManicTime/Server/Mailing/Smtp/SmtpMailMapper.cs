/*
 * Turns a Mail into MimeKit messages for sending. CreateMailMessages decides how recipients are
 * spread over messages, CreateMailMessage builds each one with subject, sender, HTML body and
 * attachments, and CreateAttachment reads each non-inline attachment file from disk into a base64
 * part. Because the method uses yield, messages are built only as the caller enumerates them.
 */
using System.Net.Mail;
using MimeKit;

namespace Oblatix.ManicTime.Server.Mailing.Smtp;

public static class SmtpMailMapper
{
    public static IEnumerable<MimeMessage> CreateMailMessages(this Mail mail)
    {
        // With more than 20 recipients, for example 21, a single message carries all of them in
        // Bcc and has no To; with 20 or fewer, each recipient gets a separate message with only
        // their address in To, and an empty To list yields no messages.
        if (mail.To.Count > 20)
        {
            yield return mail.CreateMailMessage(
                bcc: mail.To.Select(a => new MailboxAddress(a.DisplayName, a.Address))
            );

            yield break;
        }

        foreach (var toMail in mail.To)
        {
            yield return mail.CreateMailMessage(
                to: [new MailboxAddress(toMail.DisplayName, toMail.Address)]
            );
        }
    }

    private static MimeMessage CreateMailMessage(
        this Mail mail,
        IEnumerable<InternetAddress>? to = null,
        IEnumerable<InternetAddress>? cc = null,
        IEnumerable<InternetAddress>? bcc = null
    )
    {
        var mimeMessage = new MimeMessage();
        if (to is not null)
        {
            mimeMessage.To.AddRange(to);
        }

        if (cc is not null)
        {
            mimeMessage.Cc.AddRange(cc);
        }

        if (bcc is not null)
        {
            mimeMessage.Bcc.AddRange(bcc);
        }

        mimeMessage.Subject = mail.Subject;
        mimeMessage.From.Add(new MailboxAddress(mail.From?.DisplayName, mail.From?.Address));

        var builder = new BodyBuilder();
        builder.TextBody = "";
        builder.HtmlBody = mail.HtmlContent;

        foreach (var attachment in mail.Attachments)
        {
            if (attachment.IsInline)
            {
                // Inline attachments are loaded as linked resources from the FileName path and
                // given their ContentId, so the HTML body can refer to them by cid.
                var item = builder.LinkedResources.Add(attachment.FileName);
                item.ContentId = attachment.ContentId;
            }
            else
            {
                builder.Attachments.Add(attachment.CreateAttachment());
            }
        }

        mimeMessage.Body = builder.ToMessageBody();

        return mimeMessage;
    }

    private static MimePart CreateAttachment(this Attachment attachment)
    {
        // The content type must split on "/" into exactly two parts, so "image/png" gives "image"
        // and "png", while "text" or "a/b/c" throws.
        var contentTypes = attachment.ContentType.Split("/");
        if (contentTypes.Length != 2)
        {
            throw new InvalidOperationException("Invalid content type");
        }

        // FileName locates the file on disk and is resolved against the current working directory
        // when relative, while Name is the file name shown to the recipient.
        var mimePart = new MimePart(contentTypes[0], contentTypes[1])
        {
            ContentId = attachment.ContentId,
            Content = new MimeContent(
                File.OpenRead(Path.GetFullPath(attachment.FileName, Directory.GetCurrentDirectory())),
                ContentEncoding.Default
            ),
            ContentDisposition = new ContentDisposition("attachment"),
            ContentTransferEncoding = ContentEncoding.Base64,
            FileName = attachment.Name
        };

        return mimePart;
    }
}

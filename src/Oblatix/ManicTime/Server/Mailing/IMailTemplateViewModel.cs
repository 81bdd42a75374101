namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// The model of a mail: its subject, the template it fills (Templates/{TemplateName}.mjml) and the
/// files it attaches.
/// </summary>
public interface IMailTemplateViewModel
{
    string Subject { get; }

    string TemplateName { get; }

    IReadOnlyList<Attachment> Attachments { get; }
}

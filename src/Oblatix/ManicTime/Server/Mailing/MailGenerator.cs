/*
 * Turns a mail model into a finished Mail by reading its MJML template from disk, filling it
 * through Scriban and rendering the result to HTML, then pairing that with the model's subject,
 * attachments and the recipients.
 */
using System.Net.Mail;
using Mjml.Net;
using Oblatix.ManicTime.Shared.TranslationServices;
using Scriban;
using Scriban.Runtime;

namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// Fills the model's MJML template (Scriban: the model's members by their C# names, and
/// t "key" for a translation) and renders it to HTML.
/// </summary>
public class MailGenerator(ITranslation translation)
{
    /// <summary>
    /// Templates are read from beside the application binaries, on every call.
    /// </summary>
    private static readonly string TemplatesDir = Path.Combine(AppContext.BaseDirectory, "Oblatix", "ManicTime", "Server", "Mailing", "Templates");

    public Mail GenerateMailMessages(MailAddress? from, string[] recipients, IMailTemplateViewModel model)
    {
        var path = Path.Combine(TemplatesDir, model.TemplateName + ".mjml");
        var globals = new ScriptObject();
        // Both renamers keep C# member names; Scriban otherwise exposes them in snake_case, which
        // the templates would not find.
        globals.Import(model, renamer: member => member.Name);
        globals.Import("t", new Func<string, string>(translation.Translate));
        var context = new TemplateContext { MemberRenamer = member => member.Name };
        context.PushGlobal(globals);
        // The path passed to Parse names the source in template errors.
        var mjml = Template.Parse(File.ReadAllText(path), path).Render(context);

        // A recipient string that is not a valid address makes the MailAddress constructor throw a
        // FormatException here.
        return new Mail
        {
            From = from,
            To = recipients.Select(recipient => new MailAddress(recipient)).ToArray(),
            Subject = model.Subject,
            HtmlContent = new MjmlRenderer().Render(mjml, new MjmlOptions()).Html,
            Attachments = model.Attachments
        };
    }
}

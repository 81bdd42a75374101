namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// The inline images of the mail templates (Templates/Images), referred to as "cid:" + file name.
/// </summary>
public static class MailAttachmentHelper
{
    private static readonly string ImagesDir = Path.Combine(AppContext.BaseDirectory, "Oblatix", "ManicTime", "Server", "Mailing", "Templates", "Images");

    public static Attachment ChevronLeftMjml { get; } = Image("chevron-left.png");

    public static Attachment ChevronRightMjml { get; } = Image("chevron-right.png");

    public static IEnumerable<Attachment> GetTemplateImages() => [Image("logo.png")];

    private static Attachment Image(string name) =>
        new() { IsInline = true, FileName = Path.Combine(ImagesDir, name), ContentId = name, ContentType = "image/png", Name = name };
}

namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// The SMTP server that mails are sent through; EmailPassword is encrypted with TripleDesCipher.
/// </summary>
public record EmailSettings(
    string? EmailHostName,
    int? EmailPort,
    bool EmailSslEnabled,
    bool EmailAuthEnabled,
    string EmailUsername,
    string EmailPassword);

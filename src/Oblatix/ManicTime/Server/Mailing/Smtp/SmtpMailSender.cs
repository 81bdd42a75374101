/*
 * Sends a Mail over SMTP with MailKit and collects failures instead of stopping at the first one,
 * unless asked to. The three-argument overload reads email settings from a snapshot of the global
 * app settings and delegates to the main overload. The main overload connects, authenticates with
 * the decrypted password when enabled, sends each message produced by SmtpMailMapper and then
 * disconnects. Collected errors, together with the addresses already reached, are raised at the
 * end as one MailSendException.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using MailKit.Net.Smtp;
using MailKit.Security;
using System.Net.Mail;

namespace Oblatix.ManicTime.Server.Mailing.Smtp;

public class SmtpMailSender : IMailSender
{
    private readonly GlobalAppSettings _globalAppSettings;

    public SmtpMailSender(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    public async Task SendAsync(
        Mail mail,
        bool throwOnFirstError,
        EmailSettings emailSettings,
        CancellationToken cancellationToken
    )
    {
        var exceptions = new List<Exception>();
        var successfullySentTo = new List<MailAddress>();

        var emailHostName = emailSettings.EmailHostName.MustNotBeNull();
        // An unset port falls back to 587.
        var emailPort = emailSettings.EmailPort ?? 587;
        // Enabled SSL means TLS on connect on port 465 and a required STARTTLS on any other port;
        // disabled SSL forces a plain connection.
        var secureSocketOption = emailSettings.EmailSslEnabled ? (emailPort == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls) : SecureSocketOptions.None;

        try
        {
            using var smtp = new MailKit.Net.Smtp.SmtpClient();
            await smtp.ConnectAsync(
                emailHostName,
                emailPort,
                secureSocketOption,
                cancellationToken
            ).ConfigureAwait(false);

            // Errors from authentication or from building messages, such as a bad content type or
            // a missing attachment file, are recorded here, and the finally still disconnects.
            try
            {
                if (emailSettings.EmailAuthEnabled)
                {
                    await smtp.AuthenticateAsync(
                        emailSettings.EmailUsername,
                        TripleDesCipher.Decrypt(emailSettings.EmailPassword),
                        cancellationToken
                    ).ConfigureAwait(false);
                }

                foreach (var mailMessage in mail.CreateMailMessages())
                {
                    try
                    {
                        // If not throwing on first error, catch the exception and send to the next email.
                        await smtp.SendAsync(mailMessage, cancellationToken).ConfigureAwait(false);
                        // Only To mailboxes are recorded, so a Bcc-only message for more than 20
                        // recipients adds no addresses even when it is sent.
                        successfullySentTo.AddRange(mailMessage.To.Mailboxes.Select(a => new MailAddress(a.Address)));
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(ex);

                        if (throwOnFirstError)
                        {
                            // Stops sending the remaining messages; when throwOnFirstError is
                            // false, every message is tried.
                            break;
                        }
                    }
                    finally
                    {
                        // Each message is disposed after its attempt, whether or not sending
                        // succeeded.
                        mailMessage.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }
            finally
            {
                await smtp.DisconnectAsync(true, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // Any exception reaching here, whether from connecting or from disconnecting, is
            // wrapped with the host, port and socket option.
            exceptions.Add(
                new InvalidOperationException(
                    $"Error establishing connection on host {emailHostName} and port {emailPort} " +
                    $"with secure socket option {secureSocketOption}",
                    ex
                )
            );
        }

        if (exceptions.Any())
        {
            // Raised only after all attempts, so the caller learns both the errors and who already
            // got the mail.
            throw new MailSendException(exceptions, successfullySentTo);
        }
    }

    public async Task SendAsync(Mail mail, bool throwOnFirstError, CancellationToken cancellationToken)
    {
        var snap = _globalAppSettings.GetSnapshot();
        var emailSettings = snap.GetEmailSettings();

        await SendAsync(mail, throwOnFirstError, emailSettings, cancellationToken).ConfigureAwait(false);
    }
}

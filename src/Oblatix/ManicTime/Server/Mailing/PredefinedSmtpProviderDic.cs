namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// Ids of the SMTP providers the settings offer; Custom is an SMTP server given by its own values.
/// </summary>
public static class PredefinedSmtpProviderDic
{
    public const string Custom = "Custom";
}

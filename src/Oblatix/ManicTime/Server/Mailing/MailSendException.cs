using System.Net.Mail;

namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// Thrown when some recipients failed; SuccessfullySentTo lists those who did receive it.
/// </summary>
public class MailSendException(IEnumerable<Exception> exceptions, IEnumerable<MailAddress> successfullySentTo)
    : AggregateException("The mail could not be sent to every recipient.", exceptions)
{
    public IEnumerable<MailAddress> SuccessfullySentTo { get; } = successfullySentTo;
}

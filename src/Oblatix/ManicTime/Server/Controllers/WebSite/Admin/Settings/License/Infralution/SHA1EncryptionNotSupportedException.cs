/*
 * Exception meaning SHA1 encryption is unsupported, with the usual constructors: none, a message,
 * or a message plus an inner exception.
 */
using System;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
	public class SHA1EncryptionNotSupportedException : Exception
	{
		public SHA1EncryptionNotSupportedException()
		{
		}

		public SHA1EncryptionNotSupportedException(string message) : base(message)
		{
		}

		public SHA1EncryptionNotSupportedException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}

using System.Security.Cryptography;
using System.Xml;

/// <summary>
/// Hidden helpers of ProtectedSettings. Nothing here decodes them.
/// </summary>
internal static class CryptoXmlHelper
{
    /// <summary>
    /// Every member here only throws NotSupportedException, so any call fails at once whatever the
    /// provider, reader or writer passed.
    /// </summary>
    public static RSACryptoServiceProvider wqb() => throw new NotSupportedException();

    public static void wpu(RSACryptoServiceProvider provider, XmlReader reader, string name) => throw new NotSupportedException();

    public static byte[] wpr(XmlReader reader, string name) => throw new NotSupportedException();

    public static void wpt(RSACryptoServiceProvider provider, XmlWriter writer, string name, bool includeSensitive) => throw new NotSupportedException();
}

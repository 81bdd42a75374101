/*
 * Holds a process-wide AES key and IV, set through SetKey and SetIv, and uses them to turn an
 * XElement into encrypted bytes and back. Encrypt and Decrypt throw InvalidOperationException
 * until both are set; later Set calls replace them for all following calls. The same IV is used
 * for every element.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;

static class KeyMaterialStore
{
    /// <summary>
    /// Each delegate returns the array captured when it was set.
    /// </summary>
    private static Func<byte[]> KeyOperation;
    private static Func<byte[]> IvOperation;

    internal static void SetKey(byte[] key)
    {
        KeyOperation = () => key;
    }

    internal static void SetIv(byte[] iv)
    {
        IvOperation = () => iv;
    }
        
    public static byte[] Encrypt(XElement xml)
    {
        if (KeyOperation == null || IvOperation == null)
        {
            throw new InvalidOperationException("start up key or iv missing");
        }

        using var aes = Aes.Create();
        // Aes.Create defaults to CBC with PKCS7 padding; a key other than 16, 24 or 32 bytes or an
        // IV other than 16 bytes makes this throw.
        using var encryptor = aes.CreateEncryptor(KeyOperation(), IvOperation());
        using var ms = new MemoryStream();
        using var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
        xml.Save(cs);
        // Writes the padded last block; without it the output would lack its final bytes.
        cs.FlushFinalBlock();
        var encryptedData = ms.ToArray();
        ms.Position = 0;
        return encryptedData;
    }

    public static XElement Decrypt(byte[] encryptedData)
    {
        if (KeyOperation == null || IvOperation == null)
        {
            throw new InvalidOperationException("start up key or iv missing");
        }
            
        using var aes = Aes.Create();
        using var decryptor = aes.CreateDecryptor(KeyOperation(), IvOperation());
        using var ms = new MemoryStream();
        // Plaintext is written through the decryptor into ms, then read back as XML.
        using var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write);
        
        // With a wrong key or damaged data, padding removal in FlushFinalBlock throws, which
        // FileXmlRepository catches.
        cs.Write(encryptedData);
        cs.FlushFinalBlock();
        ms.Position = 0;
        
        var xml = XElement.Load(ms);
        
        return xml;
    }
}

/*
 * Encrypts and decrypts strings with Triple DES, using a key and IV set beforehand through SetKey
 * and SetIv. Both must be set before Encrypt or Decrypt, which otherwise throw
 * InvalidOperationException. Plain text is UTF-8 encoded and cipher text is carried as Base64, so
 * Decrypt expects Encrypt's output made with the same key and IV.
 */
using System;
using System.Security.Cryptography;
using System.Text; 

internal static class TripleDesCipher
{
    private static Func<byte[]> _keyProvider;
    private static Func<byte[]> _ivProvider;

    internal static void SetKey(byte[] key)
    {
        // Stores a closure over the given array, so later changes to that array's contents are
        // seen by later calls.
        _keyProvider = () => key;
    }

    internal static void SetIv(byte[] iv)
    {
        _ivProvider = () => iv;
    }

    internal static string Encrypt(string value)
    {
        CheckProviders();
        string resultValue;
        // A new TripleDES instance is created for each call, with its default mode and padding.
        using (var cryptoProvider = TripleDES.Create())
        using (var encryptor = cryptoProvider.CreateEncryptor(_keyProvider(), _ivProvider()))
        {
            byte[] toEncryptedArray = Encoding.UTF8.GetBytes(value);
            byte[] resultArray = encryptor.TransformFinalBlock(toEncryptedArray, 0, toEncryptedArray.Length);
            resultValue = Convert.ToBase64String(resultArray);
        }
        return resultValue;
    }

    internal static string Decrypt(string value)
    {
        CheckProviders();
        string resultValue;
        using (var cryptoProvider = TripleDES.Create())
        using (var decryptor = cryptoProvider.CreateDecryptor(_keyProvider(), _ivProvider()))
        {
            // Input that is not valid Base64 throws here, before any decryption is attempted.
            byte[] encryptedArray = Convert.FromBase64String(value);
            byte[] resultArray = decryptor.TransformFinalBlock(encryptedArray, 0, encryptedArray.Length);
            resultValue = Encoding.UTF8.GetString(resultArray);
        }
        return resultValue;
    }

    private static void CheckProviders()
    {
        if (_keyProvider == null || _ivProvider == null)
            throw new InvalidOperationException("Set private key");
    }
}

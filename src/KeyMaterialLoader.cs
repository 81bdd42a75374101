/*
 * Reads key and IV material from environment variables and hands it to TripleDesCipher and
 * KeyMaterialStore; LoadKey and LoadIv are separate calls, and the cipher needs both before use.
 */
using System;
using System.Linq;

internal static class KeyMaterialLoader
{
    internal static void LoadKey()
    {
        string key = Environment.GetEnvironmentVariable("SERVER_TRIPLE_DES_KEY");
        // Each char becomes one byte by a cast that keeps only its low 8 bits; an unset variable
        // gives null, and Select then throws.
        TripleDesCipher.SetKey(key.Select(c => (byte)c).ToArray());
        KeyMaterialStore.SetKey(Convert.FromBase64String(Environment.GetEnvironmentVariable("SERVER_AES_KEY")));
    }

    internal static void LoadIv()
    {
        string iv = Environment.GetEnvironmentVariable("SERVER_TRIPLE_DES_IV");
        TripleDesCipher.SetIv(iv.Select(c => (byte)c).ToArray());
        KeyMaterialStore.SetIv(Convert.FromBase64String(Environment.GetEnvironmentVariable("SERVER_AES_IV")));
    }
}

using System;
using System.Linq;

internal static class KeyMaterialLoader
{
    internal static void LoadKey()
    {
        string key = "<TRIPLE_DES_KEY_PLACEHOLDER>";
        TripleDesCipher.SetKey(key.Select(c => (byte)c).ToArray());
        KeyMaterialStore.yjq(Convert.FromBase64String("<BASE64_KEY_PLACEHOLDER>"));
    }

    internal static void LoadIv()
    {
        string iv = "<TRIPLE_DES_IV_PLACEHOLDER>";
        TripleDesCipher.SetIv(iv.Select(c => (byte)c).ToArray());
        KeyMaterialStore.yjr(Convert.FromBase64String("<BASE64_IV_PLACEHOLDER>"));
    }
}

using System.Security.Cryptography;

namespace Oblatix.ManicTime.Server.Users;

/// <summary>
/// Random tokens and secrets: 32 random bytes as hexadecimal.
/// </summary>
public class TokenGenerator
{
    public string Generate() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
}

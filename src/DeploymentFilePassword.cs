using Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// Protects (true) or unprotects (false) the server password of a deployment file in place with
/// TripleDesCipher. The stored deployment file holds the password protected.
/// </summary>
internal static class DeploymentFilePassword
{
    internal static void Protect(DeploymentFileDto? deploymentFile, bool protect)
    {
        var server = deploymentFile?.Server;
        if (server?.Password != null)
        {
            server.Password = protect ? TripleDesCipher.Encrypt(server.Password) : TripleDesCipher.Decrypt(server.Password);
        }
    }
}

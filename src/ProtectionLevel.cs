/// <summary>
/// The protection level of ProtectedSettings; no level is named in the code.
/// </summary>
internal enum ProtectionLevel
{
}

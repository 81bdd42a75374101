/// <summary>
/// The kind of a stored licence key: None when no key is chosen (a trial), User for a name and key.
/// </summary>
internal enum LicenseKeyKind
{
    None,
    User
}

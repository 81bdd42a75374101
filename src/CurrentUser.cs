/// <summary>
/// The stored licence key with the details that the licence check gave for it.
/// </summary>
internal record CurrentUser(LicenseKey Key, LicenseDetails Details)
{
    /// <summary>
    /// No key chosen (a trial): no licence is in force, so there are no licensed seats.
    /// </summary>
    public static readonly CurrentUser NoneKeySelected = new(LicenseKey.Empty, new LicenseDetails(false, null, 0, null));
}

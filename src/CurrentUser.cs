using Oblatix.ManicTime.Shared;

/// <summary>
/// The stored licence key with the details that the licence check gave for it.
/// </summary>
internal record CurrentUser(LicenseKey Key, LicenseDetails Details)
{
    /// <summary>
    /// No key chosen (a trial): no licence is in force, so there are no licensed seats.
    /// </summary>
    public static readonly CurrentUser NoneKeySelected = new(LicenseKey.Empty, new LicenseDetails(false, null, 0, null));

    /// <summary>
    /// Where the licensed server runs: the host environment of this server.
    /// </summary>
    public LicenseHostingEnvironment HostingEnvironment { get; } = new(HostEnvironment.Type == "OnPremises");

    /// <summary>
    /// The hash that a cloud-hosted licence carries; none (HashType 0) on premises.
    /// </summary>
    public LicenseCloudOptions CloudOptions { get; } = new(0, "");
}

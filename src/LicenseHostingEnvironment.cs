/// <summary>
/// Carries a single flag and no other hosting state.
/// </summary>
internal record LicenseHostingEnvironment(bool IsOnPremises);

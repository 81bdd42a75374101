/// <summary>
/// Immutable record of a license's enabled flag, optional expiry, seat count and holder name.
/// </summary>
internal record LicenseDetails(bool IsEnabled,
    System.DateOnly? ExpiryDate,
    int? SeatCount,
    string HolderName);

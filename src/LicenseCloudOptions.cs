/// <summary>
/// HashType is a bare int; this record checks neither value.
/// </summary>
internal record LicenseCloudOptions(int HashType, string Hash);

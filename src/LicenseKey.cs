/// <summary>
/// Holds a license key as a kind plus a trimmed prefix and suffix, and converts it to and from one
/// text form: Format writes "None" or "prefix;suffix", and Parse reads that form back.
/// </summary>
internal record LicenseKey(LicenseKeyKind Kind, string Prefix, string Suffix) {
    public static readonly LicenseKey Empty = new LicenseKey(LicenseKeyKind.None, null, null);

    public string Prefix { get; } = Prefix?.Trim();

    public string Suffix { get; } = Suffix?.Trim();

    public static LicenseKey Create(string prefix, string suffix) {
        return new LicenseKey(LicenseKeyKind.User, prefix, suffix);
    }

    public string Format() {
        if (Kind == LicenseKeyKind.None) {
            return "None";
        }

        // A user key with either part null or empty formats as an empty string, and Parse turns
        // that back into null rather than a key.
        if (Kind == LicenseKeyKind.User && !string.IsNullOrEmpty(Prefix) && !string.IsNullOrEmpty(Suffix)) {
            return Prefix + ";" + Suffix;
        }

        return string.Empty;
    }

    public static LicenseKey Parse(string value) {
        if (string.IsNullOrWhiteSpace(value)) {
            return null;
        }

        if (value == "None") {
            return new LicenseKey(LicenseKeyKind.None, null, null);
        }

        var split = value.Split(";");
        return new LicenseKey(LicenseKeyKind.User, split[0], split[1]);
    }
}

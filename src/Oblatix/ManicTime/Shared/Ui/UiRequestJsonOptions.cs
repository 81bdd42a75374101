using System.Text.Json;

namespace Oblatix.ManicTime.Shared.Ui;

public static class UiRequestJsonOptions
{
    /// <summary>
    /// Web defaults: camelCase property names and case-insensitive reading.
    /// </summary>
    public static readonly JsonSerializerOptions Default = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public static readonly JsonSerializerOptions DefaultNotIndented = new(JsonSerializerDefaults.Web);
}

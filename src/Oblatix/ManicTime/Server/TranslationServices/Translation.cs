using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.TranslationServices;

/// <summary>
/// The English texts by key, from Translations.en.json beside this class; an unknown key stands
/// for itself.
/// </summary>
public class Translation : ITranslation
{
    private static readonly Dictionary<string, string> Texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Oblatix", "ManicTime", "Server", "TranslationServices", "Translations.en.json")))!;

    public string Translate(string key) => Texts.GetValueOrDefault(key, key);
}

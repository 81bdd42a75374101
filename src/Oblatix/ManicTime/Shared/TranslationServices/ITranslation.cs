namespace Oblatix.ManicTime.Shared.TranslationServices;

public interface ITranslation
{
    string Translate(string key);
}

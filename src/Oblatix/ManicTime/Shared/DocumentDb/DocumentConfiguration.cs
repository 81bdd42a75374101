using System.Globalization;

namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// How documents of one type are stored: the id that tells them apart. Without one, the type has a
/// single document.
/// </summary>
public class DocumentConfiguration
{
    private DocumentConfiguration(Type documentType, Func<object, string> getId)
    {
        DocumentType = documentType;
        GetId = getId;
    }

    public Type DocumentType { get; }

    public Func<object, string> GetId { get; }

    public static DocumentConfiguration Create<T>(Func<T, object>? getId = null)
    {
        return new DocumentConfiguration(typeof(T), document => getId == null ? "" : Convert.ToString(getId((T)document), CultureInfo.InvariantCulture)!);
    }
}

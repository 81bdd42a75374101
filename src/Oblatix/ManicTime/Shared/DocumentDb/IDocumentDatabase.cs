namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// A typed store on the document database; Configure runs once when storage is set up at start.
/// </summary>
public interface IDocumentDatabase
{
    void Configure();
}

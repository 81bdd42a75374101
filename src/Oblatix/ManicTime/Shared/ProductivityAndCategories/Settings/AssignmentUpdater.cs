using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// Nothing is stored until CommitAsync.
/// </summary>
public sealed class AssignmentUpdater(DocumentDatabase documentDatabase, List<Assignment> assignments) : IDisposable
{
    private readonly List<Assignment> _deleted = new();

    public void DeleteAll() => DeleteRange(_ => true);

    public void DeleteRange(Func<Assignment, bool> predicate)
    {
        // Matches are recorded before they are removed, because removing first would leave nothing
        // to record. The predicate runs twice, so it must give the same answer both times.
        _deleted.AddRange(assignments.Where(predicate));
        assignments.RemoveAll(assignment => predicate(assignment));
    }

    public async Task CommitAsync(CancellationToken cancellationToken)
    {
        foreach (var assignment in _deleted)
        {
            // If a delete throws, the list is kept whole, and a retry deletes every entry again.
            await documentDatabase.DeleteAsync(assignment, cancellationToken).ConfigureAwait(false);
        }

        // Cleared so that a second commit does not delete the same documents again.
        _deleted.Clear();
    }

    public void Dispose()
    {
    }
}

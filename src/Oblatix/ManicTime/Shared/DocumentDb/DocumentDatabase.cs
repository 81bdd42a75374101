using System.Collections.Concurrent;
using Dapper;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Json;

namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// Stores typed documents as JSON in the Document table, by type name and id.
/// </summary>
public class DocumentDatabase(DatabaseConnectionProvider connectionProvider)
{
    private readonly ConcurrentDictionary<Type, DocumentConfiguration> _configurations = new();

    public void Configure(DocumentConfiguration configuration)
    {
        _configurations[configuration.DocumentType] = configuration;
    }

    public async Task<IEnumerable<T>> GetAsync<T>(DocumentQuery query, CancellationToken cancellationToken)
    {
        await using var connection = await connectionProvider.GetOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var documents = await connection.QueryAsync<string>("SELECT Json FROM Document WHERE Type = @Type ORDER BY rowid", new { Type = typeof(T).Name }).ConfigureAwait(false);
        return documents.Select(json => JsonConvert.DeserializeObject<T>(json, JsonSettings.Default)!).ToArray();
    }

    /// <summary>
    /// When each document of the type of that name (the name GetAsync reads it under) was last
    /// stored, without reading the documents.
    /// </summary>
    public async Task<IEnumerable<DocumentMetadata>> GetMetadataAsync(string type, DocumentQuery query)
    {
        await using var connection = await connectionProvider.GetOpenConnectionAsync(CancellationToken.None).ConfigureAwait(false);
        return await connection.QueryAsync<DocumentMetadata>("SELECT UpdatedUtcTime FROM Document WHERE Type = @type", new { type }).ConfigureAwait(false);
    }

    /// <summary>
    /// Inserts the document, or replaces the stored one with the same id.
    /// </summary>
    public async Task UpdateAsync<T>(T document, CancellationToken cancellationToken)
    {
        await using var connection = await connectionProvider.GetOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        await connection.ExecuteAsync(
            "INSERT OR REPLACE INTO Document (Type, Id, Json, UpdatedUtcTime) VALUES (@Type, @Id, @Json, @UpdatedUtcTime)",
            new { Type = typeof(T).Name, Id = _configurations[typeof(T)].GetId(document!), Json = JsonConvert.SerializeObject(document, JsonSettings.Default), UpdatedUtcTime = DateTime.UtcNow }).ConfigureAwait(false);
    }

    public async Task DeleteAsync<T>(T document, CancellationToken cancellationToken)
    {
        await using var connection = await connectionProvider.GetOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        await connection.ExecuteAsync("DELETE FROM Document WHERE Type = @Type AND Id = @Id", new { Type = typeof(T).Name, Id = _configurations[typeof(T)].GetId(document!) }).ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes every document of T that matches.
    /// </summary>
    public async Task DeleteAllAsync<T>(Func<T, bool> match, CancellationToken cancellationToken)
    {
        foreach (var document in (await GetAsync<T>(DocumentQuery.All, cancellationToken).ConfigureAwait(false)).Where(match))
        {
            await DeleteAsync(document, cancellationToken).ConfigureAwait(false);
        }
    }
}

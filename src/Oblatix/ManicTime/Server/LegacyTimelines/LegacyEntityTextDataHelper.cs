/*
 * Converts between legacy XML text data and key/value pairs for timeline entities. Reading turns
 * each child element of the root into a camel-cased key with its text value. Writing builds one
 * Pascal-cased element per pair under a root named from a schema prefix, the entity type name and
 * "TextData". Only schemas listed in the prefix table produce text data, and any other schema
 * yields null.
 */
using System.Dynamic;
using System.Xml.Linq;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

public static class LegacyEntityTextDataHelper
{
    public static IEnumerable<KeyValuePair<string, object>> GetValuesFromTextData(string textData)
    {
        // A leading byte order mark character is stripped before parsing.
        if (!string.IsNullOrEmpty(textData) && textData[0] == '\uFEFF')
            textData = textData.Substring(1);

        // Null or empty text yields no pairs, and so does a document without a root.
        var root = string.IsNullOrEmpty(textData) ? null : XDocument.Parse(textData).Root;
        if (root == null)
            yield break;

        foreach (var element in root.Elements())
        {
            // Self-closing or otherwise empty elements are skipped, as is IsOvernightActivity.
            if (element.IsEmpty || element.Name.LocalName == "IsOvernightActivity")
                continue;

            // RelatedActivityId becomes an int when it parses, so "42" gives 42, but text such as
            // "abc" stays a string like every other element value.
            object value = element.Name.LocalName == "RelatedActivityId" && int.TryParse(element.Value, out var relatedActivityId)
                ? relatedActivityId
                : element.Value;

            yield return new KeyValuePair<string, object>(StringExtensions.ToCamelCase(element.Name.LocalName), value);
        }
    }

    public static string GetTextDataFromActivity(string schemaName, string entityTypeName, int? relatedActivityId, string activityNotes, ExpandoObject other)
    {
        return GetTextData(schemaName, entityTypeName, relatedActivityId, activityNotes, other);
    }

    public static string GetTextDataFromGroup(string schemaName, string entityTypeName, ExpandoObject other)
    {
        return GetTextData(schemaName, entityTypeName, null, null, other);
    }

    private static string GetTextData(string schemaName, string entityTypeName, int? relatedActivityId, string notes, ExpandoObject other)
    {
        // Returns null when nothing would be written: no extra values, no related activity id and
        // null notes.
        if ((other == null || !other.Any()) && !relatedActivityId.HasValue && notes == null)
            return null;

        // Unknown schemas return null here rather than reaching the exception in
        // GetTextDataRootName.
        if (!TextDataRootPrefixBySchemaName.ContainsKey(schemaName))
            return null;

        // Element order is the extra values first, then RelatedActivityId, then Notes.
        IEnumerable<KeyValuePair<string, object>> values = other ?? Enumerable.Empty<KeyValuePair<string, object>>();

        if (relatedActivityId.HasValue)
            values = values.Append(new KeyValuePair<string, object>("RelatedActivityId", relatedActivityId.Value));

        if (notes != null)
            values = values.Append(new KeyValuePair<string, object>("Notes", notes));

        // Keys go through ToPascalCase, the counterpart of the ToCamelCase used when reading.
        var elements = values
            .Select(v => new XElement(StringExtensions.ToPascalCase(v.Key), v.Value))
            .ToArray();

        if (elements.Length == 0)
            return null;

        // For example, schema prefix "Tag" with entity type "Group" gives the root
        // TagGroupTextData, written as single-line XML without indentation.
        return new XElement(GetTextDataRootName(schemaName, entityTypeName), elements).ToString(SaveOptions.DisableFormatting);
    }

    private static XName GetTextDataRootName(string schemaName, string entityTypeName)
    {
        var prefix = TextDataRootPrefixBySchemaName.GetValueOrDefault(schemaName);
        if (prefix == null)
            throw new InvalidOperationException("Unknown text data schema name: " + schemaName);

        return prefix + entityTypeName + "TextData";
    }

    /// <summary>
    /// Maps change-log schema type names to root-name prefixes and decides which schemas support
    /// text data.
    /// </summary>
    private static readonly Dictionary<string, string> TextDataRootPrefixBySchemaName = new()
    {
        { ChangeLogSchemas.Application.Type.Name, "Application" },
        { ChangeLogSchemas.Document.Type.Name, "Document" },
        { ChangeLogSchemas.ComputerUsage.Type.Name, "ComputerUsage" },
        { ChangeLogSchemas.Tag.Type.Name, "Tag" }
    };
}

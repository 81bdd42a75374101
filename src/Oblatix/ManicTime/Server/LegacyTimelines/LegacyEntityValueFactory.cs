/*
 * Builds EntityValues for legacy folder, group, group list and activity resources. Every result
 * goes through CreateNonNullValues. String resource ids of folders, groups and group lists are
 * turned into integer entity ids through the Change dictionaries passed in. The referenced
 * entities must therefore already be in those dictionaries, or the indexer throws
 * KeyNotFoundException.
 */
using Oblatix.ManicTime.Server.Resources;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

public static class LegacyEntityValueFactory
{
    public static EntityValues CreateFolder(FolderResource folder)
    {
        return EntityValues.CreateNonNullValues(new[]
        {
            new KeyValuePair<string, object>("name", folder.DisplayName),
            new KeyValuePair<string, object>("color", folder.Color),
            new KeyValuePair<string, object>("key", folder.DisplayKey)
        });
    }

    public static EntityValues CreateGroup(GroupResource group, Dictionary<string, Change> folders)
    {
        // Text data values are materialised with ToArray, so the All check and the later
        // enumeration do not parse the XML twice.
        IEnumerable<KeyValuePair<string, object>> values = LegacyEntityTextDataHelper.GetValuesFromTextData(group.TextData).ToArray();
        // DisplayName becomes the name only when the text data has no non-null name entry.
        if (values.All(v => v.Key != "name" || v.Value == null))
            values = values.Append(new KeyValuePair<string, object>("name", group.DisplayName));

        // A null FolderId gives a null folderId, and a set FolderId must exist in folders.
        int? folderId = group.FolderId != null ? folders[group.FolderId].EntityId : null;

        return EntityValues.CreateNonNullValues(values
            .Append(new KeyValuePair<string, object>("color", group.Color))
            .Append(new KeyValuePair<string, object>("skipColor", group.SkipColor))
            .Append(new KeyValuePair<string, object>("icon16", group.Icon16))
            .Append(new KeyValuePair<string, object>("icon32", group.Icon32))
            .Append(new KeyValuePair<string, object>("folderId", folderId))
            .Append(new KeyValuePair<string, object>("key", group.DisplayKey))
            .ToArray());
    }

    public static EntityValues CreateGroupList(GroupListResource groupList, Dictionary<string, Change> groups)
    {
        return EntityValues.CreateNonNullValues(new[]
        {
            new KeyValuePair<string, object>("color", groupList.Color),
            new KeyValuePair<string, object>("groupIds", groupList.GroupIds.Select(id => groups[id].EntityId).ToArray())
        });
    }

    public static EntityValues CreateActivity(ActivityResource activity, bool setName, Dictionary<string, Change> groups, Dictionary<string, Change> groupLists)
    {
        // An activity whose start and end times give no valid interval yields null instead of
        // values.
        var interval = ActivityTimeInterval.CreateValidOrNull(activity.StartTime, activity.EndTime);
        if (interval is null)
            return null;

        int? groupId = activity.GroupId != null ? groups[activity.GroupId].EntityId : null;
        int? groupListId = activity.GroupListId != null ? groupLists[activity.GroupListId].EntityId : null;

        // Text data values come first, then the fixed fields. Name is null unless setName is true,
        // and the interval field value is appended last.
        return EntityValues.CreateNonNullValues(LegacyEntityTextDataHelper.GetValuesFromTextData(activity.TextData)
            .Append(new KeyValuePair<string, object>("name", setName ? activity.DisplayName : null))
            .Append(new KeyValuePair<string, object>("groupId", groupId))
            .Append(new KeyValuePair<string, object>("groupListId", groupListId))
            .Append(new KeyValuePair<string, object>("isActive", activity.IsActive))
            .Append(interval.CreateFieldValue())
            .ToArray());
    }
}

using System.Dynamic;
using System.Net;
using Autofac;
using Oblatix.ManicTime.Server.LegacyTimelines;
using Oblatix.ManicTime.Server.Resources;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Server.Tests;

public class TimelinesTests
{
    /// <summary>
    /// 09:00 at UTC+01:00. Every tag activity in these tests is placed relative to this instant.
    /// </summary>
    private static readonly DateTimeOffset Nine = new(2025, 3, 3, 9, 0, 0, TimeSpan.FromHours(1));

    /// <summary>
    /// One-hour activity starting `hour` hours after Nine, e.g. hour 2 spans 11:00–12:00.
    /// </summary>
    private static TimelineActivity Tag(string name, int hour) =>
        new(new ActivityTimeInterval(Nine.AddHours(hour), Nine.AddHours(hour + 1)), EntityValues.CreateNonNullValues([new("name", name)]));

    /// <summary>
    /// A null device stores a timeline with no device. The tests use that as the owner's server tag
    /// timeline.
    /// </summary>
    private static async Task StoreAsync(TestServer server, string key, int ownerId, string? device, params TimelineActivity[] activities) =>
        await server.Container.Resolve<DocumentDatabase>().UpdateAsync(
            new Timeline { TimelineKey = key, OwnerId = ownerId, Schema = ChangeLogSchemas.Tag, DeviceName = device, Activities = [.. activities] }, CancellationToken.None);

    private static Task<HttpResponseMessage> MergeAsync(TestServer server, string user, string key) =>
        server.Client(user).PostAsync($"ui-api/myTimelines/{key}/merge", null);

    /// <summary>
    /// Ann's laptop timeline repeats "Project B" at 11:00, which the server timeline already holds.
    /// Only "Project A" is added, after the existing activity, and the source timeline is gone
    /// afterwards.
    /// </summary>
    [Fact]
    public async Task MergeCopiesTheTagsIntoTheOwnersServerTagTimelineAndDeletesTheSource()
    {
        using var server = new TestServer();
        await server.AddUserAsync("admin");
        var ann = await server.AddUserAsync("ann", "User");
        await StoreAsync(server, "ann-server-tags", ann.UserId, null, Tag("Project B", 2));
        await StoreAsync(server, "ann-laptop-tags", ann.UserId, "Laptop", Tag("Project A", 0), Tag("Project B", 2));

        Assert.Equal(HttpStatusCode.OK, (await MergeAsync(server, "admin", "ann-laptop-tags")).StatusCode);

        var timeline = Assert.Single(await server.Container.Resolve<ITimelineService>().GetTimelinesAsync(CancellationToken.None));
        Assert.Equal("ann-server-tags", timeline.TimelineKey);
        Assert.Equal(["Project B", "Project A"], timeline.Activities.Select(a => (string)a.Values["name"]));
        Assert.Equal(Nine, timeline.Activities[1].TimeInterval.StartTime);
    }

    /// <summary>
    /// Each refused request must leave the data untouched. The final checks confirm that all three
    /// timelines still exist and that the server tag timeline is still empty.
    /// </summary>
    [Fact]
    public async Task MergeIsRefusedWithoutEditTimelinesForUnknownTimelinesAndWithoutAnotherServerTagTimeline()
    {
        using var server = new TestServer();
        await server.AddUserAsync("admin");
        var ann = await server.AddUserAsync("ann", "User");
        var bob = await server.AddUserAsync("bob", "User");
        await StoreAsync(server, "ann-server-tags", ann.UserId, null);
        await StoreAsync(server, "ann-laptop-tags", ann.UserId, "Laptop", Tag("Project A", 0));
        await StoreAsync(server, "bob-laptop-tags", bob.UserId, "Laptop", Tag("Project A", 0));

        Assert.Equal(HttpStatusCode.Forbidden, (await MergeAsync(server, "ann", "ann-laptop-tags")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client().PostAsync("ui-api/myTimelines/ann-laptop-tags/merge", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await MergeAsync(server, "admin", "no-such-timeline")).StatusCode);
        // A server tag timeline cannot be merged into itself.
        Assert.Equal(HttpStatusCode.BadRequest, (await MergeAsync(server, "admin", "ann-server-tags")).StatusCode);
        // Bob has no server tag timeline to merge into.
        Assert.Equal(HttpStatusCode.BadRequest, (await MergeAsync(server, "admin", "bob-laptop-tags")).StatusCode);

        var timelines = await server.Container.Resolve<ITimelineService>().GetTimelinesAsync(CancellationToken.None);
        Assert.Equal(3, timelines.Count());
        Assert.Empty(timelines.Single(t => t.TimelineKey == "ann-server-tags").Activities);
    }

    [Fact]
    public void GetSchemaGivesTheSchemaOfALegacyTimelineType()
    {
        Assert.Same(ChangeLogSchemas.ComputerUsage, LegacyTimelineTypeSchemaMap.GetSchema("ManicTime/ComputerUsage", null));
    }

    /// <summary>
    /// A known type needs a matching generic type: "ManicTime/Tags" works with GroupList but not
    /// with Group. An unknown type gets a new schema whose base comes from the generic type. With
    /// no generic type the base is Group, and an unknown generic type yields null.
    /// </summary>
    [Fact]
    public void GetSchemaInheritsUnknownTypesAndChecksGenericTypes()
    {
        Assert.Same(ChangeLogSchemas.Tag, LegacyTimelineTypeSchemaMap.GetSchema("ManicTime/Tags", "ManicTime/Generic/GroupList"));
        Assert.Null(LegacyTimelineTypeSchemaMap.GetSchema("ManicTime/Tags", "ManicTime/Generic/Group"));
        Assert.Null(LegacyTimelineTypeSchemaMap.GetSchema("", null));

        var custom = LegacyTimelineTypeSchemaMap.GetSchema("Custom/Projects", null)!;
        Assert.Equal(new ChangeLogSchemaType("Custom/Projects", ChangeLogSchemas.Group.Type), custom.Type);
        Assert.Equal(ChangeLogSchemas.GroupList.Type, LegacyTimelineTypeSchemaMap.GetSchema("Custom/Projects", "ManicTime/Generic/GroupList")!.Type.BaseType);
        Assert.Null(LegacyTimelineTypeSchemaMap.GetSchema("Custom/Projects", "Custom/Generic"));
    }

    [Fact]
    public void GetTimelineTypeAndGenericTypeGivesTheLegacyTypesOfASchema()
    {
        Assert.Equal(Tuple.Create("ManicTime/Tags", "ManicTime/Generic/GroupList"),
            LegacyTimelineTypeSchemaMap.GetTimelineTypeAndGenericType(ChangeLogSchemas.Tag.Type.Name, ChangeLogSchemas.GroupList.Type.Name));
    }

    /// <summary>
    /// Names that are not legacy types pass through unchanged, and the generic type comes from the
    /// base schema. A base that is not a generic schema, such as Tag, throws ArgumentException.
    /// </summary>
    [Fact]
    public void GetTimelineTypeAndGenericTypeKeepsInheritedSchemaNamesAndRefusesOtherBaseSchemas()
    {
        Assert.Equal(Tuple.Create("Custom/Projects", "ManicTime/Generic/Group"),
            LegacyTimelineTypeSchemaMap.GetTimelineTypeAndGenericType("Custom/Projects", ChangeLogSchemas.Group.Type.Name));
        Assert.Throws<ArgumentException>(() => LegacyTimelineTypeSchemaMap.GetTimelineTypeAndGenericType("Custom/Projects", ChangeLogSchemas.Tag.Type.Name));
    }

    [Fact]
    public void GetValuesFromTextDataReadsTheElementsAsCamelCaseValues()
    {
        Assert.Equal([new("notes", "Call"), new("billable", "true")],
            LegacyEntityTextDataHelper.GetValuesFromTextData("<TagActivityTextData><Notes>Call</Notes><Billable>true</Billable></TagActivityTextData>"));
    }

    /// <summary>
    /// The BOM, the empty element and IsOvernightActivity are dropped, and the rest keep document
    /// order. RelatedActivityId becomes an int only when it parses, otherwise it stays a string.
    /// Empty text gives no values.
    /// </summary>
    [Fact]
    public void GetValuesFromTextDataSkipsAByteOrderMarkEmptyAndOvernightElementsAndParsesRelatedActivityId()
    {
        Assert.Equal([new("relatedActivityId", 7), new("notes", "x")], LegacyEntityTextDataHelper.GetValuesFromTextData(
            "\uFEFF<A><RelatedActivityId>7</RelatedActivityId><Empty /><IsOvernightActivity>true</IsOvernightActivity><Notes>x</Notes></A>"));
        Assert.Equal([new("relatedActivityId", "abc")], LegacyEntityTextDataHelper.GetValuesFromTextData("<A><RelatedActivityId>abc</RelatedActivityId></A>"));
        Assert.Empty(LegacyEntityTextDataHelper.GetValuesFromTextData(""));
    }

    /// <summary>
    /// Output order is the extra values first, then RelatedActivityId, then Notes. The root element
    /// is named after the schema. A custom schema, or nothing to write, gives null rather than an
    /// empty root element.
    /// </summary>
    [Fact]
    public void GetTextDataWritesTheValuesAsPascalCaseElements()
    {
        dynamic other = new ExpandoObject();
        other.billable = "true";
        Assert.Equal("<TagActivityTextData><Billable>true</Billable><RelatedActivityId>7</RelatedActivityId><Notes>Call</Notes></TagActivityTextData>",
            LegacyEntityTextDataHelper.GetTextDataFromActivity(ChangeLogSchemas.Tag.Type.Name, "Activity", 7, "Call", other));
        Assert.Equal("<ApplicationGroupTextData><Billable>true</Billable></ApplicationGroupTextData>",
            LegacyEntityTextDataHelper.GetTextDataFromGroup(ChangeLogSchemas.Application.Type.Name, "Group", other));
        Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromGroup("Custom/Projects", "Group", other));
        Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromActivity(ChangeLogSchemas.Tag.Type.Name, "Activity", null, null, new ExpandoObject()));
    }

    [Fact]
    public void EntityValueFactoryCreatesValuesWithIdsMappedThroughTheChanges()
    {
        // Resource ids such as "g1" are looked up here and replaced by the EntityId of their
        // change, e.g. "g1" becomes 21.
        var changes = new Dictionary<string, Change> { ["f1"] = new() { EntityId = 11 }, ["g1"] = new() { EntityId = 21 }, ["l1"] = new() { EntityId = 31 } };

        Assert.Equal(new EntityValues { ["name"] = "Work", ["key"] = "W" }, LegacyEntityValueFactory.CreateFolder(new FolderResource { DisplayName = "Work", DisplayKey = "W" }));
        // The name read from TextData ("Stored") wins over DisplayName ("Shown"). skipColor is
        // always written as false.
        Assert.Equal(new EntityValues { ["name"] = "Stored", ["skipColor"] = false, ["folderId"] = 11 },
            LegacyEntityValueFactory.CreateGroup(new GroupResource { TextData = "<G><Name>Stored</Name></G>", DisplayName = "Shown", FolderId = "f1" }, changes));
        Assert.Equal(new[] { 21 }, LegacyEntityValueFactory.CreateGroupList(new GroupListResource { GroupIds = ["g1"] }, changes)["groupIds"]);

        var activity = new ActivityResource { StartTime = Nine, EndTime = Nine.AddHours(1), GroupId = "g1", GroupListId = "l1", DisplayName = "Call", IsActive = true };
        Assert.Equal(new EntityValues
        {
            ["name"] = "Call", ["groupId"] = 21, ["groupListId"] = 31, ["isActive"] = true, ["timeInterval"] = new ActivityTimeInterval(Nine, Nine.AddHours(1))
        }, LegacyEntityValueFactory.CreateActivity(activity, true, changes, changes));
    }

    /// <summary>
    /// An end equal to or before the start gives null rather than an activity.
    /// </summary>
    [Fact]
    public void EntityValueFactoryGivesNoActivityForAnInvalidInterval()
    {
        Assert.Null(LegacyEntityValueFactory.CreateActivity(new ActivityResource { StartTime = Nine, EndTime = Nine }, true, [], []));
        Assert.Null(LegacyEntityValueFactory.CreateActivity(new ActivityResource { StartTime = Nine, EndTime = Nine.AddHours(-1) }, true, [], []));
    }
}

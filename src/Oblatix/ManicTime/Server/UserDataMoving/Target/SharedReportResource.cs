/*
 * Copies a shared report's id, hash, name, tag combinations and billable filter type into a plain
 * resource; Create reads these five values straight from the given SharedReport.
 */
using Oblatix.ManicTime.Server.SharedReports;

namespace Oblatix.ManicTime.Server.UserDataMoving.Target;

public class SharedReportResource
{
	public int Id { get; set; }
	public string? Hash { get; set; }
	public string? Name { get; set; }
	public string[]? TagCombinations { get; set; }
	public int BillableFilterType { get; set; }

	public static SharedReportResource Create(SharedReport sharedReport) =>
		new SharedReportResource { Id = sharedReport.Id, Hash = sharedReport.Hash, Name = sharedReport.Name, TagCombinations = sharedReport.TagCombinations, BillableFilterType = sharedReport.BillableFilterType };
}

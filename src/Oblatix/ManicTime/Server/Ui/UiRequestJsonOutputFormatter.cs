/*
 * Holds one shared JSON output formatter built from the default UI request serializer options.
 */
using System.Text.Json;
using Oblatix.ManicTime.Server.Teams;
using Oblatix.ManicTime.Shared.Ui;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace Oblatix.ManicTime.Server.Ui;

public static class UiRequestJsonOutputFormatter
{
	public static readonly SystemTextJsonOutputFormatter Default = new SystemTextJsonOutputFormatter(UiRequestJsonOptions.Default);
}

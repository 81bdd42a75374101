using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup;

/// <summary>
/// The answer of a client user check, written by name.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum ClientValidStatus
{
	Valid,
	Invalid,
	Locked
}

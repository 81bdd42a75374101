/*
 * Adds the UI request authentication middleware to the pipeline; it reads route values, so it must
 * run after routing has matched the request.
 */
using Microsoft.AspNetCore.Builder;

namespace Oblatix.ManicTime.Server.Ui;

public static class UiConfigurationExtensions
{
	public static IApplicationBuilder UseUi(this IApplicationBuilder app)
	{
		return app.UseMiddleware<UiRequestAuthenticationMiddleware>();
	}
}

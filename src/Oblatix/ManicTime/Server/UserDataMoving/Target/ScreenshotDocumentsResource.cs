/*
 * Carries the user, environment, time and sequence that identify one screenshot's documents;
 * Create fills all four properties at once.
 */
using System;

namespace Oblatix.ManicTime.Server.UserDataMoving.Target;

public class ScreenshotDocumentsResource
{
	public string? OpenIdConnectUserId { get; set; }
	public string? EnvironmentId { get; set; }
	public DateTimeOffset ScreenshotTime { get; set; }
	public long Sequence { get; set; }

	public static ScreenshotDocumentsResource Create(string? openIdConnectUserId, string environmentId, DateTimeOffset screenshotTime, long sequence) =>
		new ScreenshotDocumentsResource { OpenIdConnectUserId = openIdConnectUserId, EnvironmentId = environmentId, ScreenshotTime = screenshotTime, Sequence = sequence };
}

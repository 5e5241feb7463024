/*
 * Mouse speed is a percentage kept between 50 and 150, with 100 as the default; the response and
 * update request both start at that default.
 */
using System;

namespace pl.elmetix.eViewCore;

public static class EViewMouseSpeed
{
	public const int DefaultPercent = 100;
	public const int MinPercent = 50;
	public const int MaxPercent = 150;

	/// <summary>
	/// Clamps rather than rejects, so 30 becomes 50, 200 becomes 150, and 120 passes through
	/// unchanged.
	/// </summary>
	public static int Normalize(int value)
	{
		return Math.Clamp(value, MinPercent, MaxPercent);
	}
}

public sealed class EViewApiMouseSpeedResponse
{
	public bool Ok { get; set; }
	public string MachineId { get; set; } = "";
	public int SpeedPercent { get; set; } = EViewMouseSpeed.DefaultPercent;
}

public sealed class EViewApiMouseSpeedUpdateRequest
{
	public int SpeedPercent { get; set; } = EViewMouseSpeed.DefaultPercent;
}

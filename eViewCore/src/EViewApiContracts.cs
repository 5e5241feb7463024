/*
 * Request and response shapes for phone sign-in. The request carries a challenge ID, desktop
 * secret, device ID, optional device details and an approve flag. The response reports status and
 * may carry a verification code, names, a token with its UTC expiry, and the user.
 */
using System;

namespace pl.elmetix.eViewCore;

public sealed class EViewPhoneLoginRequest
{
	public string ChallengeId { get; set; } = "";
	public string DesktopSecret { get; set; } = "";
	public string DeviceId { get; set; } = "";
	public EViewApiClientDeviceInfo? ClientDevice { get; set; }
	public bool Approve { get; set; }
}

public sealed class EViewPhoneLoginResponse
{
	public bool Ok { get; set; }
	public string Status { get; set; } = "";
	public string ChallengeId { get; set; } = "";
	public string DesktopSecret { get; set; } = "";
	public string VerificationCode { get; set; } = "";
	public string ComputerName { get; set; } = "";
	public string AppName { get; set; } = "";
	public string DeviceId { get; set; } = "";
	public string Token { get; set; } = "";
	public DateTime ExpiresAtUtc { get; set; }
	public EViewApiUserDto? User { get; set; }
}

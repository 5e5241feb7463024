namespace pl.elmetix.eViewCore;

/// <summary>
/// QR text is intentionally ID-only: never put the desktop secret, token,
/// account data, or host name inside the machine-readable payload.
/// </summary>
public static class PhoneLoginPayload
{
	public static bool IsValidId(string? value)
	{
		// A valid ID is exactly 43 characters, each an ASCII letter, digit, '-' or '_'.
		return value is { Length: 43 } &&
			value.All(static c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');
	}

	public static string CreateLink(string challengeId)
	{
		if (!IsValidId(challengeId))
		{
			throw new ArgumentException("Invalid phone sign-in challenge.", nameof(challengeId));
		}

		return "https://remote-host.example/qr/#login=" + challengeId;
	}

	public static bool TryParse(string? value, out string challengeId)
	{
		challengeId = "";

		// Rejects text over 256 characters, user info, a non-default port and any query string, so
		// nothing besides the fragment can carry data.
		if (value is null || value.Length > 256 ||
			!Uri.TryCreate(value, UriKind.Absolute, out Uri? uri) ||
			uri.UserInfo.Length != 0 ||
			!uri.IsDefaultPort || uri.Query.Length != 0)
		{
			return false;
		}

		bool fieldLink = uri.Scheme == Uri.UriSchemeHttps &&
			uri.Host == "remote-host.example" &&
			(uri.AbsolutePath is "/qr/" or "/qr");
		bool mobileLink = uri.Scheme == "mydeskviewer" &&
			uri.Host == "login" &&
			uri.AbsolutePath is "/" or "";
		if ((!fieldLink && !mobileLink) ||
			!uri.Fragment.StartsWith("#login=", StringComparison.Ordinal))
		{
			return false;
		}

		// Skips the seven characters of "#login="; the remainder must itself pass IsValidId, or
		// challengeId stays empty.
		string id = uri.Fragment[7..];
		if (!IsValidId(id))
		{
			return false;
		}

		challengeId = id;
		return true;
	}
}

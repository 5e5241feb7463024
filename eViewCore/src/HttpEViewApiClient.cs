/*
 * Declares the error type and data shapes for an account API, and EViewUserLevel, which turns a
 * stored plan level and end date into the plan in effect and its limits. It covers sign-in by
 * identity token, access token or email and password, multi-factor setup and verification, device
 * listing and limits, account upsert and session records. The three login responses share one
 * shape: a token, device id, user and expiry, plus an MfaRequired flag with a challenge id and its
 * expiry. EViewUserLevel normalizes unknown levels to Basic before any lookup. It checks plan
 * expiry against today's date in a billing time zone that is resolved once, on first use.
 * EViewApiUserDto derives its plan name and lifetime flag from these helpers.
 */
namespace pl.elmetix.eViewCore;

public sealed class EViewApiException : Exception
{
    /// <summary>
    /// A null code or manage URL is stored as empty, so Code and ManageUrl are never null. The
    /// device counts default to 0 when a failure has nothing to report about them.
    /// </summary>
    public EViewApiException(System.Net.HttpStatusCode statusCode, string message, string code = "", string manageUrl = "", int deviceLimit = 0, int activeDevices = 0) : base(message)
    {
        StatusCode = statusCode;
        Code = code ?? "";
        ManageUrl = manageUrl ?? "";
        DeviceLimit = deviceLimit;
        ActiveDevices = activeDevices;
    }

    public System.Net.HttpStatusCode StatusCode { get; }
    public string Code { get; }
    public string ManageUrl { get; }
    public int DeviceLimit { get; }
    public int ActiveDevices { get; }
}

/// <summary>
/// Describes the calling device. It travels as the optional ClientDevice in each login request and
/// in the MFA verify request.
/// </summary>
public sealed class EViewApiClientDeviceInfo
{
    public string DeviceName { get; set; } = "";
    public string DeviceType { get; set; } = "";
    public string Platform { get; set; } = "";
    public string AppName { get; set; } = "";
    public string AppVersion { get; set; } = "";
}

/// <summary>
/// One registered device of the account, with its last IP address, first-seen time, last-use time
/// and expiry.
/// </summary>
public sealed class EViewApiAccountDeviceDto
{
    public string DeviceId { get; set; } = "";
    public string Description { get; set; } = "";
    public string DeviceName { get; set; } = "";
    public string DeviceType { get; set; } = "";
    public string Platform { get; set; } = "";
    public string AppName { get; set; } = "";
    public string AppVersion { get; set; } = "";
    public string LastIp { get; set; } = "";
    public DateTime FirstSeenUtc { get; set; }
    public DateTime LastUsedUtc { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
}

/// <summary>
/// DeviceLimit and ActiveDevices come back next to the list, so a client can compare usage with the
/// cap.
/// </summary>
public sealed class EViewApiAccountDevicesResponse
{
    public bool Ok { get; set; }
    public int DeviceLimit { get; set; }
    public int ActiveDevices { get; set; }
    public List<EViewApiAccountDeviceDto> Devices { get; set; } = new();
}

/// <summary>
/// Targets a device only by DeviceId, as the revoke request does.
/// </summary>
public sealed class EViewApiAccountDeviceRenameRequest
{
    public string DeviceId { get; set; } = "";
    public string Description { get; set; } = "";
}

public sealed class EViewApiAccountDeviceRevokeRequest
{
    public string DeviceId { get; set; } = "";
}

/// <summary>
/// Each login request carries a DeviceId and an optional ClientDevice next to its credential: an
/// identity token here, an access token or email and password in the others.
/// </summary>
public sealed class EViewApiGoogleLoginRequest
{
    public string IdToken { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public EViewApiClientDeviceInfo? ClientDevice { get; set; }
}

/// <summary>
/// The login response declares both token fields and MFA challenge fields. MfaSetupSuggested is a
/// separate flag.
/// </summary>
public sealed class EViewApiGoogleLoginResponse
{
    public bool Ok { get; set; }
    public string Token { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public EViewApiUserDto? User { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
    public bool MfaRequired { get; set; }
    public string MfaChallengeId { get; set; } = "";
    public DateTime MfaChallengeExpiresAtUtc { get; set; }
    public bool MfaSetupSuggested { get; set; }
}

public sealed class EViewApiMicrosoftLoginRequest
{
    public string AccessToken { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public EViewApiClientDeviceInfo? ClientDevice { get; set; }
}

public sealed class EViewApiMicrosoftLoginResponse
{
    public bool Ok { get; set; }
    public string Token { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public EViewApiUserDto? User { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
    public bool MfaRequired { get; set; }
    public string MfaChallengeId { get; set; } = "";
    public DateTime MfaChallengeExpiresAtUtc { get; set; }
    public bool MfaSetupSuggested { get; set; }
}

public sealed class EViewApiPasswordLoginRequest
{
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public EViewApiClientDeviceInfo? ClientDevice { get; set; }
}

public sealed class EViewApiPasswordLoginResponse
{
    public bool Ok { get; set; }
    public string Token { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public EViewApiUserDto? User { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
    public bool MfaRequired { get; set; }
    public string MfaChallengeId { get; set; } = "";
    public DateTime MfaChallengeExpiresAtUtc { get; set; }
    public bool MfaSetupSuggested { get; set; }
}

/// <summary>
/// Sends the challenge id with the code, the device id and optional device info.
/// </summary>
public sealed class EViewApiMfaVerifyRequest
{
    public string ChallengeId { get; set; } = "";
    public string Code { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public EViewApiClientDeviceInfo? ClientDevice { get; set; }
}

/// <summary>
/// Mirrors the login responses without the challenge fields. It keeps the setup suggestion.
/// </summary>
public sealed class EViewApiMfaLoginResponse
{
    public bool Ok { get; set; }
    public string Token { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public EViewApiUserDto? User { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
    public bool MfaSetupSuggested { get; set; }
}

public sealed class EViewApiMfaStatusResponse
{
    public bool Ok { get; set; }
    public bool Enabled { get; set; }
    public bool SetupSuggested { get; set; }
}

/// <summary>
/// Secret and ProvisioningUri describe the authenticator enrolment. Issuer starts with a fixed
/// default string.
/// </summary>
public sealed class EViewApiMfaSetupStartResponse
{
    public bool Ok { get; set; }
    public string Secret { get; set; } = "";
    public string ProvisioningUri { get; set; } = "";
    public string Issuer { get; set; } = "MyDeskViewer";
    public string AccountName { get; set; } = "";
}

public sealed class EViewApiMfaCodeRequest
{
    public string Code { get; set; } = "";
}

/// <summary>
/// Confirming setup returns Enabled and a list of recovery codes. The list starts empty instead of
/// null.
/// </summary>
public sealed class EViewApiMfaSetupConfirmResponse
{
    public bool Ok { get; set; }
    public bool Enabled { get; set; }
    public List<string> RecoveryCodes { get; set; } = new();
}

public sealed class EViewApiAccountUpsertRequest
{
    public string GoogleSubject { get; set; } = "";
    public string Email { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string DisplayName { get; set; } = "";
}

public sealed class EViewApiAccountUpsertResponse
{
    public bool Ok { get; set; }
    public long UserId { get; set; }
}

/// <summary>
/// Sends a token hash as bytes, not the token. It defaults to an empty array so it is never null.
/// </summary>
public sealed class EViewApiSessionCreateRequest
{
    public long UserId { get; set; }
    public byte[] TokenHash { get; set; } = Array.Empty<byte>();
    public string DeviceId { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
}

/// <summary>
/// Sends a stored user id and an email together.
/// </summary>
public sealed class EViewApiSessionValidateRequest
{
    public long StoredUserId { get; set; }
    public string Email { get; set; } = "";
}

public sealed class EViewApiSessionResponse
{
    public bool Ok { get; set; }
    public EViewApiUserDto? User { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
}

public sealed class EViewApiMeResponse
{
    public bool Ok { get; set; }
    public EViewApiUserDto? User { get; set; }
}

/// <summary>
/// Level codes run from 0 (Basic) to 3 (Advanced), with 2 as a test variant of Basic. The
/// session-mode constants reuse 0..2 in their own set. Each tier has its own device, session,
/// saved-computer and transfer caps.
/// </summary>
public static class EViewUserLevel
{
    public const int Basic = 0;
    public const int Pro = 1;
    public const int TestBasic = 2;
    public const int Advanced = 3;

    public const int SingleSession = 0;
    public const int MultipleSessions = 1;
    public const int TestSingleSession = 2;

    public const int BasicAccountDeviceLimit = 1;
    public const int ProAccountDeviceLimit = 2;
    public const int AdvancedAccountDeviceLimit = 5;

    public const int BasicRemoteSessionLimit = 1;
    public const int ProRemoteSessionLimit = 2;
    public const int AdvancedRemoteSessionLimit = 5;

    /// <summary>
    /// There is no Advanced constant. SavedComputerLimit returns int.MaxValue for that tier.
    /// </summary>
    public const int BasicSavedComputerLimit = 10;
    public const int ProSavedComputerLimit = 20;

    public const int BasicFileTransferConcurrentLimit = 1;
    public const int ProFileTransferConcurrentLimit = 2;
    public const int AdvancedFileTransferConcurrentLimit = 5;

    /// <summary>
    /// Maps 1, 2 and 3 to themselves and everything else, including negatives and 4 or more, to
    /// Basic. Each method here that takes a level normalizes it first, so an unknown level gets
    /// Basic treatment everywhere.
    /// </summary>
    public static int Normalize(int level)
    {
        return level switch { Pro => Pro, TestBasic => TestBasic, Advanced => Advanced, _ => Basic };
    }

    /// <summary>
    /// Counts TestBasic as Basic, while IsPaidPlan excludes it.
    /// </summary>
    public static bool IsBasic(int level)
    {
        int normalized = Normalize(level);
        return normalized == Basic || normalized == TestBasic;
    }

    public static bool IsPro(int level)
    {
        return Normalize(level) == Pro;
    }

    public static bool IsAdvanced(int level)
    {
        return Normalize(level) == Advanced;
    }

    public static bool IsPaidPlan(int level)
    {
        int normalized = Normalize(level);
        return normalized == Pro || normalized == Advanced;
    }

    public static bool IsTestUser(int level)
    {
        return Normalize(level) == TestBasic;
    }

    /// <summary>
    /// Derived from RemoteSessionLimit: Pro (2) and Advanced (5) give true, while Basic and
    /// TestBasic (1) give false.
    /// </summary>
    public static bool AllowsMultipleSessions(int level)
    {
        return RemoteSessionLimit(level) > 1;
    }

    /// <summary>
    /// Resolved once, on first use. It tries the IANA id, then the Windows id, then the machine's
    /// local zone, so it never throws.
    /// </summary>
    private static readonly Lazy<TimeZoneInfo> ProBillingTimeZone = new(() =>
    {
        try { return TimeZoneInfo.FindSystemTimeZoneById("Europe/Warsaw"); }
        catch
        {
            // Windows fallback for machines without Europe/Warsaw alias.
            try { return TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time"); }
            catch { return TimeZoneInfo.Local; }
        }
    });

    /// <summary>
    /// Converts the current UTC time into the billing zone and keeps only the date. At 23:30 UTC on
    /// a winter day, the zone is at UTC+1 and already on the next date.
    /// </summary>
    public static DateTime BillingToday()
    {
        return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, ProBillingTimeZone.Value).Date;
    }

    /// <summary>
    /// Same result as BillingToday.
    /// </summary>
    public static DateTime ProBillingToday()
    {
        return BillingToday();
    }

    /// <summary>
    /// Free levels, including TestBasic, are returned unchanged, and a paid level with no end date
    /// is returned as a lifetime plan. Otherwise only date parts are compared. For Pro valid until
    /// the 10th, the 10th still yields Pro and the 11th yields Basic (0).
    /// </summary>
    public static int Effective(int storedLevel, DateTime? planValidUntilDate)
    {
        int normalized = Normalize(storedLevel);
        if (!IsPaidPlan(normalized))
        {
            return normalized;
        }

        if (!planValidUntilDate.HasValue)
        {
            // Lifetime plan without an end date.
            return normalized;
        }

        // Date only. The subscription remains active through its end date in
        // the billing timezone and expires only after that date has ended.
        if (planValidUntilDate.Value.Date >= BillingToday())
        {
            return normalized;
        }

        return Basic;
    }

    /// <summary>
    /// Any unknown level gives false, because IsPaidPlan normalizes it to Basic.
    /// </summary>
    public static bool IsLifetimePlan(int storedLevel, DateTime? planValidUntilDate)
    {
        return IsPaidPlan(storedLevel) && !planValidUntilDate.HasValue;
    }

    /// <summary>
    /// Only Pro qualifies here. An undated Advanced plan gives false, although IsLifetimePlan gives
    /// true for it.
    /// </summary>
    public static bool IsLifetimePro(int storedLevel, DateTime? planValidUntilDate)
    {
        return Normalize(storedLevel) == Pro && !planValidUntilDate.HasValue;
    }

    /// <summary>
    /// Returns null when there is no end date. Otherwise it counts whole days between date parts:
    /// valid until the 15th on the 12th gives 3, the last valid day gives 0, and an expired plan
    /// goes negative. It does not check the level.
    /// </summary>
    public static int? PlanDaysRemaining(DateTime? planValidUntilDate)
    {
        if (!planValidUntilDate.HasValue)
        {
            return null;
        }

        return planValidUntilDate.Value.Date.Subtract(BillingToday()).Days;
    }

    public static int? ProDaysRemaining(DateTime? planValidUntilDate)
    {
        return PlanDaysRemaining(planValidUntilDate);
    }

    /// <summary>
    /// Caps are 1, 2 and 5 devices. TestBasic and unknown levels get the Basic cap.
    /// </summary>
    public static int AccountDeviceLimit(int level)
    {
        return Normalize(level) switch { Pro => ProAccountDeviceLimit, Advanced => AdvancedAccountDeviceLimit, _ => BasicAccountDeviceLimit };
    }

    public static int RemoteSessionLimit(int level)
    {
        return Normalize(level) switch { Pro => ProRemoteSessionLimit, Advanced => AdvancedRemoteSessionLimit, _ => BasicRemoteSessionLimit };
    }

    /// <summary>
    /// Client UI cap. Advanced uses int.MaxValue.
    /// </summary>
    public static int SavedComputerLimit(int level)
    {
        // Advanced uses int.MaxValue as an unlimited marker. HasUnlimitedSavedComputers gives the
        // same test without comparing against that marker.
        return Normalize(level) switch
        {
            Pro => ProSavedComputerLimit,
            Advanced => int.MaxValue,
            _ => BasicSavedComputerLimit
        };
    }

    public static bool HasUnlimitedSavedComputers(int level)
    {
        return Normalize(level) == Advanced;
    }

    /// <summary>
    /// Allows 1, 2 or 5 concurrent transfers, with TestBasic at the Basic value.
    /// </summary>
    public static int FileTransferConcurrentLimit(int level)
    {
        return Normalize(level) switch { Pro => ProFileTransferConcurrentLimit, Advanced => AdvancedFileTransferConcurrentLimit, _ => BasicFileTransferConcurrentLimit };
    }

    /// <summary>
    /// Android is allowed for Pro and Advanced, and iOS only for Advanced. Neither is allowed for
    /// TestBasic.
    /// </summary>
    public static bool AllowsAndroid(int level)
    {
        int normalized = Normalize(level);
        return normalized == Pro || normalized == Advanced;
    }

    public static bool AllowsIos(int level)
    {
        return Normalize(level) == Advanced;
    }

    /// <summary>
    /// TestBasic and unknown levels are both named "BASIC".
    /// </summary>
    public static string PlanName(int level)
    {
        return Normalize(level) switch { Pro => "PRO", Advanced => "ADVANCED", _ => "BASIC" };
    }
}

/// <summary>
/// The Plan-prefixed members are computed, while the Pro-prefixed ones are the stored values.
/// PlanValidUntil is a string, so PlanLifetime treats empty or whitespace as having no end date.
/// ProLifetime is stored on its own and is not derived from Level.
/// </summary>
public sealed class EViewApiUserDto
{
    public long Id { get; set; }
    public string Email { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public int Level { get; set; }
    public string PlanName => EViewUserLevel.PlanName(Level);
    public string ProValidUntil { get; set; } = "";
    public string PlanValidUntil => ProValidUntil;
    public bool ProLifetime { get; set; }
    /// <summary>
    /// Level 1 with an empty ProValidUntil gives true. Level 2 with an empty value gives false,
    /// because TestBasic is not a paid plan.
    /// </summary>
    public bool PlanLifetime => EViewUserLevel.IsPaidPlan(Level) && string.IsNullOrWhiteSpace(PlanValidUntil);
    public int? ProDaysRemaining { get; set; }
    public int? PlanDaysRemaining => ProDaysRemaining;
    public bool HasPassword { get; set; }
}

/*
 * Defines the data shapes exchanged with a remote API for settings, groups, peers, machine state,
 * access checks and telemetry. It also has three static helpers that keep setting values in range.
 * The session-timeout helper clamps minutes into 1..60. The stream-quality helper sends anything
 * outside the fixed profile range back to automatic mode. The clipboard helper treats its value as
 * a two-bit flag set and masks away unknown bits. The settings DTO and the update request take
 * their defaults from these helpers, so a freshly constructed object already holds in-range
 * values.
 */
using System;

namespace pl.elmetix.eViewCore
{
    public static class EViewSessionTimeout
    {
        public const int MinMinutes = 1;
        public const int MaxMinutes = 60;
        public const int DefaultMinutes = 5;

        /// <summary>
        /// Checks the inclusive bounds without correcting anything: 1 and 60 pass, while 0 and 61
        /// fail.
        /// </summary>
        public static bool IsValid(int minutes)
        {
            return minutes >= MinMinutes && minutes <= MaxMinutes;
        }

        /// <summary>
        /// Math.Clamp moves an out-of-range value to the nearest bound: 0 or -5 becomes 1, 90
        /// becomes 60, and 30 stays 30. Clamp throws only when min exceeds max, and these constants
        /// rule that out.
        /// </summary>
        public static int Normalize(int minutes)
        {
            return Math.Clamp(minutes, MinMinutes, MaxMinutes);
        }
    }

    /// <summary>
    /// Bundles groups, peers, settings and machine states into one reply. Every list and the
    /// settings object start as non-null empty instances, so a new object can be iterated without
    /// null checks.
    /// </summary>
    public sealed class EViewApiBootstrapResponse
    {
        public bool Ok { get; set; }
        public List<EViewApiGroupDto> Groups { get; set; } = new();
        public List<EViewApiPeerDto> Peers { get; set; } = new();
        public EViewApiSettingsDto Settings { get; set; } = new();
        public List<EViewApiMachineStateDto> MachineStates { get; set; } = new();
    }

    /// <summary>
    /// The profile id space has 0 for automatic quality and 1..10 for fixed profiles. Any other
    /// value counts as invalid.
    /// </summary>
    public static class EViewDefaultStreamQuality
    {
        public const int Auto = 0;
        public const int MinProfileId = 1;
        public const int MaxProfileId = 10;

        /// <summary>
        /// Only 1..10 counts as fixed. Auto (0), negatives and 11 or more all return false.
        /// </summary>
        public static bool IsFixed(int profileId)
        {
            return profileId >= MinProfileId && profileId <= MaxProfileId;
        }

        /// <summary>
        /// Out-of-range ids fall back to Auto instead of clamping: 7 stays 7, while 11 and -3 both
        /// become 0. This differs from the session timeout, where out-of-range values snap to the
        /// nearest bound.
        /// </summary>
        public static int Normalize(int profileId)
        {
            return IsFixed(profileId) ? profileId : Auto;
        }
    }

    /// <summary>
    /// A bit set with two known flags, values 1 and 2. Default turns on synchronization only, and
    /// Mask (3) covers both flags.
    /// </summary>
    public static class EViewClipboardOptions
    {
        public const int SynchronizationEnabled = 1;
        public const int AlwaysShowCopyNotification = 2;
        public const int Default = SynchronizationEnabled;
        public const int Mask = SynchronizationEnabled | AlwaysShowCopyNotification;

        /// <summary>
        /// ANDs with Mask so unknown bits are dropped: 7 becomes 3, 4 becomes 0, and 2 stays 2.
        /// </summary>
        public static int Normalize(int value)
        {
            return value & Mask;
        }

        /// <summary>
        /// Normalizes before testing, so stray high bits in a stored value never affect the answer.
        /// </summary>
        public static bool IsSynchronizationEnabled(int value)
        {
            return (Normalize(value) & SynchronizationEnabled) != 0;
        }

        public static bool IsAlwaysShowCopyNotificationEnabled(int value)
        {
            return (Normalize(value) & AlwaysShowCopyNotification) != 0;
        }

        /// <summary>
        /// Both the value and the flag are masked first, so an unknown flag bit neither sets nor
        /// clears anything. For example, value 1 with flag 2 enabled gives 3, and value 3 with flag
        /// 1 disabled gives 3 &amp; ~1 = 2. A flag of 4 masks to 0, so the value comes back only
        /// normalized.
        /// </summary>
        public static int SetFlag(int value, int flag, bool enabled)
        {
            int normalized = Normalize(value);
            int flagValue = Normalize(flag);
            return Normalize(enabled ? normalized | flagValue : normalized & ~flagValue);
        }
    }

    /// <summary>
    /// Defaults: session timeout enabled at 5 minutes, clipboard synchronization on, and automatic
    /// stream quality. The auto-properties do not normalize on assignment, so values must pass
    /// through the helpers to be kept in range.
    /// </summary>
    public sealed class EViewApiSettingsDto
    {
        public string? Lang { get; set; }
        public bool SessionTimeoutEnabled { get; set; } = true;
        public int SessionTimeoutMinutes { get; set; } = EViewSessionTimeout.DefaultMinutes;
        /// <summary>
        /// Only carries whether a machine password exists. The update request carries the password
        /// string itself.
        /// </summary>
        public bool MachinePasswordSet { get; set; }
        public int ClipboardOptions { get; set; } = EViewClipboardOptions.Default;
        public bool AllowBetaUpdates { get; set; }
        /// <summary>
        /// Fixed stream profile 1..10. Auto mode stores 0.
        /// </summary>
        public int DefaultStreamQualityProfileId { get; set; } = EViewDefaultStreamQuality.Auto;
    }

    /// <summary>
    /// Pairs every setting with a boolean Specified flag, as the Lang comment describes. The value
    /// defaults match those of the settings DTO.
    /// </summary>
    public sealed class EViewApiSettingsUpdateRequest
    {
        /// <summary>Spec indicates whether Lang should be written.</summary>
        public bool LangSpecified { get; set; }
        public string? Lang { get; set; }
        public bool SessionTimeoutEnabledSpecified { get; set; }
        public bool SessionTimeoutEnabled { get; set; } = true;
        public bool SessionTimeoutMinutesSpecified { get; set; }
        public int SessionTimeoutMinutes { get; set; } = EViewSessionTimeout.DefaultMinutes;
        /// <summary>
        /// Unlike the settings DTO, which exposes only MachinePasswordSet, this request carries the
        /// password text.
        /// </summary>
        public bool MachinePasswordSpecified { get; set; }
        public string? MachinePassword { get; set; }
        public bool ClipboardOptionsSpecified { get; set; }
        public int ClipboardOptions { get; set; } = EViewClipboardOptions.Default;
        public bool AllowBetaUpdatesSpecified { get; set; }
        public bool AllowBetaUpdates { get; set; }
        public bool DefaultStreamQualityProfileIdSpecified { get; set; }
        public int DefaultStreamQualityProfileId { get; set; } = EViewDefaultStreamQuality.Auto;
    }

    /// <summary>
    /// Settings is nullable here, so a reader should check both Ok and Settings for null.
    /// </summary>
    public sealed class EViewApiSettingsResponse
    {
        public bool Ok { get; set; }
        public EViewApiSettingsDto? Settings { get; set; }
    }

    /// <summary>
    /// Identifies the machine by id plus secret and carries the allow-without-prompt choice. The
    /// matching response returns an AllowWithoutPrompt value next to Ok.
    /// </summary>
    public sealed class EViewApiMachineAccessPreferenceRequest
    {
        public string MachineId { get; set; } = "";
        public string MachineSecret { get; set; } = "";
        public bool AllowWithoutPrompt { get; set; }
    }

    public sealed class EViewApiMachineAccessPreferenceResponse
    {
        public bool Ok { get; set; }
        public bool AllowWithoutPrompt { get; set; }
    }

    /// <summary>
    /// Uses the same id-plus-secret pair as the preference request, adding the password string.
    /// </summary>
    public sealed class EViewApiMachineAccessPasswordRequest
    {
        public string MachineId { get; set; } = "";
        public string MachineSecret { get; set; } = "";
        public string Password { get; set; } = "";
    }

    public sealed class EViewApiMachineAccessPasswordResponse
    {
        public string Password { get; set; } = "";
        public bool Ok { get; set; }
    }

    /// <summary>
    /// Action is a plain int code that the response returns next to Granted and MachineId.
    /// </summary>
    public sealed class EViewApiServiceActionConsumeRequest
    {
        public string MachineId { get; set; } = "";
        public int Action { get; set; }
        public string Token { get; set; } = "";
    }

    public sealed class EViewApiServiceActionConsumeResponse
    {
        public bool Ok { get; set; }
        public bool Granted { get; set; }
        public int Action { get; set; }
        public string MachineId { get; set; } = "";
    }

    /// <summary>
    /// Carries both a source and a target server id next to the machine, user machine and password.
    /// The response pairs Granted with an expiry time.
    /// </summary>
    public sealed class EViewApiMachinePasswordVerifyRequest
    {
        public string MachineId { get; set; } = "";
        public string UserMachine { get; set; } = "";
        public string Password { get; set; } = "";
        public int SourceServerId { get; set; }
        public int TargetServerId { get; set; }
    }

    public sealed class EViewApiMachinePasswordVerifyResponse
    {
        public bool Ok { get; set; }
        public bool Granted { get; set; }
        public DateTime ExpiresAtUtc { get; set; }
    }

    /// <summary>
    /// The nullable timestamps let a missing first-seen, last-seen or database-update time differ
    /// from a real value.
    /// </summary>
    public sealed class EViewApiMachineStateDto
    {
        public string MachineId { get; set; } = "";
        public string Login { get; set; } = "";
        public string Name { get; set; } = "";
        public string UserMachine { get; set; } = "";
        public DateTime? FirstSeenUtc { get; set; }
        public DateTime? LastSeenUtc { get; set; }
        public DateTime? LastDbUpdateUtc { get; set; }
        public int ScreenW { get; set; }
        public int ScreenH { get; set; }
        public bool Online { get; set; }
        public string RemoteEndpoint { get; set; } = "";
        public string VersionText { get; set; } = "";
    }

    /// <summary>
    /// Group ids are doubles here and in the peer and upsert shapes.
    /// </summary>
    public sealed class EViewApiGroupDto
    {
        public double Id { get; set; }
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// GroupName defaults to "All", unlike the upsert request, where it defaults to empty.
    /// HasMachineState travels with a copy of the machine-state fields: timestamps, screen size,
    /// online flag, endpoint and version.
    /// </summary>
    public sealed class EViewApiPeerDto
    {
        public double Id { get; set; }
        public string MachineId { get; set; } = "";
        public string UserMachine { get; set; } = "";
        public string OwnName { get; set; } = "";
        public string GroupName { get; set; } = "All";
        public double GroupId { get; set; }
        public int Merge { get; set; }
        public string AccessPassword { get; set; } = "";
        public int Fav { get; set; }
        public bool HasMachineState { get; set; }
        public DateTime? FirstSeenUtc { get; set; }
        public DateTime? LastSeenUtc { get; set; }
        public DateTime? LastDbUpdateUtc { get; set; }
        public int ScreenW { get; set; }
        public int ScreenH { get; set; }
        public bool Online { get; set; }
        public string RemoteEndpoint { get; set; } = "";
        public string VersionText { get; set; } = "";
    }

    public sealed class EViewApiPeerAccessPasswordRequest
    {
        public string MachineId { get; set; } = "";
        public string UserMachine { get; set; } = "";
        public string Password { get; set; } = "";
    }

    public sealed class EViewApiEnsureGroupRequest
    {
        public string Name { get; set; } = "";
    }

    public sealed class EViewApiGroupResponse
    {
        public bool Ok { get; set; }
        public EViewApiGroupDto? Group { get; set; }
    }

    /// <summary>
    /// A peer is named by PeerId as well as MachineId and UserMachine, and the group is given both
    /// by name and by id.
    /// </summary>
    public sealed class EViewApiPeerUpsertRequest
    {
        public double PeerId { get; set; }
        public string MachineId { get; set; } = "";
        public string UserMachine { get; set; } = "";
        public string OwnName { get; set; } = "";
        public string GroupName { get; set; } = "";
        public double GroupId { get; set; }
        public int Merge { get; set; }
        public string AccessPassword { get; set; } = "";
    }

    public sealed class EViewApiPeerResponse
    {
        public bool Ok { get; set; }
        public EViewApiPeerDto? Peer { get; set; }
    }

    /// <summary>
    /// Names the peer by id, machine id and user machine. The response reports Deleted apart from
    /// Ok.
    /// </summary>
    public sealed class EViewApiPeerDeleteRequest
    {
        public double PeerId { get; set; }
        public string MachineId { get; set; } = "";
        public string UserMachine { get; set; } = "";
    }

    public sealed class EViewApiDeletePeerResponse
    {
        public bool Ok { get; set; }
        public bool Deleted { get; set; }
    }

    /// <summary>
    /// Fav is an int, and the response returns the PeerId and Fav values along with Saved.
    /// </summary>
    public sealed class EViewApiPeerFavoriteRequest
    {
        public double PeerId { get; set; }
        public int Fav { get; set; }
        public string MachineId { get; set; } = "";
        public string UserMachine { get; set; } = "";
    }

    public sealed class EViewApiPeerFavoriteResponse
    {
        public bool Ok { get; set; }
        public bool Saved { get; set; }
        public double PeerId { get; set; }
        public int Fav { get; set; }
    }

    /// <summary>
    /// IncludeStatic sits next to the hardware and system fields. The write response reports
    /// StaticStored separately from Ok.
    /// </summary>
    public sealed class EViewApiMachineTelemetryStartupRequest
    {
        public string MachineId { get; set; } = "";
        public bool IncludeStatic { get; set; }
        public string SystemName { get; set; } = "";
        public string Frameworks { get; set; } = "";
        public string Processor { get; set; } = "";
        public long MemoryMb { get; set; }
        public string Disks { get; set; } = "";
        public string Language { get; set; } = "";
        public string AzureUser { get; set; } = "";
        public long SystemDriveFreeMb { get; set; }
        public long UserTempMb { get; set; }
        public long SystemTempMb { get; set; }
        public long UptimeSeconds { get; set; }
    }

    /// <summary>
    /// Sends one activity event as a string type together with the machine's uptime in seconds.
    /// </summary>
    public sealed class EViewApiMachineActivityRequest
    {
        public string MachineId { get; set; } = "";
        public string EventType { get; set; } = "";
        public long UptimeSeconds { get; set; }
    }

    public sealed class EViewApiMachineTelemetryWriteResponse
    {
        public bool Ok { get; set; }
        public bool StaticStored { get; set; }
    }

    /// <summary>
    /// Found is separate from Ok, so a successful call can still report no record, with System left
    /// null.
    /// </summary>
    public sealed class EViewApiMachineSystemResponse
    {
        public bool Ok { get; set; }
        public bool Found { get; set; }
        public EViewApiMachineSystemDto? System { get; set; }
    }

    public sealed class EViewApiMachineSystemDto
    {
        public string MachineId { get; set; } = "";
        public string SystemName { get; set; } = "";
        public string Frameworks { get; set; } = "";
        public string Processor { get; set; } = "";
        public long MemoryMb { get; set; }
        public string Disks { get; set; } = "";
        public string Language { get; set; } = "";
        public string AzureUser { get; set; } = "";
        public long SystemDriveFreeMb { get; set; }
        public long UserTempMb { get; set; }
        public long SystemTempMb { get; set; }
        public long LastUptimeSeconds { get; set; }
        public DateTime? StaticCollectedAtUtc { get; set; }
        public DateTime? StartupUpdatedAtUtc { get; set; }
        public DateTime? ActivityUpdatedAtUtc { get; set; }
    }

    /// <summary>
    /// Events starts as an empty list, so a new response can be enumerated without a null check.
    /// </summary>
    public sealed class EViewApiMachineActivityResponse
    {
        public bool Ok { get; set; }
        public bool Found { get; set; }
        public long LastUptimeSeconds { get; set; }
        public DateTime? UpdatedAtUtc { get; set; }
        public List<EViewApiMachineActivityEventDto> Events { get; set; } = new();
    }

    public sealed class EViewApiMachineActivityEventDto
    {
        public long Id { get; set; }
        public string EventType { get; set; } = "";
        public long UptimeSeconds { get; set; }
        public DateTime CreatedAtUtc { get; set; }
    }

    /// <summary>
    /// Total is a separate count from the Users list, so the two can differ.
    /// </summary>
    public sealed class EViewApiAdminUsersResponse
    {
        public bool Ok { get; set; }
        public int Total { get; set; }
        public List<EViewApiAdminUserDto> Users { get; set; } = new();
    }

    /// <summary>
    /// Declares no members, so it carries no fields of its own.
    /// </summary>
    public sealed class EViewApiAdminUserDto
    {
    }
}

/*
 * Pins the plan rules in EViewUserLevel: unknown levels become Basic, and a paid level lapses
 * after its end date, counted in billing time. It also covers each tier's limits and name and the
 * days left until the end date.
 */
using pl.elmetix.eViewCore;

namespace eViewTests;

public class PlanTests
{
	/// <summary>
	/// -1 and 4 lie outside the known levels and become Basic.
	/// </summary>
	[Theory]
	[InlineData(-1, EViewUserLevel.Basic)]
	[InlineData(4, EViewUserLevel.Basic)]
	[InlineData(EViewUserLevel.TestBasic, EViewUserLevel.TestBasic)]
	[InlineData(EViewUserLevel.Advanced, EViewUserLevel.Advanced)]
	public void UnknownLevelsNormalizeToBasic(int level, int normalized)
	{
		Assert.Equal(normalized, EViewUserLevel.Normalize(level));
	}

	[Fact]
	public void PaidPlanLastsThroughItsEndDateInBillingTime()
	{
		// Dates are built from BillingToday, so the checks follow billing time and not the
		// machine's local date.
		DateTime today = EViewUserLevel.BillingToday();

		Assert.Equal(EViewUserLevel.Pro, EViewUserLevel.Effective(EViewUserLevel.Pro, null));
		// An end date equal to today still counts as active.
		Assert.Equal(EViewUserLevel.Advanced, EViewUserLevel.Effective(EViewUserLevel.Advanced, today));
		// An end date of yesterday drops Pro to Basic, while TestBasic keeps its level with the
		// same past date.
		Assert.Equal(EViewUserLevel.Basic, EViewUserLevel.Effective(EViewUserLevel.Pro, today.AddDays(-1)));
		Assert.Equal(EViewUserLevel.TestBasic, EViewUserLevel.Effective(EViewUserLevel.TestBasic, today.AddDays(-1)));
		// An unknown level becomes Basic even with no end date.
		Assert.Equal(EViewUserLevel.Basic, EViewUserLevel.Effective(9, null));
	}

	/// <summary>
	/// TestBasic and the unknown level 7 get the Basic limits and name; Advanced's saved-computer
	/// limit is int.MaxValue.
	/// </summary>
	[Theory]
	[InlineData(EViewUserLevel.Basic, 1, 1, 10, 1, false, "BASIC")]
	[InlineData(EViewUserLevel.TestBasic, 1, 1, 10, 1, false, "BASIC")]
	[InlineData(EViewUserLevel.Pro, 2, 2, 20, 2, true, "PRO")]
	[InlineData(EViewUserLevel.Advanced, 5, 5, int.MaxValue, 5, true, "ADVANCED")]
	[InlineData(7, 1, 1, 10, 1, false, "BASIC")]
	public void EachTierHasItsLimitsAndName(int level, int devices, int sessions, int savedComputers, int transfers, bool multipleSessions, string planName)
	{
		Assert.Equal(devices, EViewUserLevel.AccountDeviceLimit(level));
		Assert.Equal(sessions, EViewUserLevel.RemoteSessionLimit(level));
		Assert.Equal(savedComputers, EViewUserLevel.SavedComputerLimit(level));
		Assert.Equal(transfers, EViewUserLevel.FileTransferConcurrentLimit(level));
		Assert.Equal(multipleSessions, EViewUserLevel.AllowsMultipleSessions(level));
		Assert.Equal(planName, EViewUserLevel.PlanName(level));
	}

	[Fact]
	public void PlanDaysRemainingCountsCalendarDaysInBillingTime()
	{
		DateTime today = EViewUserLevel.BillingToday();

		Assert.Null(EViewUserLevel.PlanDaysRemaining(null));
		// Counts whole calendar days, so a later hour on the same day gives 0, a past date gives a
		// negative count, and no end date gives null.
		Assert.Equal(0, EViewUserLevel.PlanDaysRemaining(today.AddHours(23)));
		Assert.Equal(3, EViewUserLevel.PlanDaysRemaining(today.AddDays(3)));
		Assert.Equal(-2, EViewUserLevel.PlanDaysRemaining(today.AddDays(-2)));
	}
}

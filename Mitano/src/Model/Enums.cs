/*
 * Enums for the calendar model: repeat handling, calendar kinds, item status and differences,
 * alert methods, invitee replies, recurrence and sync direction, plus an interface that yields a
 * control for a given source.
 */
using System;

using Mitano.Common;

namespace Mitano.Model
{
	public interface IHasAdvancedProperties
	{
		System.Windows.Forms.Control GetAdvancedControl(object Source);
	}

	public enum CalendarRepeats
	{
		[StringValue("Create separate events")]
		Individual,
		[StringValue("One event with date rule (RDATE)")]
		UseRDate,
		[StringValue("One event with deduced rule (RRULE)")]
		UseRRule
	}

	public enum ItemFormat
	{
		Brief,
		Verbose
	}

    public enum CalendarType
    {
        [StringValue("Undefined")]
        Undefined,

        [StringValue("Google")]
        Google,
        
        [StringValue("Lotus Notes 6")]
        LotusNotes6,
        
        [StringValue("Lotus Notes 8")]
        LotusNotes8,

        MicrosoftOutlook,

        [StringValue("Microsoft Exchange")]
        MicrosoftExchange,

        WebDav
    }

	public enum ItemStatus
	{
		None,
		Confirmed,
		Tentative,
		Cancelled
	}

	public enum AlertMethod
	{
		Alert,
		/// <summary>
		/// Alert is 0, so numbering jumps: Email 2, None 3, Sms 4, Unspecified 5, and 1 is unused.
		/// </summary>
		Email = 2,
		None,
		Sms,
		Unspecified
	}

	public enum InviteeStatus
	{
		None,
		Invited,
		Accepted,
		Tentative,
		Declined,
		/// <summary>
		/// Unknown shares the value 0 with None.
		/// </summary>
		Unknown = None
	}

	/// <summary>
	/// Values are distinct powers of two, so differences can be ORed: Title | Dates gives 34.
	/// </summary>
	public enum ItemDifference
	{
		None = 0,
		Class = 1,
		Title = 2,
		Status = 4,		Content = 8,
		Location = 16,
		Dates = 32,
		Invitees = 64
	}

	public enum RepetitionFrequency
	{
		Weekly,
		Fortnightly,
		Monthly,
		Yearly
	}

	/// <summary>
	/// Each day is one bit, so Monday | Friday gives 34.
	/// </summary>
	[Flags]
	public enum RecurDays
	{
		Sunday = 1,
		Monday = 2,
		Tuesday = 4,
		Wednesday = 8,
		Thursday = 16,
		Friday = 32,
		Saturday = 64
	}

	public enum SyncDirection
	{
		[StringValue("Left To Right")]
		LeftToRight = 1,
		/// <summary>
		/// Both, 3, equals LeftToRight | RightToLeft.
		/// </summary>
		[StringValue("Right To Left")]
		RightToLeft = 2,
		[StringValue("Both")]
		Both = 3
	}

	public enum RecurFrequency
	{
		Daily,
		Weekly,
		Monthly,
		Yearly
	}

	[Flags]
	public enum RecurMonths
	{
		January = 1,
		February = 2,
		March = 4,
		April = 8,
		May = 16,
		June = 32,
		July = 64,
		August = 128,
		September = 256,
		October = 512,
		November = 1024,
		December = 2048
	}
}

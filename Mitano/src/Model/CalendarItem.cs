/*
 * Holds one calendar entry in a form shared by all calendar sources: title, location, content,
 * status, an id, a list of event times with their alerts, and a list of invitees. The property
 * setters and the SetEventTimes/SetInvitees methods mark the item dirty only when a value really
 * changes and isLoading is false; Save clears the flag. Equality walks the fields in a fixed
 * order, logs the first one that differs, and ignores Id and Content. For XML, an item with one
 * event time and at most one alert per time is written as flat StartTime/EndTime/Alert attributes;
 * otherwise the ShouldSerialize methods write the EventTimes list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Mitano.Model
{	
	/// <summary>
	/// Base class for any enity with a calendar, a start / end time, a title, and other details.
	/// </summary>
	public class CalendarItem : MarshalByRefObject
	{
		/// <summary>
		/// One logger is shared by every instance.
		/// </summary>
		private static Mitano.Common.Loggers log = Mitano.Common.LogManager.GetLoggers();
		
		public static string SyncIdName			= "http://mitano.com.au/#CalendarSync.Id";
		public static string SyncIsOwnerName	= "http://mitano.com.au/#CalendarSync.IsOwner";
		public static string SyncIsRepetition	= "http://mitano.com.au/#CalendarSync.IsRepetition";
		public static Guid   SyncProps			= new Guid("2c2f9627-85b7-4bcc-94ca-7a98c716f826");
		public static int    SyncIdNum			= 1;
		public static int    SyncIsOwnerNum		= 2;

		#region Protected Members
		/// <summary>
		/// The source's own object for this entry; it is reached through EntryObject and is never
		/// written to XML.
		/// </summary>
		protected object	entry;
		protected ItemStatus status;
		/// <summary>
		/// Set through Dirty, cleared by Save, read through IsDirty.
		/// </summary>
		protected bool isDirty;
		/// <summary>
		/// Changed only through Owner and read through IsOwner.
		/// </summary>
		protected bool isOwner;
		protected string title;
		protected string location;
		protected string content;
		protected Guid id;
		#endregion
		#region Cached properties
		/// <summary>
		/// A collection of EventTime objects that specify when an appointment and all or any of its repetitions occur.
		/// </summary>
		private List<EventTime> eventTimes;
		/// <summary>
		/// A list of invitees to the meeting.
		/// </summary>
		private List<Invitee>	invitees;
		#endregion
		#region Control Members
		/// <summary>
		/// While true, the setters and the SetEventTimes/SetInvitees methods store new values
		/// without marking the item dirty.
		/// </summary>
		protected bool isLoading;
		#endregion

		#region Exposed Properties
		/// <summary>
		/// Returns the underlying Exchange object or Lotus Notes object or whatever.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public object EntryObject { get { return entry; } set { entry = value; } }
		
		[XmlAttribute]
		public string Ref { get; set; }

		[XmlElement]
		public string Debug { get; set; }
		
		[XmlAttribute]
		public bool IsRepeating
		{
			get
			{
				// Two or more event times count as repeating; an empty list gives false.
				return eventTimes.Count > 1;
			}
		}

		/// <summary>
		/// Gets whether the entry is valid. e.g. confidential items in Outlook will be invalid.
		/// </summary>
		[XmlIgnore]
		public virtual bool IsValid { get { return true; } }

		[XmlAttribute]
		public bool IsRepetition { get; set; }
		[XmlAttribute]
		public bool SyncEnabled { get; set; }
			
		/// <summary>
		/// Not written as XML: the rules read from a calendar are kinds of RecurInfo that the
		/// serializer cannot write, and an item it fails on would leave the debug file unreadable.
		/// </summary>
		[TypeConverter(typeof(ExpandableObjectConverter))]
		[XmlIgnore]
		public RecurInfo RecurInfo { get; set; }

		public List<EventTime> EventTimes { get { return eventTimes; } }
		
		public List<Invitee>   Invitees	{ get { return invitees; } }
		#endregion
		#region Internal properties / methods
		/// <summary>
		/// Set whether this item has been marked if it needs updating or not.
		/// </summary>
		internal void Dirty(bool State) { isDirty = State; }
		/// <summary>
		/// Set whether this item has been marked if it needs updating or not.
		/// </summary>
		internal void Owner(bool State) { isOwner = State; }
		/// <summary>
		/// Sets the Guid from a string value.
		/// </summary>
		internal Guid SetId(string s) 
		{ 
			// A null or unparsable string is logged and leaves id unchanged, so the previous id is
			// returned.
			try { id = new Guid(s); }
			catch (Exception ex) { log.Write(Common.LogLevel.Error, string.Format("Invalid Guid string: {1}", this.GetType().ToString(), s), ex); }
			return id;
		}
		#endregion
		#region Useful 1-value converters
		/// <summary>
		/// Returns a data source for examining.
		/// </summary>
		[XmlIgnore]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public object _Data { get { if (_data == null) _data = GetData(); return _data; } }
		/// <summary>
		/// Cache for _Data. A null result from GetData is not kept, so GetData runs again on the
		/// next read.
		/// </summary>
		private object _data;
		/// <summary>
		/// Returns a data source for examining
		/// </summary>
		protected virtual object GetData() { return null; }

		/// <summary>
		/// Gets the starting time of the event - if there is only 1 time.
		/// </summary>
		[XmlAttribute]
		public DateTime StartTime
		{
			get 
			{ 
				// Needs exactly one event time and no event time with two or more alerts. Two
				// event times, or one time with two alerts, give DateTime.MinValue.
				if (hasOneEventAndNotMultipleAlarms())
					return EventTimes[0].StartTime; 
				else return DateTime.MinValue;
			}
			// The empty setter lets XmlSerializer write this property; any value read back is
			// dropped.
			set { }
		}
		/// <summary>
		/// Gets the end time of the event - if there is only 1 time.
		/// </summary>
		[XmlAttribute]
		public DateTime EndTime
		{ 
			get 
			{
				if (hasOneEventAndNotMultipleAlarms())
					return EventTimes[0].EndTime; 
				else return DateTime.MinValue;
			} 
			set { }
		}
		/// <summary>
		/// Gets the alarm time of the event - if there is only 1 time AND 1 alarm.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(0)]
		public int AlertMinutes
		{
			get
			{
				// Unlike StartTime, this needs exactly one event time carrying exactly one alert.
				// One time with no alerts gives -1, and so does one time with two alerts.
				if (hasOneAlarm())
					return EventTimes[0].Alerts[0].Minutes;
				else return -1;
			}
			set { }
		}
		[XmlAttribute]
		[DefaultValue(0)]
		public int AlertHours
		{
			get
			{
				if (hasOneAlarm())
					return EventTimes[0].Alerts[0].Hours;
				else return -1;
			}
			set { }
		}
		[XmlAttribute]
		[DefaultValue(0)]
		public int AlertDays
		{
			get
			{
				if (hasOneAlarm())
					return EventTimes[0].Alerts[0].Days;
				else return -1;
			}
			set { }
		}
		[XmlAttribute]
		[DefaultValue(AlertMethod.None)]
		public AlertMethod AlertMethod 
		{
			get
			{
				// Falls back to None under the same conditions as the other alert properties.
				if (hasOneAlarm())
					return EventTimes[0].Alerts[0].Method;
				else return AlertMethod.None;
			}
			set { }
		}
		// Helper methods for XmlSerializer
		public bool ShouldSerializeEventTimes() { return EventTimes != null && (EventTimes.Count > 1 || hasMultipleAlarms()); }
		/// <summary>
		/// The flat attributes and the EventTimes list are never both written. One time with one
		/// alert writes the attributes, one time with two alerts writes the list, and an item with
		/// no times writes neither.
		/// </summary>
		public bool ShouldSerializeStartTime() { return hasOneEventAndNotMultipleAlarms(); }
		public bool ShouldSerializeEndTime() { return hasOneEventAndNotMultipleAlarms(); }
		public bool ShouldSerializeAlertMinutes() { return hasOneEventAndNotMultipleAlarms(); }
		public bool ShouldSerializeAlertHours() { return hasOneEventAndNotMultipleAlarms(); }
		public bool ShouldSerializeAlertDays() { return hasOneEventAndNotMultipleAlarms(); }
		public bool ShouldSerializeAlertMethod() { return hasOneEventAndNotMultipleAlarms(); }

		/// <summary>
		/// Event times whose Alerts is null are skipped. Callers test EventTimes for null before
		/// calling this.
		/// </summary>
		private bool hasMultipleAlarms()
		{
			foreach (EventTime et in EventTimes)
			{
				if (et.Alerts != null && et.Alerts.Count > 1)
					return true;
			}
			return false;
		}
		private bool hasOneEventAndNotMultipleAlarms() 
		{
			return EventTimes != null && EventTimes.Count == 1 && !hasMultipleAlarms();
		}
		private bool hasOneAlarm()
		{
			// Differs from hasOneEventAndNotMultipleAlarms: a single time with no alerts passes
			// that check but fails this one.
			return EventTimes != null && EventTimes.Count == 1 && EventTimes[0].Alerts != null && EventTimes[0].Alerts.Count == 1;
		}
		#endregion

		#region Constructors
		//--------------------------------------
		public CalendarItem()
		{
			// These are the only list instances the item ever holds. The Set methods clear and
			// refill them in place, so lists obtained from EventTimes or Invitees stay current.
			eventTimes = new List<EventTime>();
			invitees = new List<Invitee>();
			SyncEnabled = true;
		}
		public CalendarItem(string RefId, string Title, string Location, string Content) : this()
		{
			// These go through the setters, so a new item with a non-null Title, Location or
			// Content starts out dirty. A null argument is ignored.
			this.Ref = RefId;
			this.Title = Title;
			this.Location = Location;
			this.Content = Content;
		}
		#endregion

		#region Save properties from normalised object.
		/// <summary>
		/// Copies the properties of this CalendarItem to another CalendarItem.
		/// </summary>
		public CalendarItem CopyTo(CalendarItem Item, bool Deep)
		{
			// Values pass through the destination's setters, so the destination is marked dirty
			// only for values that differ. A null Title, Location or Content in this item leaves
			// the destination's value in place.
			Item.Id = this.Id;
			Item.Title = this.Title;
			Item.Status = this.Status;
			Item.Location = this.Location;
			Item.Content = this.Content;
			// The destination receives new EventTime objects, but the Alert objects and the
			// RecurInfo on the next line are the same instances as this item's.
			Item.SetEventTimes(this.EventTimes);
			Item.RecurInfo = this.RecurInfo;

			// Without Deep, the destination keeps its own invitees.
			if (Deep)
				Item.SetInvitees(this.Invitees);
			
			return Item;
		}
		#endregion
		
		#region Comparers
		//---------------------------------------
		private ItemDifference getFirstDifference(object obj)
		{
			// The checks run in this order: class, title ignoring case, status, location
			// (case-sensitive), event time count, invitee count, each event time, each invitee.
			// "Meeting" and "MEETING" match, but "Room 1" and "room 1" differ.
			if (!(obj is CalendarItem))
				return ItemDifference.Class;
			
			CalendarItem ci = obj as CalendarItem;
			if (!string.Equals(Title, ci.Title, StringComparison.InvariantCultureIgnoreCase)) return ItemDifference.Title;
			if (Status != ci.Status) return ItemDifference.Status;
			if (Location != ci.Location) return ItemDifference.Location;
			if (this.EventTimes.Count != ci.EventTimes.Count) return ItemDifference.Dates;
			if (this.Invitees.Count != ci.Invitees.Count) return ItemDifference.Invitees;
			
			// Both lists are compared position by position, so the same invitees in another order
			// count as an Invitees difference.
			for (int i = 0; i < eventTimes.Count; i++)
			{
				if (!eventTimes[i].Equals(ci.EventTimes[i], false))
					return ItemDifference.Dates;
			}
			for (int i = 0; i < invitees.Count; i++)
			{
				if (!invitees[i].Equals(ci.Invitees[i]))
					return ItemDifference.Invitees;
			}
			
			return ItemDifference.None;
		}
		#endregion

		#region Obsolete, looking for alternative to interface technique...
		/// <summary>
		/// Delete this event if deletion is enabled and the entry is valid.
		/// </summary>
		public void Delete() { IsDeleting = true; Dirty(true); }
		#endregion
		
		#region Overridden methods
		public bool Equals(object obj, int Depth)
		{
			// Equals(object) comes here with Depth 0. The result is true only when
			// getFirstDifference finds nothing, so the items' Id and Content never affect it.
			ItemDifference diff = getFirstDifference(obj);
			// The difference and the values that caused it are logged at trace level on every
			// comparison.
			log.WriteFormat(Mitano.Common.LogLevel.Trace, "Difference={0} {1}", diff, getDiffValues(this, obj, diff));
			return diff == ItemDifference.None;
		}
		public override string ToString() { return ToString(ItemFormat.Brief); }

		public string ToString(ItemFormat Format)
		{
			switch (Format)
			{
				// Verbose lists every event time and invitee on its own indented line. Brief shows
				// type, id, first start date and title on one line.
				case ItemFormat.Verbose: return string.Format("Type: {0}\nId: {1}\nTitle: '{2}'\nDates:\n  {3}\nInvitees:\n  {4})", GetType().ToString(), id, title,
					                                           Common.Useful.ListJoin<EventTime>("\n  ", eventTimes), Common.Useful.ListJoin<Invitee>("\n  ", invitees));
				default: 					 return string.Format("{0}({1}, {2} '{3}')", GetType().ToString(), id, this.FirstDate, title);
			}
		}
		
		private static string getDiffValues(object obj1, object obj2, ItemDifference diff)
		{
			// None gives an empty string and Content gives the text difference of the two
			// contents. Any other kind becomes "<value> versus <value>" for that field.
			if (diff == ItemDifference.None) return "";

			if (diff == ItemDifference.Content)
				return Common.Useful.StringDifferences(((CalendarItem)obj1).Content, ((CalendarItem)obj2).Content, "\r\n{0}\r\n{1}");
	
			return getDiffValue(obj1, diff) + " versus " + getDiffValue(obj2, diff);
		}
		private static string getDiffValue(object obj, ItemDifference diff)
		{
			// For anything that is not a CalendarItem this gives its type name, or "null", so
			// comparing with a string yields "<item type> versus System.String".
			if (!(obj is CalendarItem)) return obj == null ? "null" : obj.GetType().ToString();
			CalendarItem ci = (CalendarItem) obj;
				
			switch (diff)
			{
				case ItemDifference.Class:		return ci.GetType().ToString();
				case ItemDifference.Content:	return "Content";
				case ItemDifference.Dates:		return Common.Useful.ListJoin<EventTime>("|", ci.EventTimes);
				case ItemDifference.Invitees:	return Common.Useful.ListJoin<Invitee>(";", ci.Invitees);
				case ItemDifference.Location:	return ci.Location;
				case ItemDifference.None:		return "None!";
				case ItemDifference.Status:		return ci.Status.ToString();
				case ItemDifference.Title:		return ci.Title;
				default:						return "Confused!";
			}			
		}

		public override bool Equals(object obj) { return Equals(obj, 0); }

		/// <summary>
		/// The hash comes from the title, compared ignoring case, so equal items hash alike.
		/// </summary>
		public override int GetHashCode() { return (Title ?? "").ToUpperInvariant().GetHashCode(); }
		#endregion

		#region Time methods
		//-------------------------------
		public virtual void SetEventTimes(List<EventTime> Source)
		{
			// The list is replaced only when anyTimeChanges finds a difference, so passing equal
			// times leaves the item clean. Each time is copied into a new EventTime, and its
			// alerts are added by reference.
			if (anyTimeChanges(Source))
			{
				eventTimes.Clear();
				foreach (EventTime et in Source)
				{
					EventTime e = new EventTime(et.StartTime, et.EndTime);
					eventTimes.Add(e);
					foreach (Alert a in et.Alerts)
						e.Alerts.Add(a);
				}
				if (!isLoading)
					Dirty(true);
			}
		}
		/// <summary>
		/// This overload always rebuilds the list and marks the item dirty, without checking for
		/// changes. Starts and ends pair by index up to the shorter list: three starts and two ends
		/// give two event times.
		/// </summary>
		public virtual void SetEventTimes(List<DateTime> StartTimes, List<DateTime> EndTimes, int AlarmMinutes)
		{
			eventTimes.Clear();
			int min = Math.Min(StartTimes.Count, EndTimes.Count);
			for (int i = 0; i < min; i++)
			{
				EventTime e = new EventTime(StartTimes[i], EndTimes[i]);
				eventTimes.Add(e);
				// A negative AlarmMinutes adds no alert. Zero or more adds one Alert built from
				// that value to every event time.
				if (AlarmMinutes >= 0)
					e.Alerts.Add(new Alert(AlarmMinutes, 0, 0, AlertMethod.Alert));
			}
			if (!isLoading)
				Dirty(true);
		}
		
		private string eventTimesToString(List<EventTime> source)
		{
			string[] ss = new string[source.Count];
			for (int i = 0; i < source.Count; i++)
				ss[i] = source[i].ToString();
			return string.Join(", ", ss);
		}
		
		/// <summary>
		/// Compares the counts first, then each EventTime by position.
		/// </summary>
		private bool anyTimeChanges(List<EventTime> versus)
		{
			if (eventTimes.Count != versus.Count)
				return true;
			for (int i = 0; i < eventTimes.Count; i++)
				if (!eventTimes[i].Equals(versus[i]))
					return true;
			return false;
		}
		#endregion
		#region Invitee methods
		//--------------------------------------
		public Invitee AddInvitee(Invitee Invitee)
		{
			// Matching is by email, and an existing invitee always takes the passed values. A new
			// Invitee object is created rather than storing the one passed in.
			return AddInvitee(Invitee.Email, Invitee.IsOptional, Invitee.IsOrganiser, Invitee.Status, true);
		}
		public Invitee AddInvitee(string Account, bool IsOptional, bool IsOrganiser, InviteeStatus Status, bool ReplaceProperties)
		{
			// A new invitee is appended and the list re-sorted with InviteeComparer. An existing
			// one is updated only when ReplaceProperties is true. Neither path marks the item
			// dirty.
			Invitee inv = GetInvitee(Account);
			if (inv == null)
			{
				inv = new Invitee(Account, IsOptional, IsOrganiser, Status);
				invitees.Add(inv);
				invitees.Sort(new InviteeComparer());
			}
			else 
				if (ReplaceProperties)
			{
				inv.IsOptional = IsOptional;
				inv.IsOrganiser = IsOrganiser;
				inv.Status = Status;
			}

			return inv;
		}
		public Invitee GetInvitee(string Account)
		{
			foreach (Invitee i in invitees)
				if (i.Email.Equals(Account, StringComparison.InvariantCultureIgnoreCase))
					return i;
			
			return null;
		}
		public virtual void SetInvitees(List<Invitee> Source)
		{
			// Replaces the list with new copies kept in Source order, without sorting, and only
			// when anyInviteeChanges finds a difference.
			if (anyInviteeChanges(Source))
			{
				invitees.Clear();
				foreach (Invitee i in Source)
				{
					Invitee inv = new Invitee(i.Email, i.IsOptional, i.IsOrganiser, i.Status);
					invitees.Add(inv);
				}
				if (!isLoading)
					Dirty(true);
			}
		}
		private bool anyInviteeChanges(List<Invitee> versus)
		{
			if (invitees.Count != versus.Count)
				return true;
			for (int i = 0; i < invitees.Count; i++)
				if (!invitees[i].Equals(versus[i]))
					return true;
			return false;
		}
		#endregion

		#region Exposed properties of normalised object.
		//----------------------------------------------
		[XmlAttribute]
		public bool IsDirty { get { return isDirty; } }
		[XmlAttribute]
		[DefaultValue(false)]
		public bool IsInserting { get; set; }
		[XmlAttribute]
		[DefaultValue(false)]
		public bool IsDeleting { get; set; }
		[XmlAttribute]
		public bool IsOwner { get { return isOwner; } }

		[XmlIgnore]
		public DateTime FirstDate
		{
			get 
			{
				// This is the first listed time, not the earliest one. An empty list gives
				// DateTime.MinValue.
				if (eventTimes.Count == 0)
					return DateTime.MinValue;
				else
					return eventTimes[0].StartTime;
			}
		}
		
		public virtual void Save()
		{
			// The base class only clears the dirty flag.
			isDirty = false;
		}

		[XmlAttribute]
		public Guid Id { get { return id; } set { if (!id.Equals(value)) { if (!isLoading) Dirty(true); id = value; } } }
		[XmlAttribute]
		public string Title { get { return title; } set { if (value == null || value.Equals(title, StringComparison.InvariantCulture)) return; if (!isLoading) Dirty(true); title = value; } }
		[XmlAttribute]
		public ItemStatus Status { get { return status; } set { if (value.Equals(status)) return; if (!isLoading) Dirty(true); status = value; } }
		[XmlAttribute]
		public string Location { get { return location; } set { if (value == null || value.Equals(Location, StringComparison.InvariantCulture)) return; if (!isLoading) Dirty(true); location = value; } }
		/// <summary>
		/// Null is ignored. With DefaultValue(""), XmlSerializer leaves out an empty Content.
		/// </summary>
		[XmlElement]
		[DefaultValue("")]
					  public string Content  { get { return content;  } set { if (value == null || value.Equals(Content, StringComparison.InvariantCulture)) return; if (!isLoading) Dirty(true); content = value; } }
		#endregion
	}
}

/*
 * Reads and writes a Notes calendar through a Notes session, turning its documents into
 * CalendarItemNotes8 entries. Connect opens the session with the password, looks up the users view
 * of the server's names database for GetUser, and opens the Account database. GetEntriesInternal
 * reconnects when needed, reuses or creates a view whose selection formula covers the sync window,
 * and walks it (and optionally the inbox), keeping items whose first date lies inside the window.
 * The Save overrides write each item back through its Notes document, and the Notes-specific
 * settings are copied by CopyTo and written as XML attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;	// Remove if not required
using System.Windows.Forms;		// Remove if not required
using System.Diagnostics;

using Mitano.Common;
using Mitano.Controls;
using Mitano.Model;
using Domino12;

namespace Mitano.Model
{
	[Serializable]
	public class CalendarNotes8 : CalendarBase, IHasAdvancedProperties
	{	
		private static Loggers log = LogManager.GetLoggers();
		/// <summary>
		/// Base name of the view kept in the user's database. GetEntriesInternal appends the sync
		/// window to it.
		/// </summary>
		private static string calendarViewName = "RalraNia";
		
		private NotesSessionClass		session;
		private NotesDatabase			db;
		/// <summary>
		/// Stays null, or keeps an earlier value, when the names database cannot be opened. GetUser
		/// then catches the resulting error and returns null.
		/// </summary>
		private NotesView				nab;
		
		#region Public Properties
		//---------------------------------
		[XmlIgnore]
		public NotesSessionClass Session { get { return session; } }
		[XmlIgnore]
		public NotesView AddressBook { get { return nab; } }
		
		[XmlAttribute]
		[DefaultValue(true)]
		public bool AlwaysReconnect { get; set; }
		[XmlAttribute]
		[DefaultValue(false)]
		public bool ProcessInbox { get; set; }
		[XmlAttribute]
		[DefaultValue(false)]
		public bool IncludePendingNotices { get; set; }
		[XmlAttribute]
		[DefaultValue(CalendarRepeats.Individual)]
		public CalendarRepeats CalendarRepeats { get; set; }
		/// <summary>
		/// True only when repetitions are kept as individual items.
		/// </summary>
		[XmlIgnore]
		public override bool SyncRepetitions { get { return this.CalendarRepeats == CalendarRepeats.Individual; } }
		#endregion
		
		#region Constructors
		//---------------------------
		public CalendarNotes8() : base()
		{
			// These match the DefaultValue attributes. XmlSerializer leaves out values equal to
			// those defaults, so a reloaded object ends up with the same settings.
			CalendarType = CalendarType.LotusNotes8;
			AlwaysReconnect = true;
			this.CalendarRepeats = CalendarRepeats.Individual;
		}
		public override string ToString() { return "Lotus Notes"; }
		public override AppBase CopyTo(AppBase Destination)
		{
			AppBase result = base.CopyTo(Destination);
			CalendarNotes8 c = result as CalendarNotes8;
			// The Notes settings are copied only when the result is a CalendarNotes8; any other
			// result is returned as it is.
			if (c != null)
			{
				c.AlwaysReconnect = AlwaysReconnect;
				c.ProcessInbox = ProcessInbox;
				c.IncludePendingNotices = IncludePendingNotices;
				c.CalendarRepeats = this.CalendarRepeats;
			}
			return result;
		}
		#endregion
		
		#region Abstract Calendar Server Methods
		//---------------------------------------------
		public override bool Connect()
		{
			base.Connect();
			try
			{
				log.Write(LogLevel.Trace, "Create session");
				session = new NotesSessionClass();

				log.Write(LogLevel.Trace, "Init session");
				session.Initialize(PasswordText);

				log.Write(LogLevel.Trace, "Get names");
				// The names database is opened from the same Server as the calendar.
				NotesDatabase names = session.GetDatabase(Server, "Names.nsf", false);

				log.Write(LogLevel.Trace, "Get nab");
				if (names != null)
				{
					nab = names.GetView("($Users)");
				}
				
				log.Write(LogLevel.Trace, "Get database");
				db = session.GetDatabase(Server, Account, false);

				// Connected is set before the null check. A null database throws into the catch,
				// which resets it to false and keeps the exception in connectEx.
				Connected = true;
				if (db == null)
					throw new Exception("Couldn't create Database object.");
			}
			catch (Exception ex)
			{
				log.Write(LogLevel.Error, ex);
				Connected = false;
				connectEx = ex;
			}
			log.WriteFormat(LogLevel.Trace, "Connected {0}", Connected);
			return Connected;
		}
		public override bool Disconnect(bool Force)
		{
			// Drops the cached entries and always returns true, because gotEntries has just been
			// set to false. The Notes session is not released here.
			entries = new List<CalendarItem>();
			gotEntries = false;
			return !gotEntries;
		}
		public override bool TestConnectivity(string Server, string Account, string Password)
		{
			// Opens a separate session and leaves session and db untouched. Any failure is kept in
			// testEx and gives false.
			testEx = null;
			try
			{
				NotesSessionClass s = new NotesSessionClass();
				s.Initialize(Password);
				// The test database is kept apart from the one the calendar syncs with.
				NotesDatabase testDb = s.GetDatabase(Server, Account, false);

				if (testDb == null)
					throw new Exception("Couldn't create Database object.");
				return true;
			}
			catch (Exception ex)
			{
				log.Write(LogLevel.Error, ex);
				testEx = ex;
				return false;
			}
		}
		public override void SerializeEntries(System.Xml.XmlWriter Writer)
		{
			// An entry that fails, including one that is not a CalendarItemNotes8, stops the loop.
			// The element is still closed, so the written XML stays well formed.
			base.SerializeEntries(Writer);
			
			Writer.WriteStartElement("Lotus.Notes.Entries");
			try
			{
				foreach (CalendarItemNotes8 calItem in entries)
					calItem.SaveEntry(Writer);
			}
			catch (Exception ex) { log.Write(LogLevel.Error, ex); }
			Writer.WriteEndElement();
		}
		
		protected override bool GetEntriesInternal(ItemOptions Options, int SyncBack, int SyncForward)
		{
			// With AlwaysReconnect (the default), every fetch opens a new session. A failed
			// connect returns false and leaves entries untouched.
			if (!Connected || AlwaysReconnect)
				if (!Connect())
					return false;

			entries = new List<CalendarItem>();

			// Allow for overlapping calendar view by making specific to the syncback/forward period
			string viewName = string.Format("{0} {1}-{2}{3}", calendarViewName, SyncBack, SyncForward, IncludePendingNotices ? " P" : "");
			string viewText;
			DateTime periodFrom = getPeriod(-SyncBack);
			DateTime periodTo = getPeriod(SyncForward);

			// The Notes formula keeps documents whose CalendarDateTime values fall within today
			// minus SyncBack to today plus SyncForward months, the period getPeriod gives, e.g. 1
			// and 2 give a window from a month ago to two months ahead.
			viewText = string.Format(@"SELECT (@IsAvailable(CalendarDateTime) & (@Explode(CalendarDateTime) *= @Explode(@TextToTime(@Text(@Adjust(@Today;0;-{0};0;0;0;0)) + ""-"" + @Text(@Adjust(@Today;0;{1};0;0;0;0))))))", SyncBack, SyncForward);
			// The calendar is read before the inbox because processInbox uses Find to skip
			// invitations whose Ref is already among the entries.
			processCalendar(periodFrom, periodTo, viewName, viewText);

			if (ProcessInbox)
				processInbox(periodFrom, periodTo);
			
			return true;
		}
		private void processCalendar(DateTime periodFrom, DateTime periodTo, string viewName, string viewText)
		{
			// An existing view with the same name is reused as it is, and the formula is applied
			// only when the view is created. Errors while opening the view are logged and rethrown
			// to the caller.
			NotesViewNavigator cnav = null;
			NotesViewEntry cur = null;
			try
			{
				log.Write(LogLevel.Trace, "Get calendar view");
				NotesView v = db.GetView(viewName);
				if (v == null)
					v = db.CreateView(viewName, viewText, null, false);

				log.Write(LogLevel.Trace, "Create nav");
				cnav = v.CreateViewNav(100000);
				
				log.Write(LogLevel.Trace, "Get first doc");
				cur = cnav.GetFirstDocument();
			}
			catch (Exception ex) { log.Write(LogLevel.Error, ex); throw ex; }
			
			while (cur != null)
			{
				try
				{
					// Non-document entries in the view are skipped. A failure on one document is
					// logged and the walk moves on to the next.
					if (cur.IsDocument)
					{
						log.Write(LogLevel.Trace, "Create notes item");
						CalendarItemNotes8 item = new CalendarItemNotes8(this, cur.Document, periodFrom, periodTo);
						if (item.IsValid)
						{
							// The window is inclusive at both ends and compares only the date part
							// of the item's first start.
							if (item.FirstDate.Date >= periodFrom)
							if (item.FirstDate.Date <= periodTo)
								AddItem(item);
						}
					}
				}
				catch (Exception ex) { log.Write(LogLevel.Error, ex); }
				
				log.Write(LogLevel.Trace, "Get next doc");
				cur = cnav.GetNextDocument(cur);
			}
		}
		
		private void processInbox(DateTime periodFrom, DateTime periodTo)
		{
			// Errors opening the inbox are not caught here and reach GetEntriesInternal's caller.
			// Errors on individual documents are logged and skipped.
			NotesView inbox = db.GetView("($Inbox)");
			NotesViewNavigator inav = inbox.CreateViewNav(100000);
			NotesViewEntry i = inav.GetFirstDocument();
			
			while (i != null)
			{
				try
				{
					// Only documents whose AppointmentType text is "3" are built into items.
					if (i.IsDocument && GetTextProperty(i.Document, "AppointmentType") == "3")
					{
						CalendarItemNotes8 item = new CalendarItemNotes8(this, i.Document, periodFrom, periodTo);
						if (item.NoticeType == "I")		// Invitation notices only
						{
							// See if there's an existing invitation
							CalendarItemNotes8 ci = (CalendarItemNotes8)Find(item.Ref);
							if (ci == null)
							{
								if (item.FirstDate.Date >= periodFrom)
								if (item.FirstDate.Date <= periodTo)
									AddItem(item);
							}
						}
					}
				}
				catch (Exception ex) { log.Write(LogLevel.Error, ex); }
				i = inav.GetNextDocument(i);
			}
		}

		/// <summary>
		/// Returns an empty string when the item is missing or has no text; otherwise the text is
		/// trimmed.
		/// </summary>
		public static string GetTextProperty(NotesDocument Entry, string Name)
		{
			NotesItem i = Entry.GetFirstItem(Name);
			return (i != null && i.Text != null) ? i.Text.Trim() : "";
		}

		public override CalendarItem CreateItem()
		{
			return new CalendarItemNotes8();
		}
		
		protected override bool SaveInsert(CalendarItem Item)
		{
			// The Notes document has to be created first, because li.Entry is saved immediately
			// afterwards.
			base.SaveInsert(Item);
			
			CalendarItemNotes8 li = Item as CalendarItemNotes8;
			li.CreateEntry(db);
			li.Save();
			li.Entry.Save(true, false, false);
			return true;
		}
		protected override bool SaveUpdate(CalendarItem Item)
		{
			base.SaveUpdate(Item);
			
			CalendarItemNotes8 li = Item as CalendarItemNotes8;
			li.Save();
			li.Entry.Save(true, false, false);
			return true;
		}
		protected override bool SaveDelete(CalendarItem Item)
		{
			base.SaveDelete(Item);
			
			// The item's Save runs before its Notes document is removed from the database.
			CalendarItemNotes8 li = Item as CalendarItemNotes8;
			li.Save();
			li.Entry.Remove(true);
			return true;
		}
		#endregion

		public override string Information
		{
			get { return "Find the Server and Account in Notes by selecting 'Edit Current' under your location in the status bar. When running, if you are prompted for the password to the Notes ID File, select 'File > Security > User Security' and disable the prompt."; }
		}
		
		public string EnvironmentString(string Name)
		{
			// Connects on demand when not connected. The result of Connect is not checked before
			// session is used.
			if (!Connected) Connect();
			return session.GetEnvironmentString(Name, false);
		}
		#region Implementation of IHasAdvancedProperties
		//-------------------------------------------------
		public Control GetAdvancedControl(object Source)
		{
			return new AdvancedNotes(Source);
		}
		public NotesDocument GetUser(string NotesUser)
		{
			// Tries three keys in the users view. The full name is matched exactly, then the part
			// before '@' exactly ("user@host" gives "user"), then the part before '/' as a partial
			// match ("Name/Unit" gives "Name"). Any error is logged and gives null.
			NotesViewEntry ve = null;
			try
			{
				// Common Name
				ve = AddressBook.GetEntryByKey(NotesUser, true);

				// Try full email name
				if (ve == null)
				{
					int i = NotesUser.IndexOf('@');
					if (i >= 0)
					{
						string s1 = NotesUser.Substring(0, i);
						ve = AddressBook.GetEntryByKey(s1, true);
					}
				}

				// Try simple email name
				if (ve == null)
				{
					int i = NotesUser.IndexOf('/');
					if (i >= 0)
					{
						string s1 = NotesUser.Substring(0, i);
						ve = AddressBook.GetEntryByKey(s1, false);
					}
				}
			}
			catch (Exception ex) { log.Write(LogLevel.Error, ex); }

			return ve == null ? null : ve.Document;
		}
		#endregion

		[XmlIgnore]
		public System.Collections.DictionaryEntry CalendarRepeatsDE
		{
			// Pairs the enum value with its string value for display. The setter reads only the
			// Key.
			get { return new System.Collections.DictionaryEntry(this.CalendarRepeats, StringEnum.GetStringValue(this.CalendarRepeats)); }
			set { this.CalendarRepeats = (CalendarRepeats) value.Key; }
		}
	}
}

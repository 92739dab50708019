/*
 * Reaches the calendar through Outlook's COM interop. Connect creates an Outlook Application and
 * keeps it, with the MAPI namespace's default calendar folder, for the later calls; on failure it
 * logs the exception and keeps it in connectEx. GetEntriesInternal connects first when needed and
 * rebuilds the entry list from the folder's appointments. Each save goes through a
 * CalendarItemOutlook, whose own Save runs before the Outlook appointment's Save, or whose
 * appointment is deleted.
 */
using System;
using System.Collections.Generic;
using Mitano.Common;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Mitano.Model
{
    /// <summary>
    /// The default calendar folder of the running Outlook's default profile; Server and Account
    /// are not used to reach it.
    /// </summary>
    public class CalendarOutlook : CalendarBase
    {
        private static Loggers log = LogManager.GetLoggers();
        private Outlook.Application application;
        private Outlook.MAPIFolder folder;

        public CalendarOutlook() : base()
        {
            CalendarType = CalendarType.MicrosoftOutlook;
        }

        public override string ToString()
        {
            return "Microsoft Outlook";
        }

        public override bool Connect()
        {
            base.Connect();
            try
            {
                application = new Outlook.Application();
                folder = application.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
                Connected = true;
            }
            catch (Exception ex)
            {
                log.Write(LogLevel.Error, ex);
                Connected = false;
                connectEx = ex;
            }
            return Connected;
        }

        /// <summary>
        /// Server, Account and Password are not used; the test opens its own Application, keeps
        /// nothing and leaves a failure in testEx.
        /// </summary>
        public override bool TestConnectivity(string Server, string Account, string Password)
        {
            testEx = null;
            try
            {
                new Outlook.Application().GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
                return true;
            }
            catch (Exception ex)
            {
                log.Write(LogLevel.Error, ex);
                testEx = ex;
                return false;
            }
        }

        /// <summary>
        /// Appointments that overlap the period, each with its start and end as its event time.
        /// </summary>
        protected override bool GetEntriesInternal(ItemOptions Options, DateTime PeriodFrom, DateTime PeriodTo)
        {
            if (!Connected && !Connect())
                return false;

            entries = new List<CalendarItem>();
            foreach (Outlook.AppointmentItem appointment in folder.Items)
            {
                // Keeps appointments overlapping the period with its ends excluded: one ending
                // exactly at PeriodFrom or starting exactly at PeriodTo is skipped.
                if (appointment.Start >= PeriodTo || appointment.End <= PeriodFrom)
                    continue;
                CalendarItemOutlook item = new CalendarItemOutlook(appointment);
                item.EventTimes.Add(new EventTime(appointment.Start, appointment.End));
                AddItem(item);
            }
            return true;
        }

        public override CalendarItem CreateItem()
        {
            return new CalendarItemOutlook();
        }

        protected override bool SaveInsert(CalendarItem Item)
        {
            base.SaveInsert(Item);
            CalendarItemOutlook ci = Item as CalendarItemOutlook;
            // The new Outlook appointment is attached before ci.Save runs, and it is stored in
            // Outlook only by the Entry.Save that follows.
            ci.EntryObject = application.CreateItem(Outlook.OlItemType.olAppointmentItem);
            ci.Save();
            ci.Entry.Save();
            return true;
        }

        protected override bool SaveUpdate(CalendarItem Item)
        {
            base.SaveUpdate(Item);
            CalendarItemOutlook ci = Item as CalendarItemOutlook;
            // Same order as an insert, reusing the appointment the item already holds.
            ci.Save();
            ci.Entry.Save();
            return true;
        }

        protected override bool SaveDelete(CalendarItem Item)
        {
            base.SaveDelete(Item);
            CalendarItemOutlook ci = Item as CalendarItemOutlook;
            ci.Entry.Delete();
            return true;
        }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices;
using Microsoft.Exchange.WebServices.Data;
using System.Xml;
using BridgeDotNet.Model;
using System.Xml.Serialization;

namespace Mitano.Model
{
    public class CalendarExchange : CalendarBase
    {
        private BridgeDotNet.Model.ExchangeBridge bridge;
        private static Mitano.Common.Loggers log = Mitano.Common.LogManager.GetLoggers();

        [XmlIgnore]
        public ExchangeService Service
        {
            get
            {
                return bridge.Service;
            }
        }

        public CalendarExchange() : base ()
        {
            bridge = new ExchangeBridge();
            CalendarType = CalendarType.MicrosoftExchange;
            SetDefaults();
        }

        public override void SetDefaults()
        {
            Server = "https://yourserver.com/ews/exchange.asmx";
        }

        public override string ToString()
        {
            return "Microsoft Exchange";
        }

        public override bool Connect()
        {
            base.Connect();
            try
            {
                // FileNotFoundException here is reported as the .NET 3.5 requirement. Any other
                // failure is kept in connectEx and leaves the calendar disconnected.
                Connected = bridge.Connect(Server,getCredentials(Account, PasswordText));
            }
            catch(System.IO.FileNotFoundException fnfex)
            {
                log.Write(Common.LogLevel.Error, fnfex);
                Connected = false;
                connectEx = new Exception("Microsoft.Net 3.5 Required", fnfex);
            }
            catch (Exception ex)
            {
                log.Write(Common.LogLevel.Error, ex);
                Connected = false;
                connectEx = ex;
            }
            return Connected;
        }

        public override void SerializeEntries(XmlWriter Writer)
        {
            base.SerializeEntries(Writer);
            
            Writer.WriteStartElement("Exchange.Entries");
            try
            {
                // A cast failure or save error is logged, and the closing element is still written
                // afterwards.
                foreach (CalendarItemExchange item in entries)
                {
                    item.SaveEntry(Writer);
                }
            }
            catch (Exception ex)
            {
                log.Write(Common.LogLevel.Error, ex);
            }
            Writer.WriteEndElement();
        }

        public override bool TestConnectivity(string Server, string Account, string Password)
        {
            try
            {
                return bridge.TestConnectivity(Server, getCredentials(Account, Password));
            }
            catch(ServiceRequestException exr)
            {
                // A "(401)" in the message is rethrown as a credential error. Other request errors
                // are rethrown unchanged.
                if (exr.Message.IndexOf("(401)") > 0)
                    throw new Exception("Invalid account and/or password", exr);
                log.Write(Common.LogLevel.Error, exr);
                throw;
            }
            catch (Exception ex)
            {
                log.Write(Common.LogLevel.Error, ex);
                throw;
            }
        }

        //in: "DOMAIN\username".
        private WebCredentials getCredentials(string account, string password)
        {

            string domain = "";
            int slashIndex = account.IndexOf("\\");
            if (slashIndex >= 0)
            {
                domain = account.Substring(0, slashIndex);
                account = account.Substring(slashIndex + 1);
            }

            return new WebCredentials(account, password, domain);
        }


        protected override bool GetEntriesInternal(ItemOptions Options, DateTime PeriodFrom, DateTime PeriodTo)
        {
            
            if (!Connected && !Connect())
                return false;

            // Entries are rebuilt from scratch on every call.
            entries = new List<CalendarItem>();

            //initialise a property set with our private and regular properties for each item
            var properties = new PropertySet(BasePropertySet.FirstClassProperties, CalendarItemExchange.SyncIdDef, CalendarItemExchange.SyncIsOwnerDef);
            properties.Add(ItemSchema.Body);
            properties.Add(AppointmentSchema.RequiredAttendees);
            properties.Add(AppointmentSchema.OptionalAttendees);

            //instantiate the range of dates to search in
            var view = new CalendarView(PeriodFrom, PeriodTo);

            var items = bridge.GetCalendarItems(properties, view);

            //perform the root search for calendar items. where the item is part of a series, and not the root of the series, we need to load the series root to populate recurrence information
            //first obtain access to the items, and load the second-class properties
            foreach (Appointment a in items)
            {
                //load second-class properties. I assume our list of first-class includes the body, as a contant BasePropertySet.FirstClassProperties isn not visible, and not via loading the root of a series as below
                a.Load(properties);

                // Each occurrence of a series is folded into its master item, found by UniqueId.
                // The first occurrence seen loads the master; later ones only add their start and
                // end times.
                if (a.IsRecurring)
                {
                    //we cannot deal with occurances of recurring entries, load the master record and move on.
                    var ma = bridge.GetRecurringMaster(a.Id);

                    //go load the appointment for editing
                    CalendarItem edit = Find(ma.Id.UniqueId);

                    //if we already have the appointment, add an additional occurance in the data, otherwise load it
                    if (edit != null)
                    {
                        edit.EventTimes.Add(new EventTime(a.Start, a.End));
                    }
                    else
                    {
                        //load the second-class properties
                        ma.Load(properties);
                        //add to the local cache, and add appointment times
                        edit = new CalendarItemExchange(ma, PeriodFrom, PeriodTo);
                        // A master with no event times inside the period is not added.
                        if (edit.EventTimes.Count>0)
                            AddItem(edit);
                    }
                }
                else
                {
                    //add appointment to local cache
                    CalendarItem edit = new CalendarItemExchange(a, PeriodFrom, PeriodTo);
                    if (edit.EventTimes.Count > 0)
                        AddItem(edit);
                }
            }
            return true;
        }

        object addExchangeEntry(string RefId, string Title, string Location, string Content)
        {
            CalendarItem ce = new CalendarItem(RefId, Title, Location, Content);
            AddItem(ce);
            return ce;
        }

        public object addInvitee(object Entry, string Email, bool IsOptional, bool IsOrganiser, ExchangeInviteeStatus Status)
        {
            CalendarItem ce = (CalendarItem)Entry;
            // The status cast relies on both enums sharing numeric values.
            Invitee invitee = new Invitee(Email, IsOptional, IsOrganiser, (InviteeStatus)Status);
            ce.Invitees.Add(invitee); 
            return invitee;
        }

        public override CalendarItem CreateItem()
        {
            return new CalendarItemExchange(this);
        }

        public override string Information
        {
            get { return "This provider uses the 'Exchange Web Services Managed API', which requires Microsoft .Net 3.5"; }
        }

        protected override bool SaveInsert(CalendarItem Item)
        {
            base.SaveInsert(Item);
            CalendarItemExchange ci = Item as CalendarItemExchange;
            ci.Save();
            // Saving with SendToNone stops attendees from receiving invitations for the insert.
            ci.Entry.Save(SendInvitationsMode.SendToNone);  //unsure why but save is not sufficient as appears attendees are somehow sent invites - unsure why this is
            return true;
        }

        protected override bool SaveUpdate(CalendarItem Item)
        {
            base.SaveUpdate(Item);
            CalendarItemExchange ci = Item as CalendarItemExchange;
            ci.Save();   
            // AlwaysOverwrite replaces any server-side changes made since the item was loaded.
            ci.Entry.Update(ConflictResolutionMode.AlwaysOverwrite);
            return true;
        }

        protected override bool SaveDelete(CalendarItem Item)
        {
            base.SaveDelete(Item);
            CalendarItemExchange ci = Item as CalendarItemExchange;
            // HardDelete removes the item permanently rather than moving it to Deleted Items.
            ci.Entry.Delete(DeleteMode.HardDelete);
            return true;
        }

    }
}

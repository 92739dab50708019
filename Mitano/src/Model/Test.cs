/*
 * Manual check that builds an event starting one hour from now and lasting one hour, with an
 * organiser and one invitee, then inserts it into a Google calendar with fixed credentials.
 */
using System;
using System.Windows.Forms;


namespace Mitano.Model
{
    public class Test
    {
        //for code testing only
        public void Execute()
        {
            CalendarItemGoogle event1 = new CalendarItemGoogle();
            event1.EventTimes.Add(new EventTime(DateTime.Now.AddHours(1), DateTime.Now.AddHours(2)));
            event1.Title = "Testing " + event1.StartTime.ToString();
            event1.Invitees.Add(new Invitee("organiser@mail.example",false, true, InviteeStatus.Invited));
            event1.Invitees.Add(new Invitee("invitee@mail.example", false, false,InviteeStatus.Invited));
            CalendarGoogle cal = new CalendarGoogle();
            cal.Account = "test.account@mail.example";
            cal.Password = "<password>";
            cal.Insert(event1);
        }
    }
}

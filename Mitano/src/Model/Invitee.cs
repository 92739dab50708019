/*
 * Holds one calendar attendee: email address, response status, and optional and organiser flags,
 * all serialized as XML attributes. Equality matches emails without regard to case and treats this
 * instance's Unknown status as a wildcard. InviteeComparer gives a full ordering by email, status
 * and the two flags.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mitano.Model
{
    public class Invitee
    {
        public Invitee() 
        {
        }
        
        public Invitee(string Email, bool IsOptional, bool IsOrganiser, InviteeStatus Status) : this()
        {
            this.Email = Email;
            this.IsOptional = IsOptional;
            this.IsOrganiser = IsOrganiser;
            this.Status = Status;
        }

        [XmlAttribute]
        public string Email { get; set; }
        
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(InviteeStatus.Unknown)]
        public InviteeStatus Status { get; set; }
        
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsOptional { get; set; }
        
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsOrganiser { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is Invitee))
                return false;

            Invitee invitee = (Invitee)obj;
            // The Unknown wildcard applies only to this instance, so x.Equals(y) can be true while
            // y.Equals(x) is false; flags are not compared.
            return invitee.Email.Equals(Email, StringComparison.InvariantCultureIgnoreCase) && (Status == InviteeStatus.Unknown || invitee.Status == Status);
        }

        /// <summary>
        /// The hash comes from the Email, ignoring case, since an Unknown status matches any, so
        /// two invitees that are Equal hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Email == null ? 0 : Email.ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("Email: '{0}' Status: {1} IsOptional: {2} IsOrganiser: {3}", Email, Status, IsOptional, IsOrganiser);
        }
    }

    public class InviteeComparer : IComparer<Invitee>
    {
        #region IComparer<Invitee> Members

        /// <summary>
        /// Returns 0 only when email (ignoring case), status and both flags all match; otherwise
        /// compares lowercased email, then status, then IsOptional, then IsOrganiser, with false
        /// before true. For example "a@x" against "B@x" compares "a@x" to "b@x" and is negative.
        /// </summary>
        public int Compare(Invitee x, Invitee y)
        {
            if (x.Email.Equals(y.Email, StringComparison.InvariantCultureIgnoreCase) 
                && x.Status.Equals(y.Status) 
                && x.IsOptional.Equals(y.IsOptional) 
                && x.IsOrganiser.Equals(y.IsOrganiser))
                return 0;

            int c;
            c = x.Email.ToLower().CompareTo(y.Email.ToLower());
            if (c == 0)
                c = x.Status.CompareTo(y.Status);
            if (c == 0)
                c = x.IsOptional.CompareTo(y.IsOptional);
            if (c == 0)
                c = x.IsOrganiser.CompareTo(y.IsOrganiser);
            return c;
        }

        #endregion
    }
}

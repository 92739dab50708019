/*
 * An alert offset in minutes, hours and days plus an AlertMethod, serialized as XML attributes.
 * DefaultValue lets XmlSerializer leave out properties at their default, so an alert set only to
 * 15 minutes writes just Minutes. Equals is true only for another Alert with all four values
 * equal; null and other types give false.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;


namespace  Mitano.Model
{
    public class Alert
    {
        [XmlAttribute]
        [DefaultValueAttribute(0)]
        public int Minutes { get; set; }

        [DefaultValueAttribute(0)]
        [XmlAttribute]
        public int Hours { get; set; }

        [XmlAttribute]
        [DefaultValueAttribute(0)]
        public int Days { get; set; }

        [XmlAttribute]
        [DefaultValueAttribute(AlertMethod.None)]
        public AlertMethod Method { get; set; }

        public Alert()
        {
        }

        public Alert(int Minutes, int Hours, int Days, AlertMethod Method)
        {
            this.Minutes = Minutes;
            this.Hours = Hours;
            this.Days = Days;
            this.Method = Method ;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Alert))
                return false;

            Alert a = (Alert)obj;

            return (a.Minutes == this.Minutes && a.Hours == this.Hours && a.Days == this.Days && a.Method == this.Method);
        }

        /// <summary>
        /// Each field lands in its own byte while values stay below 256, e.g. Minutes 15 and Hours
        /// 1 give 15 ^ 256 = 271.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash comes from the compared fields, so equal Alerts hash alike.
            return Minutes ^ (Hours << 8) ^ (Days << 16) ^ ((int)Method << 24);
        }
    }
}

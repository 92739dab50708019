/*
 * Appends timestamped lines to a list box that serves as an on-screen log. Each line starts with
 * the current 12-hour time and AM/PM designator, for example "03:07:09PM text".
 */
using System;
using System.Windows.Forms;
namespace Mitano.Forms
{
    public class OutputWriter
    {
        ListBox listBox;
        public OutputWriter(ListBox ListBox)
        {
            listBox = ListBox;
        }
        public void Clear()
        {
            listBox.Items.Clear();
        }
        public void Write(object Object)
        {
            // A null object is shown as the literal text "null" instead of throwing.
            listBox.Items.Add(string.Format("{0:hh:mm:sstt} {1}", DateTime.Now, Object == null ? "null" : Object.ToString()));
        }
        public void WriteFormat(string Format, params object[] Args)
        {
            listBox.Items.Add(string.Format("{0:hh:mm:sstt} {1}", DateTime.Now, string.Format(Format, Args)));
        }
    }
}

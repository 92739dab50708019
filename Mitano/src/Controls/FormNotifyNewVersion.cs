using System;
using System.Text;
using System.Xml;

namespace Mitano.Controls
{
    /// <summary>
    /// Notification of a new version, shown in the bottom right corner.
    /// Stacks when more than one is shown.  The user closes it by clicking
    /// on the X at the top right, or clicks the message to open the web site.
    /// </summary>
    public class FormNotifyNewVersion : FormNotify
    {
        string url;

        public FormNotifyNewVersion()
        {
        }

        /// <summary>
        /// Create.
        /// </summary>
        /// <param name="Node">The new version node of a new version file.</param>
        public FormNotifyNewVersion(XmlElement Node)
            : this()
        {
            // GetAttribute returns an empty string for a missing attribute, so url is never null
            // here.
            url = Node.GetAttribute("Url");

            this.Click += new EventHandler(FormNotifyNewVersion_Click);

            StringBuilder s = new StringBuilder();

            s.AppendFormat("Version {0} of {1}\r\nis now available on the internet.\r\n",
                    Node.GetAttribute("Version"),
                    Node.GetAttribute("Name"));

            // The link line is shown only when a URL is present.
            if (!string.IsNullOrEmpty(url))
            {
                s.AppendLine("Click here to go to the Mitano web site.");
            }

            // A duration of 0 keeps the notice until the user closes or clicks it.
            Show(s.ToString(), 0);
        }

        private void FormNotifyNewVersion_Click(object sender, EventArgs e)
        {
            // The window closes on any click, even when the URL is not opened.
            this.Close();

            Uri uri;
            // Only absolute http or https addresses are handed to the shell, so other schemes or a
            // relative path are never launched.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
        }
    }
}

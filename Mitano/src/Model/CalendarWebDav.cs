/*
 * Checks a WebDAV calendar server by sending a PROPFIND request with the account's credentials.
 * Connect and TestConnectivity both go through getCalendarFolder, and a request that returns
 * without throwing counts as a working connection. getCredentials splits a domain-qualified
 * account into the parts NetworkCredential needs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mitano.Common;
using System.Net;
using System.IO;

namespace Mitano.Model {
    public class CalendarWebDav : CalendarBase {
        private static Loggers log = LogManager.GetLoggers();

        public CalendarWebDav() : base() {
            CalendarType = CalendarType.WebDav;
        }

        /// <summary>
        /// Returns a string representation of this calendar
        /// </summary>
        public override string ToString() {
            return "WebDAV";
        }

        /// <summary>
        /// Unlike Connect, this catches nothing, so any request failure is thrown to the caller.
        /// </summary>
        public override bool TestConnectivity(string Server, string Account, string Password) {
            getCalendarFolder(Server, Account, Password);
            return true;
        }

        /// <summary>
        /// Connect to a calendar
        /// </summary>
        public override bool Connect() {
            base.Connect();

            // Any exception is logged and kept in connectEx, and the result is reported as not
            // connected rather than thrown.
            try {
                // Connect to service
                getCalendarFolder(Server, Account, PasswordText);
                Connected = true;
            } catch (Exception ex) {
                log.Write(LogLevel.Error, ex);
                Connected = false;
                connectEx = ex;
            }

            return Connected;
        }

        protected override bool GetEntriesInternal(ItemOptions Options, DateTime PeriodFrom, DateTime PeriodTo) {
            // Connects on first use, and returns false if that connection fails.
            if (!Connected) {
                if (!Connect()) {
                    return false;
                }
            }

            entries = new List<CalendarItem>();

            return true;
        }

        public override CalendarItem CreateItem() {
            throw new NotImplementedException();
        }

        private void getCalendarFolder(string server, string account, string password) {
            NetworkCredential credentials = getCredentials(account, password);

            WebProxy newWebProxy = new WebProxy();
            newWebProxy.Address = new Uri("http://rpc.proxyhost.example");
            newWebProxy.Credentials = credentials;

            // ContentLength is set before GetRequestStream, and the same credentials serve both
            // the server and the proxy.
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(server);
            string doc = "<?xml version='1.0' encoding='utf-8'?>" +
            "<a:propfind xmlns:a='DAV:'>" +
            "<a:prop xmlns:m='urn:schemas:httpmail:'>" +
            "<m:sendmsg />" +
            "<m:calendar />" +
            "</a:prop>" +
            "</a:propfind>";
            byte[] data = Encoding.UTF8.GetBytes(doc);

            http.Credentials = credentials;
            http.Method = "PROPFIND";
            http.ContentType = "text/xml";
            http.ContentLength = data.Length;
            http.Proxy = newWebProxy;

            Stream newStream = http.GetRequestStream();
            newStream.Write(data, 0, data.Length);
            newStream.Close();

            // The response body is never read: the call is only there to throw on failure, since
            // HttpWebRequest raises WebException for error status codes.
            HttpWebResponse webResponse = (HttpWebResponse)http.GetResponse();
            webResponse.Close();
        }

        private NetworkCredential getCredentials(string account, string password) {
            string domain = "";

            // Splits at the first backslash: "ad\svc" gives domain "ad" and user "svc"; with no
            // backslash, the whole account is the user name.
            int index = account.IndexOf("\\");
            if (index >= 0) {
                domain = account.Substring(0, index);
                account = account.Substring(index + 1);
            }

            return new NetworkCredential(account, password, domain);
        }
    }
}

// Stand-in for an Exchange 2003 WebDAV server reached through the proxy rpc.proxyhost.example,
// see README.md: Stand-ins. It answers PROPFIND for the folders of STUB_DATA/webdav.xml, after
// Basic authentication against the accounts there. Run: mono WebDavStub.exe [port] (default 80).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Stubs;

namespace WebDavStub
{
    public class WebDavServer
    {
        TcpListener listener;

        public static void Main(string[] args)
        {
            WebDavServer server = new WebDavServer();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 80);
            Console.WriteLine("WebDAV stand-in listening; data in " + StubData.Folder);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int Port)
        {
            // Listens only on the loopback address, so only clients on this machine reach it.
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            new Thread(accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>Answers each request on the connection until the client closes it.</summary>
        void serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string line;
                    while ((line = readLine(stream)) != null && line != "")
                    {
                        string[] request = line.Split(' ');
                        string authorization = null;
                        int length = 0;
                        while ((line = readLine(stream)) != null && line != "")
                        {
                            int colon = line.IndexOf(':');
                            string name = line.Substring(0, colon).Trim().ToLowerInvariant();
                            string value = line.Substring(colon + 1).Trim();
                            if (name == "authorization")
                                authorization = value;
                            else if (name == "content-length")
                                length = int.Parse(value);
                        }
                        // The request body is read off the stream and dropped, and no Depth header
                        // is read: which properties a PROPFIND asks for makes no difference here,
                        // unlike Exchange.
                        byte[] body = new byte[length];
                        for (int read = 0; read < length; )
                            read += stream.Read(body, read, length - read);
                        byte[] answer = Encoding.UTF8.GetBytes(respond(request[0], request[1], authorization));
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static string readLine(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r')
                    sb.Append((char)b);
            return b < 0 && sb.Length == 0 ? null : sb.ToString();
        }

        string respond(string Method, string Target, string Authorization)
        {
            string path = Target.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(Target).AbsolutePath : Target;
            XmlDocument data;
            lock (StubData.Lock)
                data = StubData.Load("webdav.xml", "webdav");

            if (!authorized(data, Authorization))
                return answer("401 Unauthorized", "WWW-Authenticate: Basic realm=\"exchange\"\r\n", "");
            // Any method but PROPFIND gets 405 here, where Exchange also answers other WebDAV
            // methods such as SEARCH.
            if (Method != "PROPFIND")
                return answer("405 Method Not Allowed", "", "");
            // Folder paths match case-insensitively with trailing slashes ignored, so
            // /exchange/alice/ matches /exchange/alice; the answer always carries just the
            // calendar and sendmsg properties.
            foreach (XmlElement folder in data.DocumentElement.GetElementsByTagName("folder"))
                if (string.Equals(folder.GetAttribute("path").TrimEnd('/'), path.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                    return answer("207 Multi-Status", "Content-Type: text/xml\r\n",
                        "<?xml version=\"1.0\"?><a:multistatus xmlns:a=\"DAV:\" xmlns:m=\"urn:schemas:httpmail:\"><a:response><a:href>" + SecurityElement(Target) + "</a:href>" +
                        "<a:propstat><a:status>HTTP/1.1 200 OK</a:status><a:prop><m:calendar>" + SecurityElement(folder.GetAttribute("calendar")) + "</m:calendar>" +
                        "<m:sendmsg>" + SecurityElement(folder.GetAttribute("sendmsg")) + "</m:sendmsg></a:prop></a:propstat></a:response></a:multistatus>");
            return answer("404 Not Found", "", "");
        }

        static string SecurityElement(string Text)
        {
            return System.Security.SecurityElement.Escape(Text ?? "");
        }

        /// <summary>Basic credentials of an account in the data file ("domain\user" where it names a domain).</summary>
        static bool authorized(XmlDocument data, string Authorization)
        {
            if (Authorization == null || !Authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(Authorization.Substring(6).Trim()));
            foreach (XmlElement account in data.DocumentElement.GetElementsByTagName("account"))
            {
                string user = account.GetAttribute("domain") == "" ? account.GetAttribute("user") : account.GetAttribute("domain") + "\\" + account.GetAttribute("user");
                if (string.Equals(credentials, user + ":" + account.GetAttribute("password"), StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        static string answer(string Status, string Headers, string Body)
        {
            return "HTTP/1.1 " + Status + "\r\n" + Headers + "Content-Length: " + Encoding.UTF8.GetByteCount(Body) + "\r\n\r\n" + Body;
        }
    }
}

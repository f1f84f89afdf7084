// Stand-in for the practice-management server the timesheet program logs in to and syncs with; own code, not the real server.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace LacServer
{
    /// <summary>
    /// A small HTTP server that keeps the practice data in one XML file and
    /// answers the login, download, save and delete requests of the timesheet program.
    /// </summary>
    internal static class Program
    {
        private const string DateFormat = "yyyy-MM-dd";
        private static XDocument data;
        private static string dataFile;

        /// <summary>
        /// Entry point: <c>LacServer.exe &lt;port&gt; &lt;datafile&gt;</c>. Serves requests one at a time until killed.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("Usage: mono LacServer.exe <port> <datafile>");
                return 1;
            }
            dataFile = args[1];
            data = XDocument.Load(dataFile);
            foreach (XElement element in data.Root.Elements().Where(e => e.Attribute("daysAgo") != null).ToList())
            {
                element.ReplaceAttributes(element.Attributes().Select(a => a.Name != "daysAgo" ? a : new XAttribute("date",
                    DateTime.Today.AddDays(-int.Parse(a.Value, CultureInfo.InvariantCulture)).ToString(DateFormat, CultureInfo.InvariantCulture))).ToList());
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("LacServer listening on 127.0.0.1:{0}, data {1}", port, dataFile);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status;
                XElement body;
                try
                {
                    status = Handle(context.Request, out body);
                }
                catch (Exception ex)
                {
                    status = 500;
                    body = new XElement("error", ex.Message);
                }
                Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.PathAndQuery, status);
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(SaveOptions.DisableFormatting));
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Could not send response: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Dispatches one request and returns the HTTP status code; <paramref name="body"/> receives the response document.
        /// </summary>
        private static int Handle(HttpListenerRequest request, out XElement body)
        {
            string route = request.HttpMethod + " " + request.Url.AbsolutePath;
            if (route == "GET /status")
            {
                body = new XElement("status", "online");
                return 200;
            }
            if (route == "GET /download")
            {
                return Download(request.QueryString["staff"], request.QueryString["from"], out body);
            }
            if (route != "POST /login" && route != "POST /save" && route != "POST /delete")
            {
                body = new XElement("error", "Not found");
                return 404;
            }
            XElement posted;
            try
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    posted = XElement.Parse(reader.ReadToEnd());
                }
            }
            catch (XmlException ex)
            {
                body = new XElement("error", "Bad request body: " + ex.Message);
                return 400;
            }
            if (route == "POST /login")
            {
                string user = (string)posted.Attribute("user") ?? "";
                XElement staff = data.Root.Elements("staff").FirstOrDefault(s =>
                    string.Equals((string)s.Attribute("login"), user, StringComparison.OrdinalIgnoreCase)
                    && (string)s.Attribute("password") == (string)posted.Attribute("password"));
                body = staff == null ? new XElement("error", "Invalid user name or password") : WithoutPassword(staff);
                return staff == null ? 403 : 200;
            }
            if (posted.Name != "timeEntry" && posted.Name != "costRecovery")
            {
                body = new XElement("error", "Expected a timeEntry or costRecovery element");
                return 400;
            }
            return route == "POST /save" ? Save(posted, out body) : Delete(posted, out body);
        }

        /// <summary>
        /// Builds the download document: all reference data plus the staff member's entries dated on or after <paramref name="from"/>.
        /// </summary>
        private static int Download(string staffText, string fromText, out XElement body)
        {
            if (!int.TryParse(staffText, NumberStyles.None, CultureInfo.InvariantCulture, out int staff)
                || !DateTime.TryParseExact(fromText, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime from))
            {
                body = new XElement("error", "Expected parameters staff=<id> and from=yyyy-MM-dd");
                return 400;
            }
            string[] referenceNames = { "settings", "matter", "task", "costRecoveryType", "paymentMethod", "autoText" };
            body = new XElement("download");
            foreach (XElement element in data.Root.Elements())
            {
                string name = element.Name.LocalName;
                if (name == "staff")
                {
                    body.Add(WithoutPassword(element));
                }
                else if (referenceNames.Contains(name))
                {
                    body.Add(new XElement(element));
                }
                else if ((name == "timeEntry" || name == "costRecovery")
                    && (string)element.Attribute("staff") == staff.ToString(CultureInfo.InvariantCulture)
                    && DateTime.TryParseExact((string)element.Attribute("date"), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                    && date >= from)
                {
                    body.Add(new XElement(element));
                }
            }
            return 200;
        }

        /// <summary>
        /// Adds a new entry (id missing or 0) or replaces the attributes of an existing, unbilled one.
        /// </summary>
        private static int Save(XElement posted, out XElement body)
        {
            int id = (int?)posted.Attribute("id") ?? 0;
            XElement stored;
            if (id == 0)
            {
                id = 1 + data.Root.Elements(posted.Name).Select(e => (int?)e.Attribute("id") ?? 0).DefaultIfEmpty(0).Max();
                stored = new XElement(posted.Name, new XAttribute("id", id));
                if (posted.Name == "timeEntry")
                {
                    stored.Add(new XAttribute("code", "TS" + id.ToString("D6", CultureInfo.InvariantCulture)));
                }
                stored.Add(new XAttribute("billed", (string)posted.Attribute("billed") ?? "false"));
                data.Root.Add(stored);
            }
            else if (!TryFindChangeable(posted.Name, id, out stored, out body))
            {
                return stored == null ? 404 : 409;
            }
            var kept = stored.Attributes().Where(a => a.Name == "id" || a.Name == "code" || a.Name == "billed").ToList();
            var others = posted.Attributes().Where(a => a.Name != "id" && a.Name != "code" && a.Name != "billed");
            stored.ReplaceAttributes(kept.Where(a => a.Name != "billed"), others, kept.Where(a => a.Name == "billed"));
            data.Save(dataFile);
            body = new XElement("saved", new XAttribute("id", id), new XAttribute("code", (string)stored.Attribute("code") ?? ""));
            return 200;
        }

        /// <summary>
        /// Removes an existing, unbilled entry.
        /// </summary>
        private static int Delete(XElement posted, out XElement body)
        {
            int id = (int?)posted.Attribute("id") ?? 0;
            if (!TryFindChangeable(posted.Name, id, out XElement stored, out body))
            {
                return stored == null ? 404 : 409;
            }
            stored.Remove();
            data.Save(dataFile);
            body = new XElement("deleted", new XAttribute("id", id));
            return 200;
        }

        /// <summary>
        /// Finds the entry with the given element name and id; fails with an error body if it is missing or billed.
        /// </summary>
        private static bool TryFindChangeable(XName name, int id, out XElement stored, out XElement error)
        {
            stored = data.Root.Elements(name).FirstOrDefault(e => (int?)e.Attribute("id") == id);
            error = null;
            if (stored == null)
            {
                error = new XElement("error", name.LocalName + " " + id + " not found");
            }
            else if ((string)stored.Attribute("billed") == "true")
            {
                error = new XElement("error", "Billed entries cannot be changed");
            }
            return error == null;
        }

        private static XElement WithoutPassword(XElement staff)
        {
            var copy = new XElement(staff);
            copy.SetAttributeValue("password", null);
            return copy;
        }
    }
}

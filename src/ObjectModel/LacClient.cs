/*
 * Sends each server call as a new HTTP request to the address and port from the server settings,
 * with an optional UTF-8 XML body, and parses the reply as one XElement. Ping and Login turn some
 * WebExceptions into false or null; the other calls let failures propagate. ServerData converts
 * between these elements and the model. It reads staff, time entries and cost recoveries, using a
 * shared step for the attributes common to all rows. Write produces one element per row, named by
 * its kind and carrying that kind's extra attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Talks to the practice server at the address of the server settings: XML over HTTP.
    /// </summary>
    public class LacClient
    {
        readonly ServerSettings _settings;

        public LacClient(ServerSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Any WebException, including a timeout, counts as offline. A reply whose body is not XML
        /// throws instead of returning false.
        /// </summary>
        public bool Ping()
        {
            try
            {
                Request("GET", "status", null);
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// The staff member with that login and password, or null when the server refuses them.
        /// </summary>
        public XElement Login(string userName, string password)
        {
            // Null credentials are sent as empty attributes. Only a 403 reply becomes null; any
            // other failure is rethrown with its original stack.
            try
            {
                return Request("POST", "login", new XElement("login", new XAttribute("user", userName ?? string.Empty), new XAttribute("password", password ?? string.Empty)));
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.Forbidden)
                {
                    return null;
                }
                throw;
            }
        }

        /// <summary>
        /// The lists, the settings, and a staff member's entries and cost recoveries since a date.
        /// </summary>
        public XElement Download(int staffId, DateTime from)
        {
            // The date is sent as year-month-day with no time part.
            return Request("GET", string.Format("download?staff={0}&from={1:yyyy-MM-dd}", staffId, from), null);
        }

        /// <summary>
        /// Creates or updates a row; the answer holds its id and code.
        /// </summary>
        public XElement Save(XElement row)
        {
            return Request("POST", "save", row);
        }

        public void Delete(XElement row)
        {
            // The request carries only the row's element name and id attribute. If the row has no
            // id attribute, the null content is ignored and an empty element is sent. The reply is
            // parsed and discarded.
            Request("POST", "delete", new XElement(row.Name, row.Attribute("id")));
        }

        XElement Request(string method, string path, XElement body)
        {
            // The 3000 millisecond timeout covers both obtaining the request stream and waiting
            // for the response.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/{2}", _settings.Address, _settings.Port, path));
            request.Method = method;
            request.Timeout = 3000;
            if (body != null)
            {
                // ContentLength must be the UTF-8 byte count rather than the character count, for
                // example "é" is one character but two bytes. It is set before the request stream
                // is opened.
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
                request.ContentType = "text/xml";
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            // A non-success status makes GetResponse throw a WebException carrying the response,
            // which Login inspects.
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                return XElement.Load(stream);
            }
        }
    }

    /// <summary>
    /// Reads the server's elements into the model and writes rows back.
    /// </summary>
    internal static class ServerData
    {
        /// <summary>
        /// Dates and amounts are formatted independently of the machine's locale, so an amount of
        /// 12.5 is written as "12.5" and never as "12,5".
        /// </summary>
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static Staff ReadStaff(XElement element)
        {
            // The int cast throws if the id attribute is missing, while the string casts yield
            // null for a missing login or name.
            var staff = new Staff { Id = (int)element.Attribute("id"), Login = (string)element.Attribute("login"), Name = (string)element.Attribute("name") };
            staff.Rates.AddRange(element.Elements("rate").Select(r => new Rate { Name = (string)r.Attribute("name") }));
            return staff;
        }

        public static TimeEntry ReadTimeEntry(Application application, XElement element, Func<int, Staff> staff)
        {
            var entry = new TimeEntry(application, staff((int)element.Attribute("staff")));
            Read(entry, element, "te-");
            // The staff and minutes attributes are required because of their int casts; fixedFee
            // is optional and defaults to false.
            entry.Elapsed = TimeSpan.FromMinutes((int)element.Attribute("minutes"));
            entry.Rate = entry.GetRate((string)element.Attribute("rate"));
            entry.IsFixedFee = (bool?)element.Attribute("fixedFee") ?? false;
            // This is cleared only after every property has been assigned, so a freshly read entry
            // leaves here unchanged, whatever those assignments did.
            entry.IsDirty = false;
            return entry;
        }

        public static CostRecovery ReadCostRecovery(Application application, XElement element, Func<int, Staff> staff)
        {
            var costRecovery = new CostRecovery(application, staff((int)element.Attribute("staff")));
            Read(costRecovery, element, "cr-");
            // Missing quantity or amount attributes give 0, and a missing expense type gives the
            // name "Office".
            costRecovery.Quantity = (int?)element.Attribute("quantity") ?? 0;
            costRecovery.Amount = (decimal?)element.Attribute("amount") ?? 0m;
            costRecovery.PaymentMethod = PaymentMethod.Parse((string)element.Attribute("paymentMethod"));
            costRecovery.ExpenseTypeName = (string)element.Attribute("expenseType") ?? ExpenseType.Office.ToString();
            costRecovery.IsDirty = false;
            return costRecovery;
        }

        static void Read(RowBase row, XElement element, string uuidPrefix)
        {
            row.Id = (int)element.Attribute("id");
            // Without a uuid attribute the prefix and id form one, for example "te-" and 42 give
            // "te-42". The different prefixes keep a time entry and a cost recovery with the same
            // id apart.
            row.UUIDString = (string)element.Attribute("uuid") ?? uuidPrefix + row.Id;
            row.ExternalId = (string)element.Attribute("code");
            row.IsReadOnly = (bool?)element.Attribute("billed") ?? false;
            // The date attribute is required and must match year-month-day exactly, or ParseExact
            // throws.
            row.Date = DateTime.ParseExact((string)element.Attribute("date"), "yyyy-MM-dd", Invariant);
            // An empty matter gives null, an unknown number gives a new matter with Id 0, and an
            // empty task gives Task.Empty.
            row.Matter = Matter.Parse((string)element.Attribute("matter"));
            row.Task = Task.Parse((string)element.Attribute("task"));
            row.Memo = (string)element.Attribute("memo");
        }

        public static XElement Write(RowBase row)
        {
            // Staff and Task must be set, and Memo and UUIDString must not be null, because
            // XAttribute rejects a null value.
            var element = new XElement(row is TimeEntry ? "timeEntry" : "costRecovery",
                new XAttribute("id", row.Id),
                new XAttribute("uuid", row.UUIDString),
                new XAttribute("staff", row.Staff.Id),
                new XAttribute("date", row.Date.ToString("yyyy-MM-dd", Invariant)),
                new XAttribute("matter", row.Matter == null ? string.Empty : row.Matter.Number),
                new XAttribute("task", row.Task.Code),
                new XAttribute("memo", row.Memo));
            var entry = row as TimeEntry;
            if (entry != null)
            {
                // The cast truncates, so an elapsed time of 90.75 minutes is saved as 90. A
                // missing rate name is sent as empty.
                element.Add(new XAttribute("minutes", (int)entry.Elapsed.TotalMinutes),
                            new XAttribute("rate", entry.RateName ?? string.Empty),
                            new XAttribute("fixedFee", entry.IsFixedFee));
            }
            var costRecovery = row as CostRecovery;
            if (costRecovery != null)
            {
                // ExpenseTypeName must be non-null for the same reason as Memo, and the amount
                // uses the invariant decimal point.
                element.Add(new XAttribute("quantity", costRecovery.Quantity),
                            new XAttribute("amount", costRecovery.Amount.ToString(Invariant)),
                            new XAttribute("paymentMethod", costRecovery.PaymentMethod == null ? string.Empty : costRecovery.PaymentMethod.Name),
                            new XAttribute("expenseType", costRecovery.ExpenseTypeName));
            }
            return element;
        }
    }
}

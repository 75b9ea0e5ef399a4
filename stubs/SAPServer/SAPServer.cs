// Stand-in for the SAP web-service host, which these machines lack. It is not part of the
// program: an HTTP listener on 127.0.0.1 that answers the four SOAP 1.1 document/literal
// operations SAPConnection calls (delivery list, delivery detail, narcotic confirmation upload,
// archive document download) from the deliveries it keeps, checks HTTP Basic credentials and
// records the confirmations it accepts. Status classes and numbers are those SAPConnection reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SAPServer
{
    public class SAPServer : IDisposable
    {
        public static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        public static readonly XNamespace NS = "urn:info:global";

        public const string CLASS_SD = "/HCG/SD_WS";
        public const string CLASS_BP = "/HCG/BP_001";
        public const string NR_OK = "000";
        public const string NR_DELIVERY_UNKNOWN = "015";
        public const string NR_INVOICED = "018";
        public const string NR_CUSTOMER_UNKNOWN = "029";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user;
        private readonly string _password;
        private Thread _thread;

        public List<Delivery> Deliveries { get; } = new List<Delivery>();
        public List<Upload> Uploads { get; } = new List<Upload>();
        /// <summary>Every SOAP call received, as "Operation key", e.g. "DeliveryDetail 4711".</summary>
        public List<string> Requests { get; } = new List<string>();
        public string Url { get; }

        /// <summary>Port 0 takes a free port.</summary>
        public SAPServer(string user, string password, int port = 0)
        {
            _user = user;
            _password = password;
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "SAPServer" };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // listener closed
                }
                try
                {
                    Handle(ctx);
                }
                catch (Exception ex)
                {
                    Send(ctx.Response, 500, Envelope(new XElement(Soap + "Fault",
                        new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message))));
                }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            if (!Authorized(ctx.Request.Headers["Authorization"]))
            {
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"SAP\"");
                Send(ctx.Response, 401, null);
                return;
            }

            XElement request;
            using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            {
                request = XDocument.Load(reader).Root.Element(Soap + "Body").Elements().First();
            }
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            XElement answer;
            lock (this)
            {
                if (path.EndsWith("/info/global/query/deliverylist"))
                    answer = DeliveryOverview(Expect(request, "DeliveryOverviewRequest"));
                else if (path.EndsWith("/info/global/query/deliverydetail"))
                    answer = DeliveryDetail(Expect(request, "DeliveryDetailRequest"));
                else if (path.EndsWith("/info/global/upload/narcotic_conf"))
                    answer = NarcoticConfUpload(Expect(request, "NarcoticConfUploadRequest"));
                else if (path.EndsWith("/info/global/download/archive"))
                    answer = ArchiveDocDownload(Expect(request, "ArchiveDocDownloadRequest"));
                else
                {
                    Send(ctx.Response, 404, null);
                    return;
                }
            }
            Send(ctx.Response, 200, Envelope(answer));
        }

        private bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            return pair == _user + ":" + _password;
        }

        private static XElement Expect(XElement request, string name)
        {
            if (request.Name != NS + name)
                throw new InvalidOperationException("Expected " + name + ", got " + request.Name.LocalName + ".");
            return request;
        }

        private static string Field(XElement e, string name)
        {
            return (string)e.Element(NS + name);
        }

        private IEnumerable<Delivery> OfCustomer(string customerId)
        {
            return Deliveries.Where(d => d.CustomerId == customerId);
        }

        private XElement DeliveryOverview(XElement req)
        {
            string customer = Field(req, "CustomerId");
            DateTime from = XmlConvert.ToDateTime(Field(req, "FromDate"), XmlDateTimeSerializationMode.Unspecified).Date;
            DateTime to = XmlConvert.ToDateTime(Field(req, "ToDate"), XmlDateTimeSerializationMode.Unspecified).Date;
            Requests.Add("DeliveryOverview " + customer);

            List<Delivery> found = OfCustomer(customer).Where(d => d.DeliveryDate.Date >= from && d.DeliveryDate.Date <= to).OrderBy(d => d.DeliveryDate).ToList();
            return new XElement(NS + "DeliveryOverviewResponse",
                new XElement(NS + "Rows", found.Select(d => new XElement(NS + "Row",
                    new XElement(NS + "DeliveryNumber", d.DeliveryNumber),
                    new XElement(NS + "DeliveryDate", Date(d.DeliveryDate))))),
                Status("S", CLASS_SD, NR_OK, found.Count + " Lieferungen gefunden"));
        }

        private XElement DeliveryDetail(XElement req)
        {
            string number = Field(req, "DeliveryNumber");
            Requests.Add("DeliveryDetail " + number);

            return new XElement(NS + "DeliveryDetailResponse",
                new XElement(NS + "Rows", OfCustomer(Field(req, "CustomerId")).Where(d => d.DeliveryNumber == number).Select(d => new XElement(NS + "Row",
                    new XElement(NS + "DeliveryDate", Date(d.DeliveryDate)),
                    new XElement(NS + "Positions", d.Positions.Select(p => new XElement(NS + "Position",
                        new XElement(NS + "PositionNumber", p.PositionNumber),
                        new XElement(NS + "CentralPharmaNumber", p.CentralPharmaNumber),
                        new XElement(NS + "ProductName", p.ProductName),
                        new XElement(NS + "Quantity", XmlConvert.ToString(p.Quantity))))),
                    new XElement(NS + "ArchiveDocuments", d.ArchiveDocuments.Select(a => new XElement(NS + "ArchiveDocument",
                        new XElement(NS + "ArchiveObjectType", a.ArchiveObjectType),
                        new XElement(NS + "ArchiveDocumentId", a.ArchiveDocumentId),
                        new XElement(NS + "ArchiveDocumentType", a.ArchiveDocumentType),
                        new XElement(NS + "ArchiveId", a.ArchiveId))))))));
        }

        private XElement NarcoticConfUpload(XElement req)
        {
            Upload upload = new Upload
            {
                CustomerId = Field(req, "CustomerId"),
                DeliveryNumber = Field(req, "DeliveryNumber"),
                LongHandlingUnitId = Field(req, "LongHandlingUnitId"),
                PodCode = Field(req, "PodCode"),
                PdfSource = Field(req, "PdfSource"),
                Items = req.Elements(NS + "Items").Elements(NS + "Item").Select(i => new Position
                {
                    CentralPharmaNumber = Field(i, "CentralPharmaNumber"),
                    Quantity = XmlConvert.ToDecimal(Field(i, "Quantity"))
                }).ToList()
            };
            Requests.Add("NarcoticConfUpload " + upload.DeliveryNumber);

            XElement status;
            Delivery delivery = OfCustomer(upload.CustomerId).FirstOrDefault(d => d.DeliveryNumber == upload.DeliveryNumber);
            if (!OfCustomer(upload.CustomerId).Any())
                status = Status("E", CLASS_BP, NR_CUSTOMER_UNKNOWN, "Kunde " + upload.CustomerId + " ist nicht bekannt");
            else if (delivery == null)
                status = Status("E", CLASS_SD, NR_DELIVERY_UNKNOWN, "Lieferung " + upload.DeliveryNumber + " nicht gefunden");
            else if (delivery.Invoiced)
                status = Status("E", CLASS_SD, NR_INVOICED, "Nr " + upload.DeliveryNumber + " in Rechnung gestellt");
            else
            {
                Uploads.Add(upload);
                status = Status("S", CLASS_SD, NR_OK, "Bestätigung zu " + upload.DeliveryNumber + " übernommen");
            }
            return new XElement(NS + "NarcoticConfUploadResponse", status);
        }

        private XElement ArchiveDocDownload(XElement req)
        {
            string id = Field(req, "ArchiveDocumentId");
            string archive = Field(req, "ArchiveId");
            Requests.Add("ArchiveDocDownload " + id);

            ArchiveDocument doc = OfCustomer(Field(req, "CustomerId")).SelectMany(d => d.ArchiveDocuments)
                .FirstOrDefault(a => a.ArchiveDocumentId == id && a.ArchiveId == archive);
            if (doc == null)
                throw new InvalidOperationException("Archivdokument " + id + " nicht gefunden.");
            return new XElement(NS + "ArchiveDocDownloadResponse",
                new XElement(NS + "DocumentSource", Convert.ToBase64String(doc.Content ?? new byte[0])));
        }

        private static XElement Status(string type, string cls, string number, string text)
        {
            return new XElement(NS + "Status",
                new XElement(NS + "MessageType", type),
                new XElement(NS + "MessageClass", cls),
                new XElement(NS + "MessageNumber", number),
                new XElement(NS + "MessageText", text));
        }

        private static string Date(DateTime d)
        {
            return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static XElement Envelope(XElement body)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
        }

        private static void Send(HttpListenerResponse response, int code, XElement envelope)
        {
            response.StatusCode = code;
            if (envelope != null)
            {
                byte[] body = new UTF8Encoding(false).GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using SAPServer;
using SuchtmittelnachweisService.PdfUtilities;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using WebDAL;
using Xunit;

namespace Tests.WebDAL
{
    public class SAPConnectionTests : IDisposable
    {
        private const string USER = "apo";
        private const string PWD = "geheim";
        private const string CUSTOMER = "100200";

        private readonly SAPServer.SAPServer _server = new SAPServer.SAPServer(USER, PWD);

        static SAPConnectionTests()
        {
            // Init registers SoapTraceExtension by unlocking the .NET Framework's configuration
            // collection through a private field that Mono lacks (Mono also hands out a fresh
            // section on each read, so the extension can't be added at run time there); the
            // tests mark it as registered, so Init goes on as it does after its first call.
            typeof(SAPConnection).GetField("_bSoapRegistered", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
        }

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own server with these
        /// deliveries, and Dispose stops it afterwards.
        /// </summary>
        public SAPConnectionTests()
        {
            _server.Deliveries.Add(new Delivery
            {
                CustomerId = CUSTOMER, DeliveryNumber = "0080000010", DeliveryDate = DateTime.Today.AddDays(-10),
                Positions =
                {
                    new Position { PositionNumber = "10", CentralPharmaNumber = "0001234567", ProductName = "Morphin 10 mg", Quantity = 2 },
                    new Position { PositionNumber = "20", CentralPharmaNumber = "0009876543", ProductName = "Verbandmull", Quantity = 1 },
                    new Position { PositionNumber = "30", CentralPharmaNumber = "1234567", ProductName = "Morphin 10 mg", Quantity = 3 },
                },
                ArchiveDocuments = { new ArchiveDocument { ArchiveObjectType = "ZOD_001", ArchiveDocumentId = "DOC1", ArchiveDocumentType = "PDF", ArchiveId = "Z1", Content = new byte[] { 1, 2, 3 } } }
            });
            // Dated today, so it lies outside the window ending yesterday and must not be opened.
            _server.Deliveries.Add(new Delivery { CustomerId = CUSTOMER, DeliveryNumber = "0080000011", DeliveryDate = DateTime.Today, Positions = { new Position { PositionNumber = "10", CentralPharmaNumber = "0001234567", Quantity = 1 } } });
            _server.Deliveries.Add(new Delivery { CustomerId = CUSTOMER, DeliveryNumber = "0080000012", DeliveryDate = DateTime.Today.AddDays(-3), Invoiced = true, Positions = { new Position { PositionNumber = "10", CentralPharmaNumber = "0005555555", Quantity = 1 } } });
            // Belongs to another customer; its date alone would put it inside the window.
            _server.Deliveries.Add(new Delivery { CustomerId = "999999", DeliveryNumber = "0080000013", DeliveryDate = DateTime.Today.AddDays(-5) });
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// The server is created with USER and PWD, so any other password gets refused.
        /// </summary>
        private SAPConnection Connect(string password = PWD)
        {
            SAPConnection con = new SAPConnection();
            con.Init(CUSTOMER, USER, password, _server.Url);
            return con;
        }

        [Fact]
        public void ListsDeliveries_LoadsPositions_UploadsConfirmation()
        {
            using (SAPConnection con = Connect())
            {
                Tuple<bool, string> test = con.Test(pzn => pzn == "0001234567");
                Assert.True(test.Item1, test.Item2);
                // Only the delivery inside the 65 days up to yesterday, of this customer, is opened.
                Assert.Contains("DeliveryDetail 0080000010", _server.Requests);
                Assert.Contains("ArchiveDocDownload DOC1", _server.Requests);
                Assert.DoesNotContain("DeliveryDetail 0080000011", _server.Requests);
                Assert.DoesNotContain("DeliveryDetail 0080000013", _server.Requests);
                // A delivery without positions is opened and passes the test too.
                _server.Deliveries.Add(new Delivery { CustomerId = CUSTOMER, DeliveryNumber = "0080000014", DeliveryDate = DateTime.Today.AddDays(-2) });
                test = con.Test(pzn => pzn == "0001234567");
                Assert.True(test.Item1, test.Item2);
                Assert.Contains("DeliveryDetail 0080000014", _server.Requests);

                SAPDeliveryData data = new SAPDeliveryData { IN_DeliveryNumber = "0080000010", IN_WarehouseJobNumber = "HU4711", IN_DOKUMENT = "JVBERi0xLjQ=" };
                con.GetPositionData(data);
                Assert.Equal(DateTime.Today.AddDays(-10), data.OUT_DeliveryDate.Value.Date);
                Assert.Equal(CUSTOMER, data.OUT_CustomerId);
                // Positions 10 and 30 carry the same product under "0001234567" and "1234567" and
                // are merged: 2 + 3 = 5 under the first position number, 10. The PZNs come out
                // without leading zeros, seven digits long.
                Assert.Equal(new[] { "1234567 5 10", "9876543 1 20" }, data.OUT_Data.Select(l => l.PZN + " " + l.Menge + " " + l.PosNr));
                // GetPositionData keeps the very same object, keyed by delivery number and
                // warehouse job number.
                Assert.Same(data, SAPConnection.GetRequestFromHistory("0080000010", "HU4711"));

                Tuple<bool?, string> res = con.ConfPositionData(data);
                Assert.True(res.Item1);
                Assert.Equal("Bestätigung zu 0080000010 übernommen", res.Item2);
                Upload up = Assert.Single(_server.Uploads);
                // IN_DOKUMENT goes out unchanged as PdfSource, and IN_WarehouseJobNumber goes out
                // as the handling unit id.
                Assert.Equal(new[] { CUSTOMER, "0080000010", "HU4711", "NAR", "JVBERi0xLjQ=" }, new[] { up.CustomerId, up.DeliveryNumber, up.LongHandlingUnitId, up.PodCode, up.PdfSource });
                // The upload carries the merged lines, not the three raw positions.
                Assert.Equal(new[] { "1234567 5", "9876543 1" }, up.Items.Select(i => i.CentralPharmaNumber + " " + i.Quantity));
            }
        }

        [Fact]
        public void Upload_MapsServerErrorStatuses()
        {
            // One line is enough to get past the client and reach the server's status check.
            SAPDeliveryData Data(string number) => new SAPDeliveryData { IN_DeliveryNumber = number, OUT_Data = new List<SAPDeliveryLineData> { new SAPDeliveryLineData { PZN = "1234567", Menge = 1 } } };
            using (SAPConnection con = Connect())
            {
                // E /HCG/SD_WS 015: unknown delivery is a rejection.
                Assert.Equal(Tuple.Create<bool?, string>(false, "Lieferung 0080009999 nicht gefunden"), con.ConfPositionData(Data("0080009999")));
                // E /HCG/SD_WS 018: already invoiced gives null.
                Assert.Equal(Tuple.Create<bool?, string>(null, "Nr 0080000012 in Rechnung gestellt"), con.ConfPositionData(Data("0080000012")));
            }
            // Neither rejection may leave an upload behind on the server.
            Assert.Empty(_server.Uploads);
        }

        [Fact]
        public void WrongPassword_IsRefusedByServer()
        {
            using (SAPConnection con = Connect(password: "falsch"))
            {
                SAPDeliveryData data = new SAPDeliveryData { IN_DeliveryNumber = "0080000010", OUT_Data = new List<SAPDeliveryLineData>() };
                // On upload the refusal surfaces as a WebException carrying the HTTP status, not
                // as a result tuple.
                WebException ex = Assert.Throws<WebException>(() => con.ConfPositionData(data));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)ex.Response).StatusCode);
                // Test reports the refusal through Item1 instead of throwing.
                Assert.False(con.Test(pzn => true).Item1);
            }
            Assert.Empty(_server.Uploads);
            // A refused login must not reach any delivery or archive call.
            Assert.Empty(_server.Requests);
        }

        [Fact]
        public void PdfExtractor_FindsHandlingUnitText()
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder page = builder.AddPage(PageSize.A4);
            page.AddText("Lieferschein 0080000010", 10, new PdfPoint(50, 700), font);
            page.AddText("Handling Unit 00012345678 Lager 3", 10, new PdfPoint(50, 680), font);

            List<PdfExtractor.PdfObject> objects = PdfExtractor.ExtractObjects(new MemoryStream(builder.Build()), false);
            // The whole line has to come out as one value rather than word by word.
            Assert.Contains(objects, o => ((string)o.Value).Contains("Handling Unit 00012345678 Lager"));
        }
    }
}

/*
 * Wraps four SOAP web service proxies (delivery list, delivery detail, confirmation upload and
 * archive document download) behind one object whose credentials and endpoint URLs Init sets
 * before any call. GetPositionData fetches a delivery's positions, merges them per PZN and appends
 * the request object to a static history that GetRequestFromHistory searches. ConfPositionData
 * sends those merged lines back as a confirmation and maps the reply status to true, false or
 * null. GetSGScheine lists deliveries in a date range, picks which ones to re-check against stored
 * records, downloads matching archive PDFs, reads a handling unit id from their text and inserts
 * or updates records through the caller's connection and transaction. Init registers a SOAP trace
 * extension once per process, and Dispose only clears the credentials.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Permissions;
using System.Web.Services.Configuration;
using System.Web.Services.Protocols;
using WebDAL.SAPDeliveryDetail;
using WebDAL.SAPDeliveryOverview;
using DraleRia;
using static DraleRia.Fixwerte;
using WebDAL.SAPDokDownload;
using SuchtmittelnachweisService.PdfUtilities;
using DAL;
using System.Data.SqlClient;
using WebDAL.SAPConfUpload;

namespace WebDAL
{
    /// <summary>
    /// Customer id, user, password and URLs belong to each instance, while the request history and
    /// the registration flag are static and shared by every instance in the process.
    /// </summary>
    public class SAPConnection : IDisposable
    {
        public static object DALTATRO2_lck = new object();

        private string _CustomerId;
        private string _User;
        private string _Password;

        private const string TEST = "test/";

        public SAPConnection()
        {
        }

        /// <summary>
        /// Must run before any service call, because every method reads the URLs and credentials
        /// set here. UrlOverride replaces the configured base URL, and trailing slashes are trimmed
        /// so that a base of 'x/' and a base of 'x' both give 'x/info/global/query/deliverylist'.
        /// </summary>
        public void Init(string CustomerId, string User, string Password, string UrlOverride = null)
        {
            _CustomerId = CustomerId;
            _User = User;
            _Password = Password;

            // This is a process-wide setting: request bodies are sent without first waiting for a
            // 100-Continue reply, and it affects other HTTP clients in the same process as well.
            System.Net.ServicePointManager.Expect100Continue = false;

            // Also process-wide, so it changes the protocols used by every later HTTPS connection
            // in the process, not just the ones made by this class.
            EnableTLS12_DisableSSL3();

            if (UrlOverride == null)
            {
                _DelListServiceURL = Fixwerte.Parameter.WebserviceURL.TrimEnd('/') + "/info/global/query/deliverylist";
                _DelDetailServiceURL = Fixwerte.Parameter.WebserviceURL.TrimEnd('/') + "/info/global/query/deliverydetail";
                _ConfUploadURL = Fixwerte.Parameter.WebserviceURL.TrimEnd('/') + "/info/global/upload/narcotic_conf";
                _SAPDokDownloadURL = Fixwerte.Parameter.WebserviceURL.TrimEnd('/') + "/info/global/download/archive";
            }
            else
            {
                _DelListServiceURL = UrlOverride.TrimEnd('/') + "/info/global/query/deliverylist";
                _DelDetailServiceURL = UrlOverride.TrimEnd('/') + "/info/global/query/deliverydetail";
                _ConfUploadURL = UrlOverride.TrimEnd('/') + "/info/global/upload/narcotic_conf";
                _SAPDokDownloadURL = UrlOverride.TrimEnd('/') + "/info/global/download/archive";
            }

            // Each registration adds another element to the shared SOAP extension list, so the
            // static flag makes sure later Init calls on new instances do not add the trace
            // extension again.
            if(!_bSoapRegistered)
            {
                // The log target is set before registering, so the trace extension writes to the
                // DAL log from its first message on.
                SoapTraceExtension.Log = DAL.Logging.WriteMessage;
                RegisterSoapExtension(typeof(SoapTraceExtension), 1, PriorityGroup.Low);
                _bSoapRegistered = true;
            }
        }

        /// <summary>
        /// If the protocol set is anything other than exactly TLS 1.2, it is replaced with TLS 1.2
        /// alone, so Tls11|Tls12 becomes Tls12. The SSL3 step that follows uses XOR only after
        /// checking that the bit is set, which means it can clear that bit but never turn it on.
        /// </summary>
        public static void EnableTLS12_DisableSSL3()
        {
            if (System.Net.ServicePointManager.SecurityProtocol != SecurityProtocolType.Tls12)
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }

            if ((System.Net.ServicePointManager.SecurityProtocol & SecurityProtocolType.Ssl3) == SecurityProtocolType.Ssl3)
            {
                System.Net.ServicePointManager.SecurityProtocol ^= SecurityProtocolType.Ssl3;
            }
        }

        [ReflectionPermission(SecurityAction.Demand, Unrestricted = true)]
        public static void RegisterSoapExtension(Type type, int priority, PriorityGroup group)
        {
            // Only SoapExtension subclasses with a priority of at least 1 are accepted, and both
            // checks run before any configuration is touched.
            if (!type.IsSubclassOf(typeof(SoapExtension)))
                throw new ArgumentException("Type must be derived from SoapException.", "type");
            if (priority < 1)
                throw new ArgumentOutOfRangeException("priority", priority, "Priority must be greater or equal to 1.");

            // Current is the section of the running application, so the extension applies to every
            // SOAP proxy call this process makes after registration.
            WebServicesSection wss = WebServicesSection.Current;

            // Unlock
            FieldInfo info = typeof(ConfigurationElementCollection).GetField("bReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
            info.SetValue(wss.SoapExtensionTypes, false);

            // Init passes priority 1 and the Low group, which fixes where the trace extension runs
            // relative to any other configured extensions.
            SoapExtensionTypeElement element = new SoapExtensionTypeElement(type, priority, group);

            wss.SoapExtensionTypes.Add(element);

            // Lock collection back
            MethodInfo method = typeof(ConfigurationElement).GetMethod("ResetModified", BindingFlags.Instance | BindingFlags.NonPublic);
            // ResetModified clears the collection's modified state, and SetReadOnly then locks it
            // again, so later attempts to change the configuration fail just as they did before
            // the unlock.
            method.Invoke(wss.SoapExtensionTypes, null);

            method = typeof(ConfigurationElement).GetMethod("SetReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(wss.SoapExtensionTypes, null);
        }

        /// <summary>
        /// This flag is shared by all instances and is set only by Init after a successful
        /// registration.
        /// </summary>
        private static bool _bSoapRegistered = false;

        /// <summary>
        /// Uploads the merged lines in data.OUT_Data, which GetPositionData fills, as a
        /// confirmation for the delivery and handling unit. Item1 is true when the reply status
        /// type is "S", null for the listed "/hcg/sd_ws" error numbers that the existing comments
        /// tie to invoicing, and false for everything else. Item2 carries the server's message
        /// text. OUT_Data must not be null, or the foreach throws.
        /// </summary>
        public Tuple<bool?, string> ConfPositionData(SAPDeliveryData data)
        {
            // Both modes return false before any proxy is created, so no request is sent, and the
            // text tells the caller which mode blocked the upload.
            if (Fixwerte.NoSAPConfUpload)
            {
                return new Tuple<bool?, string>(false, "NoSAP-Modus!");
            }

            if(DALFixwerte.UebungsModus)
            {
                return new Tuple<bool?, string>(false, "Uebungs-Modus!");
            }

            using (ESAPConfUpload i = new ESAPConfUpload())
            {
                i.Url = _ConfUploadURL;

                // PreAuthenticate lets the proxy send the credentials with later requests without
                // first waiting for an authentication challenge.
                i.PreAuthenticate = true;
                i.Credentials = new NetworkCredential(_User, _Password);
                ct_NarcoticConfUploadRequest_V1 u = new ct_NarcoticConfUploadRequest_V1();
                u.CustomerId = _CustomerId;
                u.DeliveryNumber = data.IN_DeliveryNumber;
                u.LongHandlingUnitId = data.IN_WarehouseJobNumber;
                // PdfSource stays null until after the log lines, so the document content is never
                // written to the log.
                u.PdfSource = null;
                // "NAR" is the same PodCode that GetPositionData uses, so the upload refers to the
                // same kind of document that was queried.
                u.PodCode = "NAR";
                DAL.Logging.WriteMessage("SAPConnection", $"ConfPositionData.ct_NarcoticConfUploadRequest_V1: CustomerId: {u.CustomerId}, DeliveryNumber: {u.DeliveryNumber}, PodCode: {u.PodCode}, HUID: {u.LongHandlingUnitId}");
                u.Items = new ct_NarcoticConfUploadRequest_V1Items();
                List<ct_NarcoticConfUploadRequestItem_V1> lstItems = new List<ct_NarcoticConfUploadRequestItem_V1>();
                foreach (SAPDeliveryLineData lineData in data.OUT_Data)
                {
                    ct_NarcoticConfUploadRequestItem_V1 item = new ct_NarcoticConfUploadRequestItem_V1();
                    item.CentralPharmaNumber = lineData.PZN;
                    // Menge here is the per-PZN sum from GetPositionData, and the PZN has its
                    // leading zeros already removed.
                    item.Quantity = lineData.Menge;
                    DAL.Logging.WriteMessage("SAPConnection", $"ConfPositionData.ct_NarcoticConfUploadRequestItem_V1: PZN: {item.CentralPharmaNumber}, Quantity: {item.Quantity.ToString()}");
                    lstItems.Add(item);
                }
                u.Items.Item = lstItems.ToArray();
                u.PdfSource = data.IN_DOKUMENT;
                ct_NarcoticConfUploadResponse_V1 response = i.NarcoticConfUpload_O(u);
                // The result is encoded in three nullable values: false means rejected, null means
                // already invoiced, and true means accepted. bFinal starts at false, so any path
                // that leaves it unchanged reports a failure.
                bool? bSuccess = false;
                bool? bInRechnung = null;
                bool? bIgnore = true;
                bool? bFinal = bSuccess;

                if (response.Status != null)
                {
                    // The status is normalised before the comparisons below. A missing number
                    // becomes "", leading zeros are removed and the class is lowercased, so class
                    // "/HCG/SD_WS" with number "018" compares as "/hcg/sd_ws" and "18". A number
                    // of "000" becomes "".
                    response.Status.MessageNumber = response.Status.MessageNumber ?? "";
                    response.Status.MessageNumber = response.Status.MessageNumber.TrimStart(new char[] { '0' });
                    response.Status.MessageClass = response.Status.MessageClass ?? "";
                    response.Status.MessageClass = response.Status.MessageClass.ToLower();
                }
                if (response.Status != null && response.Status.MessageType == "S")
                {
                    bFinal = bIgnore;
                }
                else if (response.Status != null)
                {
                    // Only type "E" is examined further. Any other non-"S" type, such as "W",
                    // leaves bFinal at its initial false.
                    if (response.Status.MessageType == "E")
                    {
                        // Worked case: an "E" reply with class "/hcg/sd_ws" and number "18", "19",
                        // "20", "21", "22" or "25" returns null. Number "15" of that class, and
                        // number "29" of "/hcg/bp_001", return false.
                        if (response.Status.MessageClass == "/hcg/sd_ws" && response.Status.MessageNumber == "15")
                        {
                            //Diese Meldung lasse ich hier nicht durch. Testpunkt 1.3),4),5) !
                            bFinal = bSuccess;
                        }
                        else if (response.Status.MessageClass == "/hcg/sd_ws" && response.Status.MessageNumber == "18")
                        {
                            //Nr 721544661 in Rechnung gestellt
                            bFinal = bInRechnung;
                        }
                        else if (response.Status.MessageClass == "/hcg/sd_ws" && response.Status.MessageNumber == "19")
                        {
                            //Nr 467731160 in Rechnung gestellt
                            bFinal = bInRechnung;
                        }
                        else if (response.Status.MessageClass == "/hcg/sd_ws" && response.Status.MessageNumber == "20")
                        {
                            //Nr 651360314 in Rechnung gestellt
                            bFinal = bInRechnung;
                        }
                        else if (response.Status.MessageClass == "/hcg/sd_ws" && response.Status.MessageNumber == "21")
                        {
                            //AnnahmeNr 719223156 ist in Rechnung gestellt worden
                            bFinal = bInRechnung;
                        }
                        else if (response.Status.MessageClass == "/hcg/sd_ws" && response.Status.MessageNumber == "22")
                        {
                            //Nr 1121902753 in Rechnung gestellt
                            bFinal = bInRechnung;
                        }
                        else if (response.Status.MessageClass == "/hcg/bp_001" && response.Status.MessageNumber == "29")
                        {
                            //Diese Meldung lasse ich hier nicht durch. Testpunkt 1.3),4),5) !
                            bFinal = bSuccess;
                        }
                        else if (response.Status.MessageClass == "/hcg/sd_ws" && response.Status.MessageNumber == "25")
                        {
                            //Nr 521474316 - Position 10 Status = in Rechnung gestellt
                            bFinal = bInRechnung;
                        }
                        else
                        {
                            // Any other error class or number counts as a plain failure.
                            bFinal = bSuccess;
                        }
                    }
                }
                else
                {
                    // A reply with no Status counts as a failure, and the message returned below
                    // is "[NULL]".
                    bFinal = bSuccess;
                }

                if (response.Status != null)
                {
                    // MessageText comes straight from the server and may itself be null.
                    return new Tuple<bool?, string>(bFinal, response.Status.MessageText);
                }
                else
                {
                    return new Tuple<bool?, string>(bFinal, "[NULL]");
                }

            }
        }

        /// <summary>
        /// Entries are only ever appended here, in call order, which is why the lookup below takes
        /// the last match. Every instance shares this list.
        /// </summary>
        private static List<SAPDeliveryData> _lstRequestHistory = new List<SAPDeliveryData>();

        /// <summary>
        /// Returns the most recent entry with the same delivery number and the same warehouse job
        /// number, or null if there is none. A null and an empty job number count as equal, so a
        /// stored null matches a request for "". The result is the same object that was passed to
        /// GetPositionData.
        /// </summary>
        public static SAPDeliveryData GetRequestFromHistory(string Auftragsnummer, string LagerAuftragsNummer)
        {
            return _lstRequestHistory.LastOrDefault(n => n.IN_DeliveryNumber == Auftragsnummer && (n.IN_WarehouseJobNumber == LagerAuftragsNummer || String.IsNullOrEmpty(n.IN_WarehouseJobNumber) && String.IsNullOrEmpty(LagerAuftragsNummer)));
        }

        /// <summary>
        /// Fills OUT_Data, OUT_DeliveryDate and OUT_CustomerId on the passed object and then
        /// records it in the history. In NoSAP mode it returns early, leaving the outputs unset and
        /// adding no history entry.
        /// </summary>
        public void GetPositionData(SAPDeliveryData data)
        {
            if (Fixwerte.NoSAPConfUpload)
            {
                return;
            }

            using (ESAPDeliveryDetail l = new ESAPDeliveryDetail())
            {
                l.Url = _DelDetailServiceURL;
                l.PreAuthenticate = true;
                l.Credentials = new System.Net.NetworkCredential(_User, _Password);
                ct_DeliveryDetailRequest_V1 o = new ct_DeliveryDetailRequest_V1();
                o.CustomerId = _CustomerId;
                o.DeliveryNumber = data.IN_DeliveryNumber;
                o.PodCode = "NAR";
                o.LongHandlingUnitId = data.IN_WarehouseJobNumber;
                DAL.Logging.WriteMessage("SAPConnection", $"GetPositonData.DeliveryDetail_O: CustomerId: {o.CustomerId}, DeliveryNumber: {o.DeliveryNumber}, PodCode: {o.PodCode}, HUID: {o.LongHandlingUnitId}");
                ct_DeliveryDetailResponse_V3 r = l.DeliveryDetail_O(o);

                List<SAPDeliveryLineData> lstDeliveryLineData = new List<SAPDeliveryLineData>();

                if (r.Rows != null && r.Rows.Row != null)
                {
                    foreach (ct_DeliveryDetailResponseRow row in r.Rows.Row)
                    {
                        // The date is overwritten for each row, so when there are several rows the
                        // last row's date wins.
                        data.OUT_DeliveryDate = row.DeliveryDate;
                        if (row.Positions.Position != null)
                        {
                            foreach (ct_DeliveryDetailResponsePosition position in row.Positions.Position.ToList())
                            {
                                DAL.Logging.WriteMessage("SAPConnection", $"GetPositonData.ct_DeliveryDetailResponsePosition: PZN: {position.CentralPharmaNumber}, Quantity: {position.Quantity.ToString()}, ProductName: {position.ProductName}");
                                SAPDeliveryLineData pos = new SAPDeliveryLineData();
                                pos.PZN = position.CentralPharmaNumber;
                                pos.Menge = position.Quantity;
                                pos.Bezeichnung = position.ProductName;
                                if (pos.PZN != null)
                                {
                                    // Leading zeros are removed so that "00123456" and "123456"
                                    // merge into one line below. The stripped form is also what
                                    // ConfPositionData sends back.
                                    pos.PZN = pos.PZN.TrimStart('0');
                                }
                                // PosNr is assigned only when parsing succeeds, so a non-numeric
                                // position number leaves it at its default of 0.
                                int iPosNr = -1;
                                if (Int32.TryParse(position.PositionNumber, out iPosNr))
                                {
                                    pos.PosNr = iPosNr;
                                }
                                lstDeliveryLineData.Add(pos);
                            }
                        }
                    }
                }

                // Produces one line per distinct PZN, in order of first appearance. The first line
                // object is reused with its PosNr and Bezeichnung, and its Menge is replaced by
                // the sum. Example: PZN 123 with 2 at position 10 and 3 at position 30 becomes one
                // line at position 10 with 5. Positions with a null PZN merge into a single line
                // as well.
                List<SAPDeliveryLineData> final = new List<SAPDeliveryLineData>();
                foreach (string PZN in lstDeliveryLineData.Select(n => n.PZN).Distinct().ToList())
                {
                    SAPDeliveryLineData line = lstDeliveryLineData.FirstOrDefault(n => n.PZN == PZN);
                    line.Menge = lstDeliveryLineData.Where(n => n.PZN == PZN).Sum(n => n.Menge);
                    final.Add(line);
                }

                data.OUT_Data = final;
                data.OUT_CustomerId = _CustomerId;
                // The entry is added even when no rows came back, in which case OUT_Data is an
                // empty list.
                _lstRequestHistory.Add(data);
            }
        }

        /// <summary>
        /// These URLs are set by Init and are not cleared by DeInit.
        /// </summary>
        private string _DelListServiceURL;
        private string _DelDetailServiceURL;
        private string _ConfUploadURL;
        private string _SAPDokDownloadURL;

        /// <summary>
        /// Only the credentials are cleared. After this, the URLs and the static history remain,
        /// and later calls build their credentials from null values.
        /// </summary>
        public void DeInit()
        {
            _CustomerId = null;
            _User = null;
            _Password = null;
        }

        /// <summary>
        /// Dispose does not release any proxies, because every method creates and disposes its own
        /// proxy inside a using block.
        /// </summary>
        public void Dispose()
        {
            DeInit();
        }

        /// <summary>
        /// A caller-supplied test on a PZN. A true result for any position marks that detail row as
        /// containing such an item (bIsSM).
        /// </summary>
        public delegate bool dlgTestPZN(string pzn);
        /// <summary>
        /// A delivery in [dtFrom, dtTo] is re-checked when it has no stored record, when it is
        /// flagged HatSG but has no HatSGSchein, or when its stored DDVers differs from
        /// dtSMDatendienst. Only the first stored record is compared. All database work goes
        /// through cn and st, so the caller decides whether to commit. The returned list holds one
        /// record for each archive PDF found.
        /// </summary>
        public List<DALieferscheinInfo> GetSGScheine(dlgTestPZN TestPZNSM, SqlConnection cn, SqlTransaction st, DateTime? dtSMDatendienst, Action<string, string> dlgLog, DateTime dtFrom, DateTime dtTo)
        {
            List<DALieferscheinInfo> lsReturn = new List<DALieferscheinInfo>();
            using (ESAPDeliveryOverview l = new ESAPDeliveryOverview())
            {
                l.Url = _DelListServiceURL;
                l.PreAuthenticate = true;
                l.Credentials = new System.Net.NetworkCredential(_User, _Password);
                ct_DeliveryOverviewRequest_V1 o = new ct_DeliveryOverviewRequest_V1();
                o.CustomerId = _CustomerId;

                o.FromDate = dtFrom;
                o.ToDate = dtTo;
                dlgLog("GetSGScheine", $"Abfragezeitraum {o.FromDate.ToString()} bis {o.ToDate.ToString()}");

                Stopwatch sw = Stopwatch.StartNew();
                ct_DeliveryOverviewResponse_V1 r = l.DeliveryOverview_O(o);
                sw.Stop();
                dlgLog("GetSGScheine", $"Antwort nach {sw.ElapsedMilliseconds.ToString()} ms.");
                // If the reply has no rows, the method returns an empty list without querying the
                // database.
                if (r?.Rows?.Row != null)
                {
                    foreach (ct_DeliveryOverviewResponse_V1RowsRow row in r.Rows.Row)
                    {
                        bool bCheck = false;

                        List<DALieferscheinInfo> lLSInfo = DALieferscheinInfo.GetLieferscheinInfo(cn, st, row.DeliveryNumber);

                        DALieferscheinInfo lsinfo = null;

                        if (lLSInfo.Count == 0)
                        {
                            dlgLog("GetSGScheine", $"Neue Lieferung erkannt: {row.DeliveryNumber}.");
                            bCheck = true;
                        }
                        else
                        {					
                            lsinfo = lLSInfo[0];

                            if (lsinfo.HatSG && !lsinfo.HatSGSchein)
                            {
                                dlgLog("GetSGScheine", $"Erneute Suche nach SG-Schein-PDF für {lsinfo.GetForLog()}.");
                                bCheck = true;
                            }
                            else if (lsinfo.DDVers != dtSMDatendienst)
                            {
                                dlgLog("GetSGScheine", $"Erneute Prüfung aufgrund von Datendienstupdate {lsinfo.GetForLog()}.");
                                bCheck = true;
                            }
                        }

                        if (bCheck)
                        {
                            //Bestellungen holen                            
                            using (ESAPDeliveryDetail n = new ESAPDeliveryDetail())
                            {
                                n.Url = _DelDetailServiceURL;
                                n.PreAuthenticate = true;
                                n.Credentials = new System.Net.NetworkCredential(_User, _Password);
                                ct_DeliveryDetailRequest_V1 u = new ct_DeliveryDetailRequest_V1();
                                u.CustomerId = _CustomerId;
                                u.DeliveryNumber = row.DeliveryNumber;
                                // Unlike GetPositionData, this request sets no PodCode or handling
                                // unit, so it covers the whole delivery.
                                ct_DeliveryDetailResponse_V3 s = n.DeliveryDetail_O(u);
                                foreach (ct_DeliveryDetailResponseRow row2 in s.Rows.Row)
                                {
                                    bool bIsSM = false;
                                    //Es werden ggf SM-Positionen angezeigt
                                    if (row2.Positions.Position != null)
                                    foreach (ct_DeliveryDetailResponsePosition pos2 in row2.Positions.Position)
                                    {
                                        // The loop stops at the first PZN the caller's test
                                        // accepts, so a single matching position is enough to mark
                                        // the row.
                                        if (TestPZNSM(pos2.CentralPharmaNumber))
                                        {
                                            bIsSM = true;
                                            break;
                                        }
                                    }

                                    // The existing record gets the SM flag and the current data
                                    // service version before the PDF search, so this result is
                                    // stored even if no PDF turns up. With several rows, the last
                                    // row's values are the ones that remain.
                                    if(lsinfo != null)
                                    {
                                        //Auch wenn ich keinen Schein hab, hab ich wenigstens herausgefunden, ob SM dabei sind oder nicht!
                                        lsinfo.HatSG = bIsSM;
                                        lsinfo.DDVers = dtSMDatendienst;
                                        DALieferscheinInfo.UpdLieferscheinInfo(cn, st, lsinfo);
                                    }

                                    bool bFoundSGScheinPDF = false;

                                    //Schauen, ob was Brauchbares in ArchivDokumenten dabei ist.
                                    if (row2.ArchiveDocuments.ArchiveDocument != null)
                                    {
                                        // Only archive documents of type SGSCHEIN_TYP are used.
                                        // Each one becomes its own record, keyed by delivery
                                        // number, document id and archive id, reusing a stored
                                        // record when one matches.
                                        foreach (ct_DeliveryDetailResponseArchiveDocument archDoc in row2.ArchiveDocuments.ArchiveDocument.Where(archiveDocument => archiveDocument.ArchiveObjectType == DALieferscheinInfo.SGSCHEIN_TYP))
                                        {
                                            DALieferscheinInfo sgs = DALieferscheinInfo.GetLieferscheinInfo(cn, st, row.DeliveryNumber, archDoc.ArchiveDocumentId, archDoc.ArchiveId).FirstOrDefault();
                                            if(sgs == null)
                                            {
                                                sgs = new DALieferscheinInfo();
                                            }
                                            sgs.DDVers = dtSMDatendienst;
                                            sgs.BelegNummer = row.DeliveryNumber;
                                            sgs.BelegDatum = row.DeliveryDate;
                                            sgs.ArchiveDocumentId = archDoc.ArchiveDocumentId;
                                            sgs.ArchiveDocumentTyp = archDoc.ArchiveDocumentType;
                                            sgs.ArchiveId = archDoc.ArchiveId;
                                            sgs.HatSG = bIsSM;
                                            sgs.HatSGSchein = true;
                                            bFoundSGScheinPDF = true;

                                            // The download fills sgs.PDFData, which must be set
                                            // before the MemoryStream below is built from it.
                                            GetSGScheinPDF(sgs);

                                            //Extrahiere die HUID
                                            using (MemoryStream doc = new MemoryStream(sgs.PDFData))
                                            {
                                                var objects = PdfExtractor.ExtractObjects(doc, false);
                                                foreach (PdfExtractor.PdfObject pdfObject in objects)
                                                {
                                                    string sValue = pdfObject.Value as string;
                                                    if (sValue != null && sValue.Length > 0)
                                                    {
                                                        // Example: text "... Handling Unit 00340123 Box"
                                                        // skips the label and one following character,
                                                        // leaving "00340123 Box", and takes everything up to
                                                        // the next space, giving "00340123". If no space
                                                        // follows the value, no HUID is set. The bounds
                                                        // check keeps the Substring start inside the string,
                                                        // and the first object that yields a value wins.
                                                        string sFind = "Handling Unit";
                                                        int iIndex = sValue.IndexOf(sFind);
                                                        if (iIndex != -1 && iIndex + sFind.Length + 1 <= sValue.Length)
                                                        {
                                                            string sRest = sValue.Substring(iIndex + sFind.Length + 1);
                                                            iIndex = sRest.IndexOf(' ');
                                                            if (iIndex != -1)
                                                            {
                                                                sgs.HUID = sRest.Substring(0, iIndex);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // A record number below 1 means the record has not
                                            // been stored yet, so it is inserted. Otherwise the
                                            // existing row is updated.
                                            if (sgs.LieferscheinInfoNr < 1)
                                            {
                                                DALieferscheinInfo.InsLieferscheinInfo(cn, st, sgs);
                                            }
                                            else
                                            {
                                                DALieferscheinInfo.UpdLieferscheinInfo(cn, st, sgs);
                                            }
                                            lsReturn.Add(sgs);
                                        }
                                    }
                                    // No PDF was found for this row. An existing record for the
                                    // same delivery is updated with the current flags; otherwise a
                                    // new record with no archive ids is inserted, so that later
                                    // runs see the delivery as known.
                                    if(bFoundSGScheinPDF == false)
                                    {
                                        //Das hier ist der Fall, wenn in SAP die Verarbeitung des Belege noch nicht bis zum Ende gelaufen ist, 
                                        //also der Beleg noch nicht komplett freigegeben war, als die erste SAP-Benachrichtigung reinkam.

                                        if(lsinfo != null && lsinfo.LieferscheinInfoNr > 0 && lsinfo.BelegNummer == row.DeliveryNumber)
                                        {
                                            lsinfo.DDVers = dtSMDatendienst;
                                            lsinfo.HatSG = bIsSM;
                                            lsinfo.HatSGSchein = bFoundSGScheinPDF;
                                            DALieferscheinInfo.UpdLieferscheinInfo(cn, st, lsinfo);

                                            if(bIsSM)
                                            {
                                                dlgLog("GetSGScheine", $"Für {lsinfo.GetForLog()} wurde (noch immer) kein SG-Schein-PDF gefunden.");
                                            }
                                        }
                                        else
                                        {
                                            DALieferscheinInfo sgs = new DALieferscheinInfo();
                                            sgs.BelegNummer = row.DeliveryNumber;
                                            sgs.BelegDatum = row.DeliveryDate;
                                            sgs.DDVers = dtSMDatendienst;
                                            sgs.HatSG = bIsSM;
                                            sgs.HatSGSchein = bFoundSGScheinPDF;
                                            DALieferscheinInfo.InsLieferscheinInfo(cn, st, sgs);

                                            if (bIsSM)
                                            {
                                                dlgLog("GetSGScheine", $"Für {sgs.GetForLog()} wurde (noch) kein SG-Schein-PDF gefunden.");
                                            }
                                            else
                                            {
                                                dlgLog("GetSGScheine", $"Für {sgs.GetForLog()} wurde kein SG-Schein-PDF, aber auch kein SM gefunden.");
                                            }
                                        }
                                    }
                                }
                            }//end using
                        }
                    }//en foreach
                }
            }
            return lsReturn;
        }

        /// <summary>
        /// Downloads one archive document by its document id and archive id, always asking for type
        /// SGSCHEIN_TYP, and stores the Base64-decoded bytes in PDFData. The decode throws on a
        /// null or invalid DocumentSource.
        /// </summary>
        public void GetSGScheinPDF(DALieferscheinInfo sgs)
        {
            using (ESAPDokDownload m = new ESAPDokDownload())
            {
                m.Url = _SAPDokDownloadURL;
                m.PreAuthenticate = true;
                m.Credentials = new System.Net.NetworkCredential(_User, _Password);
                ct_ArchiveDocDownloadRequest_V1 p = new ct_ArchiveDocDownloadRequest_V1();
                p.CustomerId = _CustomerId;
                p.ArchiveDocumentId = sgs.ArchiveDocumentId;
                p.ArchiveDocumentType = DALieferscheinInfo.SGSCHEIN_TYP;
                p.ArchiveId = sgs.ArchiveId;
                ct_ArchiveDocDownloadResponse_V1 q = m.ArchiveDocDownload_O(p);
                sgs.PDFData = Convert.FromBase64String(q.DocumentSource);
            }
        }

        /// <summary>
        /// A connection check that lists deliveries, fetches their details and downloads the
        /// matching documents for rows the caller's test flags, without storing anything. Any
        /// exception becomes (false, exception text). Otherwise success depends only on the list
        /// reply's status number.
        /// </summary>
        public Tuple<bool, string> Test(dlgTestPZN TestPZNSM)
        {
            try
            {
                using (ESAPDeliveryOverview l = new ESAPDeliveryOverview())
                {
                    l.Url = _DelListServiceURL;
                    l.PreAuthenticate = true;
                    l.Credentials = new System.Net.NetworkCredential(_User, _Password);
                    ct_DeliveryOverviewRequest_V1 o = new ct_DeliveryOverviewRequest_V1();
                    o.CustomerId = _CustomerId;

                    // The window runs from 65 days back up to yesterday, so a run on day D covers
                    // D-65 to D-1.
                    o.FromDate = DateTime.Today.AddDays(-65);
                    o.ToDate = DateTime.Today.AddDays(-1);

                    Stopwatch sw = Stopwatch.StartNew();
                    ct_DeliveryOverviewResponse_V1 r = l.DeliveryOverview_O(o);
                    sw.Stop();
                    DAL.Logging.WriteMessage("TestSAP", $"Antwort nach {sw.ElapsedMilliseconds.ToString()} ms.");
                    foreach (ct_DeliveryOverviewResponse_V1RowsRow row in r.Rows.Row)
                    {

                        using (ESAPDeliveryDetail n = new ESAPDeliveryDetail())
                        {
                            n.Url = _DelDetailServiceURL;
                            n.PreAuthenticate = true;
                            n.Credentials = new System.Net.NetworkCredential(_User, _Password);
                            ct_DeliveryDetailRequest_V1 u = new ct_DeliveryDetailRequest_V1();
                            u.CustomerId = _CustomerId;
                            u.DeliveryNumber = row.DeliveryNumber;
                            ct_DeliveryDetailResponse_V3 s = n.DeliveryDetail_O(u);
                            foreach (ct_DeliveryDetailResponseRow row2 in s.Rows.Row)
                            {
                                bool bIsSM = false;

                                if (row2.Positions.Position != null)
                                foreach (ct_DeliveryDetailResponsePosition pos2 in row2.Positions.Position)
                                {
                                    if (TestPZNSM(pos2.CentralPharmaNumber))
                                    {
                                        bIsSM = true;
                                        break;
                                    }
                                }

                                if (bIsSM == true)
                                {
                                    //UPZ um zu sehen, ob eine harte Exception fliegt (wahrscheinlich wegen wsdl-verweis auf die Produktion statt auf Test!)
                                    using (ESAPDokDownload m = new ESAPDokDownload())
                                    {
                                        m.Url = _SAPDokDownloadURL;
                                        m.PreAuthenticate = true;
                                        m.Credentials = new System.Net.NetworkCredential(_User, _Password);

                                        //Schauen ob was Brauchbares enthalten ist
                                        foreach (ct_DeliveryDetailResponseArchiveDocument archDoc in row2.ArchiveDocuments.ArchiveDocument.Where(archiveDocument => archiveDocument.ArchiveObjectType == "ZOD_001"))
                                        {
                                            ct_ArchiveDocDownloadRequest_V1 p = new ct_ArchiveDocDownloadRequest_V1();
                                            p.CustomerId = _CustomerId;
                                            p.ArchiveDocumentId = archDoc.ArchiveDocumentId;
                                            p.ArchiveDocumentType = archDoc.ArchiveDocumentType;
                                            p.ArchiveId = archDoc.ArchiveId;
                                            ct_ArchiveDocDownloadResponse_V1 q = m.ArchiveDocDownload_O(p);
                                            // The decoded bytes are discarded; the call only
                                            // proves that the content is valid Base64.
                                            Convert.FromBase64String(q.DocumentSource);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // No normalisation happens here, so only exactly "000" or "" count as success,
                    // and a missing Status counts as failure.
                    return new Tuple<bool, string>(r.Status != null && (r.Status.MessageNumber == "000" || r.Status.MessageNumber == ""), "");
                }
            }
            catch(Exception ex)
            {
                return new Tuple<bool, string>(false, ex.ToString());
            }
        }
    }

    /// <summary>
    /// The IN_ values are set by the caller before GetPositionData, which fills the OUT_ values.
    /// The same object is then passed to ConfPositionData and kept in the request history.
    /// </summary>
    public class SAPDeliveryData
    {
        public string IN_HERNAR { get; set; }
        public string IN_DeliveryNumber { get; set; }
        public string IN_WarehouseJobNumber { get; set; }
        public List<SAPDeliveryLineData> OUT_Data { get; set; }
        public string IN_DOKUMENT { get; set; }
        public string OUT_CustomerId { get; set; }
        public DateTime? OUT_DeliveryDate { get; set; }
        public string IN_BelegNummer_SGBuch { get; set; }
    }

    /// <summary>
    /// One delivery position. After GetPositionData, each instance stands for one PZN and carries
    /// the summed quantity.
    /// </summary>
    public class SAPDeliveryLineData
    {
        public int PosNr { get; set; }
        public decimal Menge { get; set; }
        public string PZN { get; set; }
        public string Bezeichnung { get; set; }
        public bool Done { get; set; }
        public string GetLine()
        {
            // Example: Menge 5, PZN "123" and Bezeichnung "X" give "5 x 123 X". A blank PZN is
            // replaced by the placeholder text. Menge is formatted with the current culture, so
            // 2.5 appears as "2,5" under a German culture.
            return Menge.ToString() + " x " + (String.IsNullOrWhiteSpace(PZN) ? "(keine PZN vom Großhändler übermittelt)" : PZN) + " " + Bezeichnung;
        }
    }
}

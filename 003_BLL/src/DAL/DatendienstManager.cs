/*
 * Moves master data between the local database and zipped XML exchange files, and merges imported
 * data back into the database. Export reads substances, suppliers and PZN-EAN pairs, writes them
 * as SM.xml into a zip with a salted hash on the root element, and then checks the written file by
 * running Import on it. Import and ImportGestohlen unzip a file, recompute the hash and parse the
 * content into a DatendienstImportResult. GetComparedSuchtmittelList and
 * GetComparedLieferantenList then tag each imported entry with a SyncStatus and SyncPartner
 * against the local data, and CreateSuchtmittelImpl and CreateLieferantImpl rely on those tags
 * when they write. The three static Reaktivierung lists are state that every caller of Export
 * shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using BLL.XPSOpt;
using BLL;
using System.Diagnostics;

namespace DAL
{
    public static class DatendienstManager
    {
        /// <summary>
        /// QUELLE_ values are stored in DatendienstInfo.Quelle; InsertGestohlen writes QUELLE_SVC.
        /// </summary>
        public const int QUELLE_DIALOG = 1;
        public const int QUELLE_UI = 2;
        public const int QUELLE_SVC = 3;

        /// <summary>
        /// TYP_ values are stored in DatendienstInfo.Typ; InsertGestohlen writes TYP_XML_GEST.
        /// </summary>
        public const int TYP_PZN = 2;
        public const int TYP_XML_LIEF = 3;
        public const int TYP_XML_SM = 4;
        public const int TYP_XML_GEST = 5;

        /// <summary>
        /// Outcome of Export. On success Result holds the summary text; on failure ExceptionOccured
        /// is set and Exception holds the full exception text. The two are filled on separate
        /// paths.
        /// </summary>
        public class DatendienstResult
        {
            public string Exception
            {
                get;
                set;
            }

            public bool ExceptionOccured
            {
                get;
                set;
            }

            public string Result
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Shared result of Import and ImportGestohlen. On success Import fills lstSM, lstLief,
        /// lstPZNEAN and PZNHash, and ImportGestohlen fills only lstGestohlen. On any failure those
        /// lists stay null, so callers must check ExceptionOccured before reading them.
        /// </summary>
        public class DatendienstImportResult
        {
            public List<DDSuchtmittel> lstSM
            {
                get;
                set;
            }
            public string Exception
            {
                get;
                set;
            }

            public bool ExceptionOccured
            {
                get;
                set;
            }
            /// <summary>
            /// Set as soon as the expected XML entry is found in the zip. True together with
            /// ExceptionOccured means the archive was recognised but its content failed. The early
            /// return for an unknown version builds a fresh result, so it is false there.
            /// </summary>
            public bool FileTypeOk
            {
                get;
                set;
            }
            public string Result
            {
                get;
                set;
            }
            /// <summary>
            /// Root Datum attribute exactly as read. Import also uses this text as the hash salt,
            /// so it must stay identical to what Export wrote.
            /// </summary>
            public string DateiDatum
            {
                get;
                set;
            }
            public string DateiVersion
            {
                get;
                set;
            }
            /// <summary>
            /// Parsed with DateTime.Parse under the current culture. InsertGestohlen stores it in
            /// DatendienstInfo.Datum and passes it to the AIT2 connection.
            /// </summary>
            public DateTime DateiDatum_Date
            {
                get;
                set;
            }
            public List<DDLieferant> lstLief
            {
                get;
                set;
            }
            public List<DPZNEAN> lstPZNEAN
            {
                get;
                set;
            }
            public List<DDGestohlen> lstGestohlen
            {
                get;
                set;
            }

            /// <summary>
            /// Hash of lstPZNEAN that does not depend on list order, built by BuildPZNHash. Only a
            /// successful Import sets it.
            /// </summary>
            public string PZNHash
            {
                get;
                set;
            }
            public bool PZNHashDifferent
            {
                get; 
                set;
            }
        }

        /// <summary>
        /// Name of the entry inside the zip. Export writes it, and Import looks it up with an
        /// exact, case-sensitive string comparison, so an archive that holds it under any other
        /// name is reported as damaged.
        /// </summary>
        public static string DATENDIENST_XML = "SM.xml";
        /// <summary>
        /// Entry name that ImportGestohlen looks up in the same exact way.
        /// </summary>
        public static string DATENDIENST_GESTOHLEN_XML = "Gestohlen.xml";

        /// <summary>
        /// Writes the exchange zip to FilePath, replacing any existing file (FileMode.Create), and
        /// then imports that file again. The returned result reports success only if the re-import
        /// parsed.
        /// </summary>
        public static DatendienstResult Export(TORVANOREntities en, string FilePath)
        {
            var lstSM = GetSuchtmittelListe(en);
            // Only entries linked to the exchange (a DatendienstGuid) and not under local
            // maintenance (DD_Eigenpflege) are exported. Locally created or locally maintained
            // records stay out of the file.
            lstSM.RemoveAll(n => (n.DatendienstGuid == null));
            lstSM.RemoveAll(n => (n.DD_Eigenpflege == true));
            foreach (var ddsm in lstSM)
            {
                // Child rows are filtered on DatendienstGuid only. The Eigenpflege filter applies
                // to the parent substance alone.
                ddsm.StaerkenListe.RemoveAll(n => (n.DatendienstGuid == null));
                ddsm.SubstanzUmrechnungListe.RemoveAll(n => (n.DatendienstGuid == null));

                // An EF_Id found in a static Reaktivierung list flags the matching exported entry.
                // For example, EF_Id 42 in lstReaktivierungSuchtmittel sets Reaktivierung on
                // substance 42; ids that are not listed leave the flag as FromEntity set it.
                if (lstReaktivierungSuchtmittel.Contains(ddsm.EF_Id))
                    ddsm.Reaktivierung = true;

                foreach (var ddss in ddsm.StaerkenListe)
                {
                    if (lstReaktivierungStaerkeStueck.Contains(ddss.EF_Id))
                        ddss.Reaktivierung = true;
                }

                foreach (var ddsu in ddsm.SubstanzUmrechnungListe)
                {
                    if (lstReaktivierungSubstanzUmrechnung.Contains(ddsu.EF_Id))
                        ddsu.Reaktivierung = true;
                }
            }
            // Passing true includes deactivated suppliers, so they are exported like active ones.
            // The same two filters as for substances then apply.
            var lstLief = GetLieferantenListe(en, true);
            lstLief.RemoveAll(n => (n.DatendienstGuid == null));
            lstLief.RemoveAll(n => (n.DD_Eigenpflege == true));

            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xmlDoc.CreateElement("Stammdaten");
            // The root has not been appended yet, so DocumentElement is null here. InsertBefore
            // with a null reference node appends, which places the declaration in the empty
            // document ahead of the root added below.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);

            // This timestamp text is used twice, as the Datum attribute and as the hash salt, so
            // Import can recompute the hash from the attribute alone.
            string sDatei = DALExtension.ToDateTimeString(DateTime.Now);

            root.SetAttribute("Datum", sDatei);
            // The version written here must be one that Import accepts, and it must match the
            // version constant passed to ToXML below.
            root.SetAttribute("Dateiversion", "1.02");
            xmlDoc.AppendChild(root);

            // BTM-Gesetz-Anlage
            foreach (var ddsm in lstSM)
            {
                // Elements are written in blocks: all Suchtmittel, then Lieferant, then PZNEAN.
                // Import finds each kind by tag name, so reading does not depend on this order.
                xmlDoc.DocumentElement.AppendChild(ddsm.ToXML(xmlDoc, DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02));
            }

            // Lieferanten
            foreach (var ddlief in lstLief)
            {
                xmlDoc.DocumentElement.AppendChild(ddlief.ToXML(xmlDoc));
            }

            // PZN-EAN-Zuordnung
            var lstPZNEAN = GetPZNEANListe();
            // The PZN-EAN pairs come from the database view through ViewAccess, not from the
            // entity context.
            foreach (var pznean in lstPZNEAN)
            {
                XmlElement elmPZNEAN = xmlDoc.CreateElement("PZNEAN");
                elmPZNEAN.SetAttribute("PZN", pznean.PZN);
                elmPZNEAN.SetAttribute("EAN", pznean.EAN);
                xmlDoc.DocumentElement.AppendChild(elmPZNEAN);
            }

            // The hash is computed before the Hash attribute exists. Import removes Hash and
            // serialises with the same GetXmlText, so both sides hash the same text. Any attribute
            // or element added after this line would be missing from the hashed text and make
            // verification fail.
            string sXML = GetXmlText(xmlDoc);
            string sHash = PermissionManager.GeneratePasswordHash(sXML, sDatei);
            root.SetAttribute("Hash", sHash);

            DatendienstResult result = new DatendienstResult();

            // Save leaves the stream position at the end, so the stream is rewound before the zip
            // entry is taken from it.
            using (var str = new MemoryStream())
            {
                xmlDoc.Save(str);
                str.Seek(0, SeekOrigin.Begin);
                using (FileStream fs = new FileStream(FilePath, FileMode.Create))
                {
                    ZipManager zm = new ZipManager(fs);
                    zm.AddFileFromStream(DATENDIENST_XML, "", str);
                    // Closing ZipManager and then the FileStream finishes the archive on disk.
                    // This must happen before Import below reopens the same path.
                    zm.Close();
                    fs.Close();
                }
            }
            try
            {
                // Verification is a real round trip through Import. A failed Import returns with
                // lstSM null, so the Count access throws and ends in the catch below with that
                // exception's text.
                var di = Import(FilePath);
                // Example: with 120 substances, 15 suppliers and 900 pairs, the text begins "120
                // Suchtmittel, 15 Lieferanten und 900 PZN-EAN-Zuordnungen" and ends with the Datum
                // string used as salt.
                result.Result = di.lstSM.Count.ToString() + " Suchtmittel, " + di.lstLief.Count.ToString() + " Lieferanten und " + di.lstPZNEAN.Count.ToString() + " PZN-EAN-Zuordnungen erfolgreich exportiert. Datei verifiziert!\r\nDatendienst-Dateiversion: 1.02\r\nDateidatum: " + sDatei;
            }
            catch (Exception ex)
            {
                result.ExceptionOccured = true;
                result.Exception = ex.ToString();
            }


            return result;
        }



        /// <summary>
        /// Converts every stored substance, with its strengths and conversions, into DDSuchtmittel
        /// objects built from the current database state, and then attaches stock figures to each
        /// one.
        /// </summary>
        public static List<DDSuchtmittel> GetSuchtmittelListe(TORVANOREntities en)
        {
            List<DDSuchtmittel> lst = new List<DDSuchtmittel>();
            // The lock serialises this block with any other code that also locks on the same
            // context.
            lock (en)
            {
                List<Suchtmittel> lstSuchtmittel = new List<Suchtmittel>();
                // StoreWins replaces cached values with the database values. Unsaved edits held in
                // en are overwritten, so the list reflects what is stored.
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.Suchtmittel);
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.StaerkeStueck);
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.SubstanzUmrechnung);
                lstSuchtmittel.AddRange(en.Suchtmittel.ToList());
                foreach (var sm in lstSuchtmittel.ToList())
                {
                    // Each substance's own child collections are refreshed as well, so FromEntity
                    // sees current strengths and conversions.
                    en.Refresh(System.Data.Objects.RefreshMode.StoreWins, sm.StaerkeStueck);
                    en.Refresh(System.Data.Objects.RefreshMode.StoreWins, sm.SubstanzUmrechnung);
                    DDSuchtmittel ddsm = new DDSuchtmittel();
                    ddsm.FromEntity(sm);
                    lst.Add(ddsm);
                }
            }

            // Stock is read through ViewAccess outside the lock and independently of en.
            // GetComparedSuchtmittelList uses the same arguments, so local and imported entries
            // carry figures from the same query.
            var lstVWLagerstand = ViewAccess.GetLagerstand(DateTime.Now, -1, -2, true);
            foreach (var ddsm in lst)
            {
                ddsm.SetLagerstand(lstVWLagerstand);
            }

            return lst;
        }

        /// <summary>
        /// Returns every supplier when bIncludeDeaktivierte is true; otherwise only those without
        /// istDeaktiviert. Export and the comparison both pass true.
        /// </summary>
        public static List<DDLieferant> GetLieferantenListe(TORVANOREntities en, bool bIncludeDeaktivierte)
        {
            List<DDLieferant> lst = new List<DDLieferant>();
            List<Lieferant> lstLieferanten = new List<Lieferant>();

            lock (en)
            {
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.Lieferant);
                lstLieferanten.AddRange(en.Lieferant.ToList());
                foreach (var lief in lstLieferanten.ToList())
                {
                    if (!lief.istDeaktiviert || bIncludeDeaktivierte)
                    {
                        DDLieferant ddlief = new DDLieferant();
                        ddlief.FromEntity(lief);
                        lst.Add(ddlief);
                    }
                }
            }

            return lst;
        }

        public static List<DPZNEAN> GetPZNEANListe()
        {
            return ViewAccess.GetPZNStrichcode();
        }

        /// <summary>
        /// Serialises through an XmlWriter with default settings. Export and both imports hash
        /// exactly this text, so changing the writer setup here changes every hash and makes files
        /// written earlier fail verification.
        /// </summary>
        private static string GetXmlText(XmlDocument xmlDoc)
        {
            string strText = "";
            using (var stringWriter = new StringWriter())
            using (var xmlTextWriter = XmlWriter.Create(stringWriter))
            {
                xmlDoc.WriteTo(xmlTextWriter);
                // Flush moves buffered writer output into the StringWriter before its text is
                // read.
                xmlTextWriter.Flush();
                strText = stringWriter.GetStringBuilder().ToString();
            }
            return strText;
        }

        /// <summary>
        /// Extension method: true gives "Ja" and false gives "Nein". It is the inverse of ToBool.
        /// </summary>
        public static string ToJaNein(this bool bIn)
        {
            
            if (bIn)
                return "Ja";
            else
                return "Nein";
        }

        /// <summary>
        /// Only the exact text "Ja" gives true. "ja", "JA", an empty string and null all give
        /// false, so ToBool(ToJaNein(b)) returns b, but other spellings do not round-trip.
        /// </summary>
        public static bool ToBool(this string sIn)
        {
            if (sIn == "Ja")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads SM.xml from the zip at FilePath, checks the salted hash and parses substances,
        /// suppliers and PZN-EAN pairs. Problems with the file come back as a result with
        /// ExceptionOccured set rather than as an exception.
        /// </summary>
        public static DatendienstImportResult Import(string FilePath)
        {
            DatendienstImportResult dir = new DatendienstImportResult();
            var lstDDSM = new List<DDSuchtmittel>();
            var lstLief = new List<DDLieferant>();
            var lstPZNEAN = new List<DPZNEAN>();

            try
            {
                using (var fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    var ziman = new ZipInManager(fs);
                    // GetFilesFromFolder("", null) lists the entries at the archive root. Only the
                    // entry named DATENDIENST_XML is read, and any other entries are ignored.
                    var dirXMLSM = ziman.GetFilesFromFolder("", null).FirstOrDefault(n => (n.FileName == DATENDIENST_XML));
                    if (dirXMLSM == null)
                    {
                        dir.ExceptionOccured = true;
                        dir.Exception = "Die Datei ist beschädigt!";
                        dir.Result = "Fehler";

                        return dir;
                    }

                    dir.FileTypeOk = true;
                    using (var str = new MemoryStream(dirXMLSM.Content))
                    {
                        str.Seek(0, System.IO.SeekOrigin.Begin);
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(str);

                        var root = xmlDoc.DocumentElement;
                        var sHash = root.Attributes["Hash"].Value;
                        // Hash is removed so the re-serialised text matches what Export hashed.
                        // Datum stays, because Export hashed with it present.
                        root.RemoveAttribute("Hash");
                        string sDatum = root.Attributes["Datum"].Value;
                        dir.DateiDatum = sDatum;
                        // An unparsable date throws and ends in the catch as "Die Datei ist
                        // ungültig!".
                        dir.DateiDatum_Date = DateTime.Parse(sDatum);
                        string sDateiversion = root.Attributes["Dateiversion"].Value;
                        dir.DateiVersion = sDateiversion;

                        // Fixwerte maps the version text to a number that is passed to
                        // DDSuchtmittel.FromXML; -1 means the text is unknown.
                        int iDatendienstversion = DraleRia.Fixwerte.GetDatendienstversion(sDateiversion);

                        // This returns a new result object, so DateiDatum, DateiVersion and
                        // FileTypeOk set above are not part of it.
                        if (iDatendienstversion == -1)
                            return new DatendienstImportResult() { ExceptionOccured = true, Exception = "Unbekannte Dateiversion!" };

                        // Version 1.0, 1.01 und 1.02

                        if (sDateiversion == "1.0" || sDateiversion == "1.01" || sDateiversion == "1.02")
                        {
                            // The Datum text is the salt, so editing any element or attribute,
                            // including Datum itself, makes the recomputed hash differ and the
                            // file is reported as damaged.
                            string sUnhashedXML = GetXmlText(xmlDoc);
                            string sComputedHash = PermissionManager.GeneratePasswordHash(sUnhashedXML, sDatum);
                            if (sComputedHash == sHash)
                            {
                                // Suchtmittel einlesen

                                foreach (XmlNode nd in xmlDoc.GetElementsByTagName("Suchtmittel"))
                                {
                                    var ddsm = new DDSuchtmittel();
                                    // The numeric version lets FromXML read the element layout of
                                    // older file versions.
                                    ddsm.FromXML(nd, iDatendienstversion);
                                    lstDDSM.Add(ddsm);
                                }

                                // Lieferanten einlesen 

                                foreach (XmlNode nd in xmlDoc.GetElementsByTagName("Lieferant"))
                                {
                                    var lief = new DDLieferant();
                                    lief.FromXML(nd);
                                    lstLief.Add(lief);
                                }

                                // PZN-EAN einlesen

                                foreach (XmlNode nd in xmlDoc.GetElementsByTagName("PZNEAN"))
                                {
                                    DPZNEAN pznean = new DPZNEAN();
                                    // A PZNEAN element without an EAN or PZN attribute throws,
                                    // which fails the whole import as invalid.
                                    pznean.EAN = nd.Attributes["EAN"].Value;
                                    pznean.PZN = nd.Attributes["PZN"].Value;
                                    lstPZNEAN.Add(pznean);
                                }

                                dir.Result = "OK";
                                dir.lstSM = lstDDSM;
                                dir.lstLief = lstLief;
                                dir.lstPZNEAN = lstPZNEAN;
                                dir.PZNHash = BuildPZNHash(lstPZNEAN);
                            } 
                            else
                            {
                                dir.ExceptionOccured = true;
                                dir.Exception = "Die Datei ist beschädigt!";
                                dir.Result = "Fehler";
                            }
                        }
                        else
                        {
                            // Reached by a version that Fixwerte knows but that is not one of the
                            // three handled here. The message names 1.02 as the expected version.
                            dir.ExceptionOccured = true;
                            dir.Exception = "Unbekannte Dateiversion " + sDateiversion + ", erwartet: 1.02";
                            dir.Result = "Fehler";
                        }
                    }
                }
            }
            catch(Exception)
            {
                // Catches a damaged zip, malformed XML, missing root attributes and unparsable
                // dates alike, all reported with one message. The exception itself is not kept.
                dir.ExceptionOccured = true;
                dir.Exception = "Die Datei ist ungültig!";
                dir.Result = "Fehler";
            }

            return dir;
        }

        /// <summary>
        /// Same flow as Import for Gestohlen.xml, with three differences: Datum is removed before
        /// hashing, the salt is fixed, and only version "1.0" is read. Each Range element becomes a
        /// From/To pair.
        /// </summary>
        public static DatendienstImportResult ImportGestohlen(string FilePath)
        {
            DatendienstImportResult dir = new DatendienstImportResult();

            var lstGestohlen = new List<DDGestohlen>();

            try
            {
                using (var fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    var ziman = new ZipInManager(fs);
                    var dirXMLGestohlen = ziman.GetFilesFromFolder("", null).FirstOrDefault(n => (n.FileName == DATENDIENST_GESTOHLEN_XML));
                    if (dirXMLGestohlen == null)
                    {
                        dir.ExceptionOccured = true;
                        dir.Exception = "Die Datei ist beschädigt!";
                        dir.Result = "Fehler";

                        return dir;
                    }


                    dir.FileTypeOk = true;
                    using (var str = new MemoryStream(dirXMLGestohlen.Content))
                    {
                        str.Seek(0, System.IO.SeekOrigin.Begin);
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(str);
                        
                        var root = xmlDoc.DocumentElement;
                        var sHash = root.Attributes["Hash"].Value;
                        root.RemoveAttribute("Hash");
                        string sDatum = root.Attributes["Datum"].Value;
                        // Unlike Import, Datum is removed as well, so the hashed text contains
                        // neither Hash nor Datum. The date is still kept in the result.
                        root.RemoveAttribute("Datum");
                        dir.DateiDatum = sDatum;
                        dir.DateiDatum_Date = DateTime.Parse(sDatum);
                        string sDateiversion = root.Attributes["Dateiversion"].Value;
                        dir.DateiVersion = sDateiversion;

                        // Gestohlen files have their own version table in Fixwerte.
                        int iDatendienstversion = DraleRia.Fixwerte.GetDatendienstversionGestohlen(sDateiversion);

                        if (iDatendienstversion == -1)
                            return new DatendienstImportResult() { ExceptionOccured = true, Exception = "Unbekannte Dateiversion!" };

                        // Version 1.0

                        if (sDateiversion == "1.0")
                        {
                            string sUnhashedXML = GetXmlText(xmlDoc);
                            // The fixed salt "noSalt" replaces the date salt, which matches the
                            // removal of Datum above.
                            string sComputedHash = PermissionManager.GeneratePasswordHash(sUnhashedXML, "noSalt");
                            if (sComputedHash == sHash)
                            {
                                // The original bytes are parsed again from the rewound stream,
                                // giving a document without the attribute removals. The Range
                                // elements read below are the same in either document.
                                str.Seek(0, System.IO.SeekOrigin.Begin);
                                XmlDocument xmlDoc2 = new XmlDocument();
                                xmlDoc2.Load(str);

                                // Gestohlen einlesen

                                foreach (XmlNode nd in xmlDoc2.GetElementsByTagName("Range"))
                                {
                                    string sFrom = nd.Attributes["From"].Value;
                                    string sTo = nd.Attributes["To"].Value;

                                    DDGestohlen ddg = new DDGestohlen();
                                    // long.Parse throws on text that is not a number or is out of
                                    // range. For example, "12a" raises a FormatException and the
                                    // whole import ends as "ungültig".
                                    ddg.From = long.Parse(sFrom);
                                    ddg.To = long.Parse(sTo);

                                    lstGestohlen.Add(ddg);
                                }

                                dir.Result = "OK";
                                dir.lstGestohlen = lstGestohlen;
                            }
                            else
                            {
                                dir.ExceptionOccured = true;
                                dir.Exception = "Die Datei ist beschädigt!";
                                dir.Result = "Fehler";
                            }
                        }
                        else
                        {
                            dir.ExceptionOccured = true;
                            dir.Exception = "Unbekannte Dateiversion " + sDateiversion + ", erwartet: 1.0";
                            dir.Result = "Fehler";
                        }
                    }
                }
            }
            catch (Exception)
            {
                dir.ExceptionOccured = true;
                dir.Exception = "Die Datei ist ungültig!";
                dir.Result = "Fehler";
            }

            return dir;
        }

        /// <summary>
        /// Baut Hash zur Detektion der Datendienst-PZN-Liste
        /// </summary>
        /// <param name="lstPZNEAN"></param>
        public static string BuildPZNHash(List<DPZNEAN> lstPZNEAN)
        {
            // Sorting makes the hash independent of the order in the file. The sort is by string,
            // so PZN "10" comes before "9"; pairs with equal PZNs are ordered by EAN.
            var lstSorted = lstPZNEAN.OrderBy(n => n.PZN).ThenBy(n => n.EAN).ToList();
            StringBuilder sb = new StringBuilder();

            foreach (var pzn in lstSorted)
            {
                // Example: the pairs (PZN "9", EAN "b") and (PZN "10", EAN "a") give the lines
                // "10--a" then "9--b", each ended by Environment.NewLine.
                sb.AppendLine(pzn.PZN + "--" + pzn.EAN);
            }

            // The same hash function as the file check, with a fixed salt, so equal sets of pairs
            // give equal hashes whatever their order.
            return BLL.PermissionManager.GeneratePasswordHash(sb.ToString(), "noSalt"); 
        }

        /// <summary>
        /// Reads a semicolon-separated PZN;EAN file, checks every line, and replaces the stored
        /// table only if all lines pass. Returns "OK" or German error text and does not throw.
        /// </summary>
        public static string ImportPZN_Strichcode(string FilePath)
        {
            try
            {
                List<DPZNEAN> lstRes = new List<DPZNEAN>();
                using (StreamReader sr = new StreamReader(FilePath))
                {
                    var sHeader = sr.ReadLine();
                    // Header verwerfen
                    int iZeile = 1;

                    while (!sr.EndOfStream)
                    {
                        iZeile++;
                        String line = sr.ReadLine();
                        // A line without ";", including an empty line, stops the import with "Kein
                        // Trennzeichen" for that line.
                        if (line.Contains(";"))
                        {
                            // RemoveEmptyEntries drops empty fields. "1234567;;4012345678901"
                            // still gives two parts, while "1234567;" gives one part and is
                            // reported as the wrong number of columns.
                            var arrBestandteile = line.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                            if (arrBestandteile.Length == 2)
                            {
                                // Only lengths are checked, not digits. For example,
                                // "12345678;4012345678901" fails as too long a PZN, and a
                                // 12-character EAN fails as not 13.
                                if (arrBestandteile[0].Length > 7) //PZNs > 7 stellig?
                                    return "Zeile " + iZeile.ToString() + ": PZN zu lange!";
                                if (arrBestandteile[0].Length == 0) //PZNs < 1 stellig?
                                    return "Zeile " + iZeile.ToString() + ": PZN zu kurz!";
                                if (arrBestandteile[1].Length != 13) //EAN <> 13 stellig?
                                    return "Zeile " + iZeile.ToString() + ": EAN-Länge <> 13!";

                                // Nothing is written while lines are still being checked; valid
                                // pairs are only collected.
                                lstRes.Add(new DPZNEAN(arrBestandteile[0], arrBestandteile[1]));
                            }
                            else
                                return "Zeile " + iZeile.ToString() + ": Unerwartete Spaltenanzahl";
                        }
                        else
                            return "Zeile " + iZeile.ToString() + ": Kein Trennzeichen";
                    }
                }

                // Reached only when every line passed. Database errors from the replacement also
                // end in the catch below.
                ClearAndInsertPZNEAN(lstRes);
            }
            catch (Exception ex)
            {
                // The full exception text is appended after a blank line.
                return "Fehler beim Lesen der PZN-Strichcode-Liste!" + "\r\n\r\n" + ex.ToString();
            }

            return "OK";
        }

        /// <summary>
        /// Clearing and all inserts share one transaction. If any insert throws, Commit is not
        /// reached and disposing the uncommitted SqlTransaction rolls it back, so the old rows
        /// remain. An empty list commits an empty table.
        /// </summary>
        public static void ClearAndInsertPZNEAN(List<DPZNEAN> lstRes)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (var trans = conn.BeginTransaction())
                {
                    SPAccess.ClearPZNStrichcode(conn,trans);
                    for (int i=0; i < lstRes.Count; i++)
                    {
                        SPAccess.InsertPZNStrichcode(conn,trans, lstRes[i].PZN, lstRes[i].EAN);
                    }
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Static lists of EF_Id values that Export reads to set Reaktivierung flags. Their
        /// contents persist across calls and are shared by all callers, and List&lt;T&gt; provides
        /// no synchronisation.
        /// </summary>
        public static List<int> lstReaktivierungSuchtmittel = new List<int>();
        public static List<int> lstReaktivierungStaerkeStueck = new List<int>();
        public static List<int> lstReaktivierungSubstanzUmrechnung = new List<int>();

        /// <summary>
        /// Tags each imported substance, and its children, with a SyncStatus against the local
        /// database and links the local counterpart as SyncPartner. It changes dir.lstSM in place
        /// and returns that same list, so it needs a successful Import.
        /// </summary>
        public static List<DDSuchtmittel> GetComparedSuchtmittelList(DatendienstImportResult dir)
        {
            List<DDSuchtmittel> lstLocal = null;
            // A short-lived context of its own is used, so the refresh inside GetSuchtmittelListe
            // does not touch contexts held by callers.
            using (var en = DT.GetNewEntities())
            {
                lstLocal = DatendienstManager.GetSuchtmittelListe(en);
            }

            List<DDSuchtmittel> lstDatendienst = dir.lstSM;
            // Imported entries get stock figures from the same view query as the local list.
            var lstVWLagerstand = ViewAccess.GetLagerstand(DateTime.Now, -1, -2, true);
            
            foreach (var ddsm in lstDatendienst)
            {
                ddsm.SetLagerstand(lstVWLagerstand);
            }

            for (int i = 0; i < lstDatendienst.Count; i++)
            {
                DDSuchtmittel ddsmVorlage = lstDatendienst[i];

                // Matching is by id only. No match means new, exactly one means a partner was
                // found, and more than one triggers Debug.Assert; in release builds that entry
                // keeps whatever status it already had.
                var arrIdent = lstLocal.Where(n => (n.EqualsToById(ddsmVorlage))).ToArray();
                if (arrIdent.Length == 0)
                {                    
                    // A new parent has nothing to match its children against, so all of them are
                    // new too. The aggregate child statuses are not set in this branch.
                    ddsmVorlage.SyncStatus = SyncState.Neu;                                        
                    foreach (var ddsu in ddsmVorlage.SubstanzUmrechnungListe)
                    {
                        ddsu.SyncStatus = SyncState.Neu;
                    }
                    
                    foreach (var ddss in ddsmVorlage.StaerkenListe)
                    {
                        ddss.SyncStatus = SyncState.Neu;                      
                    }
                }
                else if (arrIdent.Length == 1)
                {
                    // shallow prüfen ob identisch
                    bool bEquals = arrIdent[0].EqualsTo(ddsmVorlage); 
                    // The parent's status reflects only its own fields. Child differences go into
                    // the separate aggregate statuses below, so a parent can be Ident while its
                    // children are Geandert.
                    ddsmVorlage.SyncPartner = arrIdent[0];
                    if (bEquals)
                    {
                        ddsmVorlage.SyncStatus = SyncState.Ident;
                    }
                    else
                    {
                        ddsmVorlage.SyncStatus = SyncState.Geandert;
                    }
                    
                    foreach (var ddsu in ddsmVorlage.SubstanzUmrechnungListe)
                    {
                        // Children are matched by id first and by PZN as a fallback. A child with
                        // an unknown id but a known PZN is paired rather than treated as new. With
                        // more than one candidate, neither branch below runs and the child's
                        // status is left as it was.
                        var arrUmrIdent = arrIdent[0].SubstanzUmrechnungListe.Where(n => (n.EqualsToById(ddsu))).ToArray();
                        if (arrUmrIdent.Length == 0)
                        {
                            arrUmrIdent = arrIdent[0].SubstanzUmrechnungListe.Where(n => (n.EqualsToByPZN(ddsu))).ToArray();
                        }
                        
                        if (arrUmrIdent.Length == 0)
                        {
                            ddsu.SyncStatus = SyncState.Neu;                            
                        }
                        else if (arrUmrIdent.Length == 1)
                        {
                            ddsu.SyncPartner = arrUmrIdent[0];
                            // shallow prüfen ob identisch
                            bool bEqualsUmr = arrUmrIdent[0].EqualsTo(ddsu);
                            if (bEqualsUmr)
                            {
                                ddsu.SyncStatus = SyncState.Ident;
                            }
                            else
                            {
                                ddsu.SyncStatus = SyncState.Geandert;
                            }
                        }
                    }

                    // Any new or changed conversion makes the aggregate Geandert. For example,
                    // Ident, Ident, Neu gives Geandert, and an empty list gives Ident.
                    ddsmVorlage.SyncStatusSubstanzUmrechnungen =
                            ddsmVorlage.SubstanzUmrechnungListe.Any(n => (n.SyncStatus == SyncState.Geandert || n.SyncStatus == SyncState.Neu)) ? SyncState.Geandert : SyncState.Ident;


                    foreach (var ddss in ddsmVorlage.StaerkenListe)
                    {
                        var arrStaerkIdent = arrIdent[0].StaerkenListe.Where(n => (n.EqualsToById(ddss))).ToArray();
                        if (arrStaerkIdent.Length == 0)
                        {
                            arrStaerkIdent = arrIdent[0].StaerkenListe.Where(n => (n.EqualsToByPZN(ddss))).ToArray();
                        }

                        if (arrStaerkIdent.Length == 0)
                        {
                            ddss.SyncStatus = SyncState.Neu;
                        }
                        else if (arrStaerkIdent.Length == 1)
                        {
                            ddss.SyncPartner = arrStaerkIdent[0];
                            // shallow prüfen ob identisch
                            bool bEqualsStaerk = arrStaerkIdent[0].EqualsTo(ddss);
                            if (bEqualsStaerk)
                            {
                                ddss.SyncStatus = SyncState.Ident;
                            }
                            else
                            {
                                ddss.SyncStatus = SyncState.Geandert;
                            }
                        }
                    }

                    // Same aggregation for strengths; CreateSuchtmittelImpl skips the strength
                    // block entirely when this is Ident.
                    ddsmVorlage.SyncStatusStaerkeStueck =
                            ddsmVorlage.StaerkenListe.Any(n => (n.SyncStatus == SyncState.Geandert || n.SyncStatus == SyncState.Neu)) ? SyncState.Geandert : SyncState.Ident;
                }
                else
                {
                    Debug.Assert(false);
                }
            }
            return lstDatendienst; 
        }

        /// <summary>
        /// Same id-based tagging for suppliers, with no PZN fallback and no child lists. It also
        /// changes and returns dir.lstLief in place.
        /// </summary>
        public static List<DDLieferant> GetComparedLieferantenList(DatendienstImportResult dir)
        {
            List<DDLieferant> lstLokaleLiefListe = null;
            using (var en = DT.GetNewEntities())
            {
                lstLokaleLiefListe = DatendienstManager.GetLieferantenListe(en, true);
            }

            List<DDLieferant> lstDatendienstLiefListe = dir.lstLief;

            for (int i = 0; i < lstDatendienstLiefListe.Count; i++)
            {
                DDLieferant ddLiefVorlage = lstDatendienstLiefListe[i];

                var arrIdent = lstLokaleLiefListe.Where(n => (n.EqualsToById(ddLiefVorlage))).ToArray();
                if (arrIdent.Length == 0)
                {
                    ddLiefVorlage.SyncStatus = SyncState.Neu;
                }
                else if (arrIdent.Length == 1)
                {
                    // shallow prüfen ob identisch
                    bool bEquals = arrIdent[0].EqualsTo(ddLiefVorlage);
                    ddLiefVorlage.SyncPartner = arrIdent[0];
                    if (bEquals)
                    {
                        ddLiefVorlage.SyncStatus = SyncState.Ident;
                    }
                    else
                    {
                        ddLiefVorlage.SyncStatus = SyncState.Geandert;
                    }
                }
            }

            return lstDatendienstLiefListe;
        }

        /// <summary>
        /// Callbacks through which the Create methods report status text, progress and log entries
        /// without depending on any UI.
        /// </summary>
        public delegate void dlgReportStatus(string text);
        public delegate void dlgReportProgress(int p);
        public delegate void dlgLogStatus(TORVANOREntities en);
        public delegate void dlgLogStatusWithNewContext();
        public delegate void dlgLogClearStatus();
        

        
        /// <summary>
        /// Writes each supplier in its own transaction. With bLogOnly set, every step including
        /// LogStatus runs but nothing is saved. AllSuccessful is only ever set to false here, so
        /// the caller must initialise it to true.
        /// </summary>
        public static void CreateLieferantImpl(bool bLogOnly, ref bool AllSuccessful, dlgReportStatus ReportStatus, dlgReportProgress ReportProgress, dlgReportProgress ReportProgressMax, dlgLogStatus LogStatus, dlgLogStatusWithNewContext LogStatusWithNewContext, dlgLogClearStatus ClearStatus, List<DDLieferant> lstToDoCreateLieferant)
        {
            ReportProgressMax(lstToDoCreateLieferant.Count);
            List<DDLieferant> lstRemove = new List<DDLieferant>();
            // Suppliers handled in one pass are collected in lstRemove and removed at the start of
            // the next pass, because the foreach cannot change the list it is iterating. After a
            // full pass the list becomes empty and the loop ends.
            while (lstToDoCreateLieferant.Count > 0)
            {
                lstRemove.ForEach(n => lstToDoCreateLieferant.Remove(n));
                lstRemove.Clear();
                ReportStatus("Öffne Datenbankverbindung ...");
                using (var en = DT.GetNewEntities())
                {
                    foreach (var lief in lstToDoCreateLieferant)
                    {
                        // The supplier is recorded as handled before the try, so one that fails is
                        // not retried in a later pass.
                        lstRemove.Add(lief);
                        try
                        {
                            ReportStatus("Beginne Transaktion ...");
                            using (var transaction = DT.BeginTransaction(en))
                            {
                                Lieferant lieferant = null;
                                // Ident suppliers match neither branch; they still go through
                                // logging and a SaveChanges call that has no pending changes.
                                if (lief.SyncStatus == SyncState.Neu)
                                {
                                    ReportStatus(" Lege Lieferant \"" + lief.Name + "\" an ... ");

                                    lieferant = new Lieferant();
                                    lief.ToEntity(lieferant, false);

                                    en.AddToLieferant(lieferant);
                                }

                                if (lief.SyncStatus == SyncState.Geandert)
                                {
                                    ReportStatus(" Aktualisiere Lieferant \"" + lief.Name + "\" ... ");

                                    // The partner's EF_Id is compared with LieferantNr.
                                    lieferant = en.Lieferant.FirstOrDefault(n => n.LieferantNr == lief.SyncPartner.EF_Id);
                                    if (lieferant == null)
                                    {
                                        transaction.Rollback();
                                        ReportStatus(" Lokaler Lieferant (ID=" + lief.SyncPartner.EF_Id.ToString() + ") nicht gefunden \"" + lief.Name + "\" ... ");
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        AllSuccessful = false;
                                        // The lookup changed nothing in the context, so processing
                                        // continues with the next supplier in the same context.
                                        continue;
                                    }
                                    lief.ToEntity(lieferant, true);
                                }

                                ReportStatus("Schließe Transaktion ...");

                                // LogStatus sees the context with its pending changes before any
                                // save, so the log shows the same content in both modes.
                                LogStatus(en);
                                ClearStatus();

                                if (!bLogOnly)
                                {
                                    // SaveChanges runs before Commit so the writes happen inside
                                    // the transaction.
                                    en.SaveChanges();
                                    transaction.Commit();
                                }
                                else
                                {
                                    transaction.Rollback(); 
                                }
                            }
                            // IndexOf is measured in the list as it stands during this pass.
                            ReportProgress(lstToDoCreateLieferant.IndexOf(lief));                            
                        }
                        catch (Exception ex)
                        {
                            AllSuccessful = false;
                            ReportStatus("Fehler: " + ex.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes each substance and its changed strengths and conversions in one transaction per
        /// substance. If a child's local counterpart is missing, the current context is dropped and
        /// processing restarts in a fresh one.
        /// </summary>
        public static void CreateSuchtmittelImpl(bool bLogOnly, ref bool AllSuccessful, dlgReportStatus ReportStatus, dlgReportProgress ReportProgress, dlgReportProgress ReportProgressMax, dlgLogStatus LogStatus, dlgLogStatusWithNewContext LogStatusWithNewContext, dlgLogClearStatus ClearStatus, List<DDSuchtmittel> lstToDoCreateSuchtmittel)
        {
            ReportProgressMax(lstToDoCreateSuchtmittel.Count);

            List<DDSuchtmittel> lstStore = new List<DDSuchtmittel>();

            while (lstToDoCreateSuchtmittel.Count > 0)
            {
                // Substances handled in the previous pass are removed first. The break avoids
                // opening a context when nothing is left.
                lstStore.ForEach(n => lstToDoCreateSuchtmittel.Remove(n));
                lstStore.Clear();

                if (lstToDoCreateSuchtmittel.Count == 0)
                    break;

                ReportStatus("Öffne Datenbankverbindung ...");
                using (var en = DT.GetNewEntities())
                {
                    foreach (var sm in lstToDoCreateSuchtmittel)
                    {
                        // The substance is recorded as handled before the try, so a failing one is
                        // dropped at the restart and not retried.
                        lstStore.Add(sm);
                        try
                        {
                            ReportStatus("Beginne Transaktion ...");
                            using (var transaction = DT.BeginTransaction(en))
                            {
                                Suchtmittel suchtmittel = null;
                                if (sm.SyncStatus == SyncState.Neu)
                                {
                                    ReportStatus(" Lege Suchtmittel \"" + sm.Bezeichnung + "\" an ... ");

                                    suchtmittel = new Suchtmittel();
                                    sm.ToEntity(suchtmittel, false, false);

                                    en.AddToSuchtmittel(suchtmittel);
                                }

                                if (sm.SyncStatus == SyncState.Geandert)
                                {
                                    ReportStatus(" Aktualisiere Suchtmittel \"" + sm.Bezeichnung + "\" ... ");

                                    suchtmittel = en.Suchtmittel.FirstOrDefault(n => n.SuchtmittelNr == sm.SyncPartner.EF_Id);
                                    if (suchtmittel == null)
                                    {
                                        transaction.Rollback();
                                        ReportStatus(" Lokales Suchtmittel (ID=" + sm.SyncPartner.EF_Id.ToString() + ") nicht gefunden \"" + sm.Bezeichnung + "\" ... ");
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        AllSuccessful = false;
                                        continue;
                                    }
                                    sm.ToEntity(suchtmittel, true, false);
                                }

                                if (sm.SyncStatus == SyncState.Ident)
                                {
                                    // An Ident parent is only loaded so that new or changed
                                    // children have a parent entity; it is not modified.
                                    suchtmittel = en.Suchtmittel.FirstOrDefault(n => n.SuchtmittelNr == sm.SyncPartner.EF_Id);
                                }

                                // StaerkeStueck

                                bool Success = true;
                                // The child loop is skipped when the aggregate status says all
                                // strengths are identical.
                                if (sm.SyncStatusStaerkeStueck != SyncState.Ident)
                                {
                                    ReportStatus(" Aktualisiere Suchtmittel(-Packungsgrößen) von \"" + sm.Bezeichnung + "\" ... ");
                                    foreach (var ss in sm.StaerkenListe)
                                    {
                                        if (ss.SyncStatus == SyncState.Neu)
                                        {
                                            ReportStatus("  Lege Packungsgröße \"" + ss.UI_Bezeichnung + "\" an ...");
                                            StaerkeStueck sst = new StaerkeStueck();
                                            // There is no AddTo call for the new child; it reaches
                                            // the context only through what ToEntity does with the
                                            // parent entity.
                                            ss.ToEntity(sst, suchtmittel, false);
                                        }
                                        else if (ss.SyncStatus == SyncState.Geandert)
                                        {
                                            ReportStatus("  Aktualisiere Packungsgröße \"" + ss.UI_Bezeichnung + "\" ...");
                                            // The partner's EF_Id is compared with
                                            // StaerkeStueckNr.
                                            StaerkeStueck sst = en.StaerkeStueck.FirstOrDefault(n => n.StaerkeStueckNr == ss.SyncPartner.EF_Id);
                                            if (sst == null)
                                            {
                                                ReportStatus("  Lokale Packungsgröße (ID=" + ss.SyncPartner.EF_Id.ToString() + ") nicht gefunden \"" + sm.Bezeichnung + "\" ... ");
                                                Success = false;
                                                break;
                                            }
                                            ss.ToEntity(sst, suchtmittel, true);
                                        }
                                    }

                                    if (!Success)
                                    {
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        // The break below leaves the foreach over substances, so
                                        // the using disposes the context together with its unsaved
                                        // changes. The while loop then removes the handled
                                        // substances and continues the rest in a new context.
                                        // Example: with five substances and a failure on the
                                        // third, the first two are saved, the third is dropped,
                                        // and four and five run in a fresh context.
                                        transaction.Rollback();
                                        AllSuccessful = false;
                                        // Kontext verwerfen, damit keine Teiländerungen gespeichert werden
                                        break;
                                    }

                                    Success = true;
                                }

                                // SubstanzUmrechnung

                                if (sm.SyncStatusSubstanzUmrechnungen != SyncState.Ident)
                                {
                                    // Same pattern for conversions, matched by
                                    // SubstanzUmrechnungNr.
                                    foreach (var su in sm.SubstanzUmrechnungListe)
                                    {
                                        if (su.SyncStatus == SyncState.Neu)
                                        {
                                            ReportStatus("  Lege Abpackung \"" + su.GesamtBezeichnung + "\" an ...");
                                            SubstanzUmrechnung substanzUmrechnung = new SubstanzUmrechnung();
                                            su.ToEntity(substanzUmrechnung, suchtmittel, false);
                                        }
                                        else if (su.SyncStatus == SyncState.Geandert)
                                        {
                                            ReportStatus("  Aktualisiere Abpackung \"" + su.GesamtBezeichnung + "\" ...");
                                            SubstanzUmrechnung subUm = en.SubstanzUmrechnung.FirstOrDefault(n => n.SubstanzUmrechnungNr == su.SyncPartner.EF_Id);
                                            if (subUm == null)
                                            {
                                                ReportStatus("  Lokale Abpackung (ID=" + su.SyncPartner.EF_Id.ToString() + ") nicht gefunden \"" + sm.Bezeichnung + "\" ... ");
                                                Success = false;
                                                break;
                                            }
                                            su.ToEntity(subUm, suchtmittel, true);
                                        }
                                    }

                                    if (!Success)
                                    {
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        transaction.Rollback();
                                        AllSuccessful = false;
                                        // Kontext verwerfen, damit keine Teiländerungen gespeichert werden
                                        break;
                                    }
                                }

                                ReportStatus("Schließe Transaktion ...");

                                // The log is written before saving, so it shows the same content
                                // in log-only mode.
                                LogStatus(en);
                                ClearStatus();

                                if (!bLogOnly)
                                {
                                    en.SaveChanges();
                                    transaction.Commit();
                                }
                                else
                                {
                                    transaction.Rollback();
                                }
                            }
                            // IndexOf is relative to the shortened list of the current pass.
                            ReportProgress(lstToDoCreateSuchtmittel.IndexOf(sm));
                        }
                        catch (Exception ex)
                        {
                            // An exception marks the run as unsuccessful and processing continues
                            // with the next substance in the same context.
                            AllSuccessful = false;
                            ReportStatus("Fehler: " + ex.ToString());
                        }

                    }
                }
            }
        }

        public static class GestohlenMgmt
        {
            /// <summary>
            /// Expects the result of a successful ImportGestohlen, so lstGestohlen must not be
            /// null. It replaces the stored ranges, optionally pushes them to an AIT2 connection,
            /// and records the import in DatendienstInfo, in that order.
            /// </summary>
            public static void InsertGestohlen(DatendienstImportResult dirGestohlen, AnyConnectionHelper.dlgSchreibeLog SchreibeLog)
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
                {
                    conn.Open();
                    using (var trans = conn.BeginTransaction())
                    {
                        // Clearing and inserting share one transaction, so an exception before
                        // Commit leaves the previous ranges in place and propagates before any
                        // DatendienstInfo row is written.
                        SPAccess.ClearGestohlenInfo(conn,trans);
                        foreach (var gs in dirGestohlen.lstGestohlen)
                        {
                            SPAccess.InsGestohlenInfo(conn,trans,gs.From, gs.To );

                        }
                        trans.Commit();
                    }
                }

                bool boolAIT2Error = false;
                // The AIT2 push runs only when the configured connection mode is
                // DALTATRO2Connection.
                if (BLL.WaWiConnectionManager.GetMode(true, true) == WaWiConnectionType.DALTATRO2Connection)
                {
                    using (var con = new AIT2Connection())
                    {
                        con.SetSchreibeLog(SchreibeLog);
                        con.Init();

                        // The ranges are converted to DGestohlenInfo and sent together with the
                        // file date. A false return is remembered and does not stop the method.
                        if (! con.InsertGsVig(dirGestohlen.lstGestohlen.Select(n => new DGestohlenInfo() { From = n.From, To = n.To }).ToList(), dirGestohlen.DateiDatum_Date))
                            boolAIT2Error = true;

                        con.DeInit();
                    }
                }

                using (var en = DT.GetNewEntities())
                {
                    DatendienstInfo di = new DatendienstInfo();
                    di.Dateiversion = dirGestohlen.DateiVersion;
                    di.Datum = dirGestohlen.DateiDatum_Date;
                    di.Einspieldatum = DateTime.Now;
                    di.Quelle = DAL.DatendienstManager.QUELLE_SVC;
                    di.Typ = DAL.DatendienstManager.TYP_XML_GEST;
                    // Success is always true. An AIT2 failure shows up only as the Status text set
                    // below.
                    di.Success = true;
                    if (boolAIT2Error)
                        di.Status = "JALVORA Fehler";

                    en.AddToDatendienstInfo(di);
                    en.SaveChanges();
                }
            }
        }
    }
}

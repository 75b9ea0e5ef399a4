/*
 * Reads recipe order data from an Oracle database over ODBC and fills plain data holders with it.
 * Every public method that runs a query opens its own connection, placing a caller-supplied TNS
 * name between the two connection-string halves. GetRezeptPositionen is the main path. It finds
 * the business cases linked to a recipe, and BuildSqlCommandObject then chooses between a
 * case-number filter and a recipe, vignette and date filter. One UNION query reads regular and
 * magistral positions, whose quantities are scaled by summed continuous-prescription deliveries,
 * and customer data is copied onto the lines by insurance number. The other methods read supplier
 * login data and this machine's I/O driver row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Odbc;

using BrasaVik;

namespace ZaldeVan
{
    /// <summary>
    /// Holds only static query methods and constants, so no state carries over between calls.
    /// </summary>
    public class AIT1DBQuery
    {
        #region consts 

        /// <summary>
        /// The TNS name is placed between these two halves as the Server value; the second half
        /// appends user and password taken from ConnectInteropNames.
        /// </summary>
        private static readonly string AIT_CONNECTIONSTRING1 =
            "Driver={Microsoft ODBC for Oracle};Server=";
        private static readonly string AIT_CONNECTIONSTRING2 = ";" +
            "Uid=" + ConnectInteropNames.PrimaryUser + ";" +
            "Pwd=" + ConnectInteropNames.PrimaryPassword + ";";

        /// <summary>
        /// Declared sizes for the Char parameters bound to the GFNr, Node and RezeptId markers.
        /// </summary>
        const int LENGTH_GFNR = 8;
        const int LENGTH_NODE = 16;
        const int LENGTH_REZEPTID = 20;
        #endregion

        #region GetStammdaten
        /// <summary>
        /// Returns the one supplier row best suited for login, or null when the query finds no
        /// rows.
        /// </summary>
        public static AIT1DBStammData GetStammdaten(string TNS)
        {
            List<AIT1DBStammData> lstStammDaten = new List<AIT1DBStammData>();
            using (OdbcConnection cn = new OdbcConnection(AIT_CONNECTIONSTRING1 + TNS + AIT_CONNECTIONSTRING2))
            {
                cn.Open();
                string strSql = 
                        "SELECT /*+RULE */ IDF, USERNAME, KENNWORT FROM ait.LieferantenStamm " +
                       "WHERE Kennung LIKE 'HER%' AND InternetBestellung = 'T'";
                using (OdbcCommand cmd = new OdbcCommand(strSql))
                {
                    cmd.Connection = cn;

                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            AIT1DBStammData stamm = new AIT1DBStammData();
                            // A DBNull column turns into an empty string through ToString, so each
                            // field is non-null before trimming.
                            stamm.IDF = dr["IDF"].ToString();
                            stamm.Password = dr["Kennwort"].ToString();
                            stamm.User = dr["Username"].ToString();

                            // Each value is trimmed and then cut to at most 100 characters by
                            // TopChars.
                            stamm.IDF = (stamm.IDF ?? "").Trim().TopChars(100);
                            stamm.Password = (stamm.Password ?? "").Trim().TopChars(100);
                            stamm.User = (stamm.User ?? "").Trim().TopChars(100);

                            lstStammDaten.Add(stamm);
                        }
                    }
                }
            }

            // Ordering on IsNullOrEmpty puts false before true, so rows with a user come first,
            // ties go to rows with a password, then to rows with an IDF. Example: of the rows
            // (user empty, password set) and (user set, password empty), the second is returned.
            return lstStammDaten
                    .OrderBy(n => {
                        return string.IsNullOrEmpty(n.User); })
                    .ThenBy(n => {
                        return string.IsNullOrEmpty(n.Password); })
                    .ThenBy(n => {
                        return string.IsNullOrEmpty(n.IDF); })
                    .FirstOrDefault();
        }
        #endregion

        /// <summary>
        /// Each driver row is left-joined to the row it is connected to, which supplies that row's
        /// serial settings; Oracle (+) marks the optional side. With bDebug false, only rows whose
        /// node equals this machine's upper-cased name and whose CLID is 146 are returned. Single
        /// quotes in the name are doubled so it stays a valid SQL literal.
        /// </summary>
        public static string GetIOQuery(bool bDebug)
        {
            return @"SELECT x.Node, 
                      x.Driver, 
                      x.CLID, 
                      x.ConnectedTo_Node, 
                      x.ConnectedTo_Driver, 
                      x.ConnectedTo_CLID, 
                      y.Speed, 
                      y.Databits, 
                      y.Parity, 
                      y.Stopbits, 
                      y.Handshake 
              FROM AIT.IODrivers x, AIT.IODrivers y 
              WHERE x.ConnectedTo_Node = y.Node(+) 
                AND x.ConnectedTo_Driver = y.Driver(+)
              " + (!bDebug ? " AND UPPER(x.Node) = '" + Environment.MachineName.ToUpper().Replace("'", "''") + "' "
                             + " AND x.CLID = 146 " : "")
               + " ORDER BY x.Node, x.CLID  ";
        }


        /// <summary>
        /// Returns a text dump of the I/O driver query, first unfiltered and then filtered to this
        /// machine, both formatted by QueryFormatter.FormatQuery over the same column list.
        /// </summary>
        public static string GetIODrivers_Debug(string TNS)
        {
            string strRet = "";
            using (OdbcConnection cn = 
                new OdbcConnection(AIT_CONNECTIONSTRING1 
                                   + TNS + AIT_CONNECTIONSTRING2))
            {
                cn.Open(); 
                using (OdbcCommand cmd = new OdbcCommand(GetIOQuery(true)))
                {
                    cmd.Connection = cn;

                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        strRet += "IODrivers:\r\n"
                                + QueryFormatter.FormatQuery(dr,
                                new string[] 
                              {"Node", "Driver", "CLID", 
                               "ConnectedTo_Node", "ConnectedTo_Driver", "ConnectedTo_CLID", 
                               "Speed", "Databits", "Parity", "Stopbits", "Handshake"}, null); 
                    }
                }
                // Second command on the same open connection; the first reader is disposed before
                // it runs.
                using (OdbcCommand cmd = new OdbcCommand(GetIOQuery(false)))
                {
                    cmd.Connection = cn;
                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        strRet += "\r\n\r\nIODrivers:\r\n"
                                + QueryFormatter.FormatQuery(dr,
                                new string[] 
                              {"Node", "Driver", "CLID", 
                               "ConnectedTo_Node", "ConnectedTo_Driver", "ConnectedTo_CLID", 
                               "Speed", "Databits", "Parity", "Stopbits", "Handshake"}, null); 
                    }
                }
            }

            return strRet;
        }

        /// <summary>
        /// Returns the first driver row for this machine and CLID 146, or null when none matches.
        /// Node is selected but not copied into the result.
        /// </summary>
        public static AIT1DBIODrivers GetIODrivers(string TNS)
        {
            
            List<AIT1DBIODrivers> datenList = new List<AIT1DBIODrivers>();
            using (OdbcConnection cn =
                new OdbcConnection(AIT_CONNECTIONSTRING1
                                   + TNS + AIT_CONNECTIONSTRING2))
            {
                cn.Open();

                using (OdbcCommand cmd = new OdbcCommand(GetIOQuery(false)))
                {
                    cmd.Connection = cn;
                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            AIT1DBIODrivers iod = new AIT1DBIODrivers();
                            iod.Driver = dr["Driver"].ToString();
                            // GetValue unboxes directly, so these columns must come back as
                            // decimal; DBNull gives 0.
                            iod.CLID = DALH.GetValue<decimal>(dr, "CLID");
                            iod.ConnectedTo_Node = dr["ConnectedTo_Node"].ToString();
                            iod.ConnectedTo_Driver = dr["ConnectedTo_Driver"].ToString();
                            iod.ConnectedTo_CLID = dr["ConnectedTo_CLID"].ToString();
                            iod.Speed = DALH.GetValue<decimal>(dr, "Speed");
                            iod.Databits = DALH.GetValue<decimal>(dr, "Databits");
                            iod.Parity = DALH.GetValue<decimal>(dr, "Parity");
                            iod.Stopbits = DALH.GetValue<decimal>(dr, "Stopbits");
                            iod.Handshake = DALH.GetValue<decimal>(dr, "Handshake");
                            


                            datenList.Add(iod);
                        }
                    }
                }
            }


            return datenList.FirstOrDefault();

            
        }

        /// <summary>
        /// Fills data.OUT_Data with the positions of the recipe in data.IN_Rezeptnummer and returns
        /// true; database errors surface as exceptions. All steps share one connection and run in
        /// this order: business-case lookup, position query, continuous-prescription scaling,
        /// customer lookup.
        /// </summary>
        public static bool GetRezeptPositionen(AIT1DBParamData data)
        {
            // OUT_Data is replaced, not appended to, so a reused parameter object loses its
            // earlier results.
            data.OUT_Data = new List<AIT1DBLineData>();
            using (OdbcConnection cn = 
                new OdbcConnection(AIT_CONNECTIONSTRING1
                + data.IN_TNS + AIT_CONNECTIONSTRING2))
            {
                cn.Open();
                //search for Rezeptnr in AuftragRezept
                List<AIT1DBLineDataGFNr> lstGF = new List<AIT1DBLineDataGFNr>();
                // Each AuftragRezept row links the recipe to a tare order and a priced order; both
                // joined orders must lie between two months before and one month after IN_Date.
                string strSql =
                    "SELECT /*+RULE */ AuftragRez.RezeptId, REZEPT_NODE, REZEPT_GFNR, "
                    + " TAXIERT_NODE, TAXIERT_GFNR, "
                    + "        AuftragTara.DATAUFT as TaraDatum,  "
                    + "        AuftragTaxiert.DATAUFT as TaxiertDatum "
                    + "FROM ait.AuftragRezept AuftragRez, "
                    + "      ait.Auftrag AuftragTara, "
                    + "      ait.Auftrag AuftragTaxiert "
                    + "WHERE (AuftragRez.RezeptId = ?) "
                    + "  AND AuftragRez.Rezept_Node = AuftragTara.NODE  "
                    + "  AND AuftragRez.Rezept_GFNR = AuftragTara.GFNR "
                    + "  AND AuftragRez.Taxiert_Node = AuftragTaxiert.NODE  "
                    + "  AND AuftragRez.Taxiert_GFNR = AuftragTaxiert.GFNR "
                    + "  AND AuftragTara.DATAUFT BETWEEN ? AND ? "
                    + "  AND AuftragTaxiert.DATAUFT BETWEEN ? AND ? "
                    + "";
                using (OdbcCommand cmd = new OdbcCommand(strSql))
                {
                    cmd.Connection = cn;
                    // ODBC binds ? markers by position, so the names given here do not matter; the
                    // five values must be added in marker order: recipe id, then the tare window,
                    // then the priced window.
                    cmd.Parameters.Add("@RezeptId",
                        OdbcType.Char, LENGTH_REZEPTID).Value = data.IN_Rezeptnummer;
                    cmd.Parameters.Add("?",
                        OdbcType.Date).Value = data.IN_Date.AddMonths(-2);
                    cmd.Parameters.Add("?",
                        OdbcType.Date).Value = data.IN_Date.AddMonths(1);
                    cmd.Parameters.Add("?",
                        OdbcType.Date).Value = data.IN_Date.AddMonths(-2);
                    cmd.Parameters.Add("?",
                        OdbcType.Date).Value = data.IN_Date.AddMonths(1);
                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            AIT1DBLineDataGFNr ln = new AIT1DBLineDataGFNr();
                            ln.RezeptId = dr["RezeptId"].ToString();
                            ln.Rezept_GFNr = DALH.GetValue<string>(dr, "Rezept_GFNR");
                            ln.Rezept_Node = DALH.GetValue<string>(dr, "Rezept_Node");
                            ln.Taxiert_GFNr = DALH.GetValue<string>(dr, "Taxiert_GFNr");
                            ln.Taxiert_Node = DALH.GetValue<string>(dr, "Taxiert_Node");
                            ln.TaxiertDatum = DALH.GetValue<DateTime>(dr, "TaxiertDatum");
                            ln.TaraDatum = DALH.GetValue<DateTime>(dr, "TaraDatum");

                            lstGF.Add(ln);
                        }
                    }
                }

                bool bUseGFNr = false;
                string strGFNr = null;
                string strNode = null;
                // The command comes back from BuildSqlCommandObject with its text and parameters
                // already set and bound to cn.
                using (OdbcCommand cmd = BuildSqlCommandObject(lstGF, data, data.IN_Date,
                                                               data.IN_Rezeptnummer, cn, 
                                                               out bUseGFNr))
                {
                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            AIT1DBLineData dt = new AIT1DBLineData();
                            // Column names follow the aliases of the first SELECT of the UNION,
                            // which also name the columns of magistral rows; MengeStueck and
                            // MagistralTyp are 0 for regular positions and come from the second
                            // SELECT for magistral ones.
                            dt.Datum = DALH.GetValue<DateTime>(dr, "Auftrag_Datum");

                            dt.SVNr = DALH.GetValueLeerstring<string>(dr, "Auftrag_SVNr").Trim();
                            dt.RezeptNr = DALH.GetValueLeerstring<string>(dr, "Auftrag_RezeptNr").Trim();
                            dt.GFArt = DALH.GetValueLeerstring<string>(dr, "GFART").Trim();
                            dt.Node = DALH.GetValueLeerstring<string>(dr, "NODE").Trim();
                            dt.GFNr = DALH.GetValueLeerstring<string>(dr, "GFNR").Trim();
                            dt.CLId = (DALH.GetValue<decimal>(dr, "CLID")).ToString();
                            dt.PZN = (DALH.GetValue<decimal>(dr, "Position_PZN")).ToString();
                            dt.AuftragPosition = DALH.GetValue<decimal>(dr, "Position_AuftragPos");
                            dt.MengeRaw = (DALH.GetValue<decimal>(dr, "Position_Menge"));
                            dt.MengeStueck = DALH.GetValue<decimal>(dr, "MengeStueck");

                            // Menge starts as the raw summed quantity and changes below only when
                            // a continuous-prescription total exists for the position.
                            dt.Menge = dt.MengeRaw;

                            dt.MagistralTyp = (int)DALH.GetValue<decimal>(dr, "MagistralTyp");
                            // MagistralTyp is 1 only for rows from the magistral part of the
                            // UNION.
                            if (dt.MagistralTyp == 1)
                            {
                                dt.IsMagistral = true;
                            }
                            else
                            {
                                dt.IsMagistral = false;
                            }
                            

                            data.OUT_Data.Add(dt);
                        }
                    }
                }
                // Case number and node come from the first line; under the case-number filter all
                // lines share them, otherwise lines may span several orders and only the first
                // one's prescriptions are read.
                if (data.OUT_Data.Count > 0)
                {
                    strGFNr = data.OUT_Data.First().GFNr;
                    strNode = data.OUT_Data.First().Node;
                }
                List<AIT1DBDauerVerordnungData> dvData = new List<AIT1DBDauerVerordnungData>();

                if (!string.IsNullOrEmpty(strNode)
                    && !string.IsNullOrEmpty(strGFNr))
                {

                    // Sums Abgabe times Einheiten per position number of that case, giving one row
                    // per APos.
                    strSql = "SELECT /*+RULE */ APos, SUM(Abgabe * Einheiten) "
                            + " as Abgaben FROM ait.DauerVerordnung "
                            + " WHERE GFNr = ? AND Node = ? GROUP BY APos";
                    using (OdbcCommand cmd = new OdbcCommand(strSql))
                    {
                        cmd.Connection = cn;

                        cmd.Parameters.Add("?", OdbcType.Char, LENGTH_GFNR).Value = strGFNr;
                        cmd.Parameters.Add("?", OdbcType.Char, LENGTH_NODE).Value = strNode;
                        using (OdbcDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                AIT1DBDauerVerordnungData dvdata = new AIT1DBDauerVerordnungData();
                                dvdata.APos = DALH.GetValue<decimal>(dr, "APos");
                                dvdata.Abgaben = DALH.GetValue<decimal>(dr, "Abgaben");

                                dvdata.GFNr = strGFNr;
                                dvdata.Node = strNode;

                                dvData.Add(dvdata); 
                            }
                        }
                    }
                }

                //Anzahl der Abgaben verrechnen 
                foreach (var dv in dvData)
                {
                    // GROUP BY APos yields one total per position, so each line is scaled at most
                    // once. Example: MengeRaw 2 and Abgaben 3 give Menge 6, and MengeStueck 4
                    // becomes 12. Lines without a match keep AbgabeAnzahl 0 and their raw
                    // quantities.
                    foreach (var aitDt in data.OUT_Data.Where(n => n.AuftragPosition == dv.APos).ToList())
                    {
                        aitDt.AbgabeAnzahl = dv.Abgaben;

                        aitDt.Menge = aitDt.MengeRaw * aitDt.AbgabeAnzahl;
                        aitDt.MengeStueck = aitDt.MengeStueck * aitDt.AbgabeAnzahl;
                    }
                }

                foreach (AIT1DBLineData dt in data.OUT_Data)
                {
                    string SVNr = dt.SVNr;
                    // Lines with an empty or all-zero insurance number get no customer data.
                    if (!string.IsNullOrEmpty(SVNr) && SVNr != "0000000000")
                    {
                        // Customers are outer-joined to their delivery address, so a customer
                        // without an address still matches, with empty address fields.
                        strSql = "SELECT /*+RULE */ VersicherungsNr, KundenName1, KundenName2, OriginalKundenNr, Titel, "
                                + "       Adr.Strasse, Adr.PLZ, Adr.Ort, Adr.TelefonKontakt1, Adr.TelefonKontakt2, Adr.Email "
                                + "FROM ait.Kundenstamm Ku, "
                                + "     ait.AdressenStamm Adr "
                                + "WHERE VERSICHERUNGSNR = ?  "
                                + "  AND Ku.Lieferadresse_AdrNr = Adr.AdrNr(+) "
                                + "ORDER BY SJNr, OriginalKundenNr";
                        using (OdbcCommand cmd = new OdbcCommand(strSql, cn))
                        {
                            // The insurance number is cut to 10 characters to fit the Char(10)
                            // parameter.
                            cmd.Parameters.Add("?", OdbcType.Char, 10).Value = SVNr.TopChars(10);

                            using (OdbcDataReader dr = cmd.ExecuteReader())
                            {
                                // Only the first row is used, the one with the lowest SJNr and
                                // then OriginalKundenNr. Its data is copied to every line carrying
                                // the same insurance number, and each such line repeats the lookup
                                // with the same result.
                                if (dr.Read())
                                {
                                    foreach (AIT1DBLineData d2 in data.OUT_Data)
                                    {
                                        if (d2.SVNr == SVNr)
                                        {
                                            d2.KundeNr = dr["OriginalKundenNr"].ToString();
                                            d2.Titel = dr["Titel"].ToString();
                                            d2.Vorname = dr["KundenName1"].ToString();
                                            d2.Nachname = dr["KundenName2"].ToString();
                                            d2.Strasse = dr["Strasse"].ToString();
                                            d2.Ort = dr["Ort"].ToString();
                                            d2.PLZ = dr["PLZ"].ToString();
                                            d2.EMail = dr["EMail"].ToString();
                                            d2.Telefon = dr["TelefonKontakt1"].ToString();
                                            // Falls back to the second phone number when the first
                                            // is empty or whitespace.
                                            if (string.IsNullOrEmpty(d2.Telefon)
                                                || string.IsNullOrEmpty(d2.Telefon.Trim()))
                                            {
                                                d2.Telefon = dr["TelefonKontakt2"].ToString();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return true; 
            }
        }


        /// <summary>
        /// Builds the position query on cn and returns it unexecuted; the caller disposes it. With
        /// business cases found, the query is restricted to one case number and node. Otherwise it
        /// matches the recipe id, optionally the vignette number, and a window from two months
        /// before to one month after dtDatum.
        /// </summary>
        static OdbcCommand BuildSqlCommandObject(List<AIT1DBLineDataGFNr> lstGeschaeftsfaelle, 
                                                    AIT1DBParamData data, 
                                                    DateTime dtDatum,
                                                    string strRezeptNummer,
                                                    OdbcConnection cn,
                                                    out bool bUseGFNr)
        {
            bUseGFNr = false;
            string strGFNr = "";
            string strNode = ""; 

            if (lstGeschaeftsfaelle.Count == 0)
            {
                bUseGFNr = false;
            }
            else
            {
                // tara is the case with the latest tare date, taxiert the one with the latest
                // priced date; OrderByDescending is stable, so on ties the earlier list entry
                // wins.
                AIT1DBLineDataGFNr tara = lstGeschaeftsfaelle.OrderByDescending(n => n.TaraDatum).FirstOrDefault();
                AIT1DBLineDataGFNr taxiert = lstGeschaeftsfaelle.OrderByDescending(n => n.TaxiertDatum).FirstOrDefault(); 
                // The four branches cover every combination, so a non-empty list always sets
                // bUseGFNr. The priced case is used unless the picks differ and the latest tare
                // date is after the latest priced one. Example: entry A has tare day 10 and priced
                // day 15, entry B tare day 20 and priced day 12. tara is B and taxiert is A, and
                // since 20 > 15, B's Rezept_GFNr and Rezept_Node are used.
                if (tara == taxiert && tara.TaraDatum <= taxiert.TaxiertDatum)
                {
                    strGFNr = taxiert.Taxiert_GFNr;
                    strNode = taxiert.Taxiert_Node;
                    bUseGFNr = true;
                }else if(tara == taxiert && tara.TaraDatum > taxiert.TaxiertDatum)
                {
                    strGFNr = taxiert.Taxiert_GFNr;
                    strNode = taxiert.Taxiert_Node;
                    bUseGFNr = true; 
                }
                else if(tara != taxiert && tara.TaraDatum > taxiert.TaxiertDatum)
                {
                    strGFNr = tara.Rezept_GFNr;
                    strNode = tara.Rezept_Node;
                    bUseGFNr = true; 
                }else if (tara != taxiert && tara.TaraDatum <= taxiert.TaxiertDatum)
                {
                    strGFNr = taxiert.Taxiert_GFNr;
                    strNode = taxiert.Taxiert_Node;
                    bUseGFNr = true; 
                }
            }



            decimal dvig = 0; 
            // Strips every "SG" from the vignette number and parses the rest, so "SG12345" gives
            // 12345; if parsing fails, the vignette condition is dropped from the query.
            bool bIsDecimal = decimal.TryParse(data.IN_VignetteNummer.
                                    Replace("SG", ""), out dvig); 
            ConnectProgram.DoOutput("AIT1Query.BuildSqlCommandObject bUseGFNr = " + bUseGFNr.ToString()
                + " SGVig_" + data.IN_VignetteNummer + " bSG_" + bIsDecimal.ToString() 
                + " Rez_" + data.IN_Rezeptnummer); 
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = cn;
            string strSQl1 = "";
            string strSQl2 = "";
            string strSQl3 = "";
            string strSQl4 = "";
            string strSQl5 = "";
            string strSQl6 = "";

            strSQl1 = "";
            // First SELECT: regular positions whose PZN is set and not '0', grouped per order and
            // position with quantities summed; MengeStueck and MagistralTyp are fixed to 0.
            strSQl1 += "SELECT /*+RULE */ Auf.DATAUFT AS Auftrag_Datum, ";
            strSQl1 += "       Auf.VSNRPAT as Auftrag_SVNr, ";
            strSQl1 += "       Auf.RezeptId AS Auftrag_RezeptNr, ";
            strSQl1 += "       Auf.GFART, Auf.NODE, Auf.GFNR, Auf.CLID, ";
            strSQl1 += "       Pos.AuftragPos AS Position_AuftragPos, ";
            strSQl1 += "       Pos.Enthaelt_Pzn as Position_PZN, ";
            strSQl1 += "       Sum(Pos.Meng) AS Position_Menge, ";
            strSQl1 += "       0 AS MengeStueck, ";
            strSQl1 += "       0 AS MagistralTyp ";
            strSQl1 += "FROM ait.Auftrag Auf, ";
            strSQl1 += "     ait.AuftragsPosition Pos ";

            strSQl2 = "";
            strSQl2 += "WHERE  ";
            strSQl2 += "      Auf.GFArt = Pos.IN_GFArt(+) ";
            strSQl2 += "  AND Auf.Node = Pos.IN_Node(+) ";
            strSQl2 += "  AND Auf.GFNr = Pos.IN_GFNr(+) ";
            // These Pos conditions carry no (+), so only orders with a matching position are kept.
            strSQl2 += "  AND Pos.Enthaelt_Pzn IS NOT NULL AND Pos.Enthaelt_Pzn <> '0' ";

            // Parameters are added while the text is built because markers bind by position; this
            // WHERE part's parameters must precede those of the second SELECT.
            if (bUseGFNr)
            {
                strSQl2 += "  AND Auf.GFNr = ? ";
                strSQl2 += "  AND Auf.Node = ? ";
                cmd.Parameters.Add("?", OdbcType.Char, LENGTH_GFNR).Value = strGFNr;
                cmd.Parameters.Add("?", OdbcType.Char, LENGTH_NODE).Value = strNode;
            }
            else
            {
                strSQl2 += "  AND (Auf.RezeptID = ? OR Auf.SGVignette = ? )";
                strSQl2 += "  AND DATAUFT BETWEEN ? AND ? ";

                cmd.Parameters.Add("?", OdbcType.Char, LENGTH_REZEPTID).Value = strRezeptNummer;
                if (bIsDecimal)
                {
                    cmd.Parameters.Add("?", OdbcType.Numeric).Value = dvig;
                }
                else
                {
                    // Without a numeric vignette, both the marker and its parameter are left out,
                    // keeping their counts equal; the clause becomes a recipe-id test alone.
                    strSQl2 = strSQl2.Replace("OR Auf.SGVignette = ?", "");
                }
                cmd.Parameters.Add("?", OdbcType.Date).Value = dtDatum.AddMonths(-2);
                cmd.Parameters.Add("?", OdbcType.Date).Value = dtDatum.AddMonths(1);
            }


            strSQl3 = "";
            strSQl3 += "GROUP BY ";
            strSQl3 += "      Auf.DATAUFT,  ";
            strSQl3 += "      Auf.VSNRPAT,  ";
            strSQl3 += "      Auf.RezeptId, ";
            strSQl3 += "      Auf.GFART, Auf.NODE, Auf.GFNR, Auf.CLID, ";
            strSQl3 += "      Pos.AuftragPos, ";
            strSQl3 += "      Pos.Enthaelt_Pzn ";

            strSQl4 = "";
            // UNION also removes duplicate rows across both parts. Second SELECT: ingredients of
            // magistral positions, those whose own PZN is '0', with computed quantities and piece
            // counts summed per ingredient and MagistralTyp set to 1.
            strSQl4 += "UNION  ";
            strSQl4 += "  SELECT /*+RULE */ Auf.DATAUFT AS Auftrag_Datum, ";
            strSQl4 += "         Auf.VSNRPAT as Auftrag_SVNr, ";
            strSQl4 += "         Auf.RezeptId AS Auftrag_RezeptNr, ";
            strSQl4 += "         Auf.GFART AS Auftrag_GFART, Auf.NODE AS Auftrag_NODE, Auf.GFNR AS Auftrag_GFNR, Auf.CLID AS Auftrag_CLID, ";
            strSQl4 += "         Pos.AuftragPos AS Position_AuftragPos, ";
            strSQl4 += "         MagPos.Zutat_PZN as MagPosition_PZN, ";
            strSQl4 += "         SUM(MagPos.Mengegerechnet) As Mengegerechnet, ";
            strSQl4 += "         Sum(MengeInStueck) As MengeStueck, ";
            strSQl4 += "         1 AS MagistralTyp ";
            strSQl4 += "  FROM ait.Auftrag Auf, ";
            strSQl4 += "       ait.AuftragsPosition Pos, ";
            strSQl4 += "       ait.AuftragMagistralePos MagPos ";
            strSQl5 = "";
            strSQl5 += "  WHERE  ";
            strSQl5 += "        Auf.GFArt = Pos.IN_GFArt(+) ";
            strSQl5 += "    AND Auf.Node = Pos.IN_Node(+) ";
            strSQl5 += "    AND Auf.GFNr = Pos.IN_GFNr(+) ";
            strSQl5 += "   AND Pos.IN_GFArt = MagPos.MAGKOPF_IN_GFArt(+) ";
            strSQl5 += "    AND Pos.IN_Node = MagPos.MAGKOPF_IN_Node(+)  ";
            strSQl5 += "    AND Pos.IN_GFNr = MagPos.MAGKOPF_IN_GFNr(+)  ";
            strSQl5 += "    AND Pos.AuftragPos = MagPos.MAGKOPF_AuftragPos(+) ";

            // Same filter and parameter sequence as the first WHERE part, added again because each
            // marker needs its own parameter.
            if (bUseGFNr)
            {
                strSQl5 += "  AND Auf.GFNr = ? ";
                strSQl5 += "  AND Auf.Node = ? ";
                cmd.Parameters.Add("?", OdbcType.Char, LENGTH_GFNR).Value = strGFNr;
                cmd.Parameters.Add("?", OdbcType.Char, LENGTH_NODE).Value = strNode;
            }
            else
            {
                strSQl5 += "  AND (Auf.RezeptID = ? OR Auf.SGVignette = ? )";
                strSQl5 += "  AND DATAUFT BETWEEN ? AND ? ";

                cmd.Parameters.Add("?", OdbcType.Char, LENGTH_REZEPTID).Value = strRezeptNummer;
                if (bIsDecimal)
                {
                    cmd.Parameters.Add("?", OdbcType.Numeric).Value = dvig;
                }
                else
                {
                    strSQl5 = strSQl5.Replace("OR Auf.SGVignette = ?", "");
                }
                cmd.Parameters.Add("?", OdbcType.Date).Value = dtDatum.AddMonths(-2);
                cmd.Parameters.Add("?", OdbcType.Date).Value = dtDatum.AddMonths(1);
            }


            strSQl5 += "    AND Pos.Enthaelt_Pzn = '0' ";
            strSQl5 += "    AND MagPos.Zutat_PZN IS NOT NULL ";

            strSQl6 = "";
            strSQl6 += "  GROUP BY ";
            strSQl6 += "        Auf.DATAUFT,  ";
            strSQl6 += "        Auf.VSNRPAT,  ";
            strSQl6 += "        Auf.RezeptId, ";
            strSQl6 += "        Auf.GFART, Auf.NODE, Auf.GFNR, Auf.CLID, ";
            strSQl6 += "        Pos.AuftragPos, ";
            strSQl6 += "        Pos.Enthaelt_Pzn, ";
            strSQl6 += "        Pos.Meng, ";
            strSQl6 += "        MagPos.Zutat_PZN ";

            // Parts are joined in query order, which matches the order in which the parameters
            // were added.
            cmd.CommandText = strSQl1 + "\r\n" + strSQl2 + "\r\n"
                               + strSQl3 + "\r\n" + strSQl4 + "\r\n"
                               + strSQl5 + "\r\n" + strSQl6;

            // Logs each parameter's name and value; a null value prints as empty.
            foreach (OdbcParameter olsp in cmd.Parameters)
            {
                ConnectProgram.DoOutput("AIT1Query.BuildSqlCommandObject.QueryParam " +  olsp.ParameterName
                    +  " " + olsp.Value?.ToString()); 
            }


            return cmd; 

        }
    }

    /// <summary>
    /// Input and output of GetRezeptPositionen: the IN_ properties are read, and OUT_Data is
    /// replaced and filled.
    /// </summary>
    public class AIT1DBParamData
    {
        public string IN_Rezeptnummer { get; set; }
        public string IN_SVNr { get; set; }
        public string IN_VignetteNummer { get; set; }
        public string IN_TNS { get; set; }

        public DateTime IN_Date { get; set; }

        public List<AIT1DBLineData> OUT_Data { get; set; }
    }

    public class AIT1DBStammData
    {
        public string User { get; set; }
        public string Password { get; set; }
        public string IDF { get; set; }
    }
    /// <summary>
    /// One row of the I/O driver query; the serial settings come from the connected driver row and
    /// are 0 when none exists.
    /// </summary>
    public class AIT1DBIODrivers
    {
        public string Driver { get; set; }
        public decimal CLID { get; set; }
        public string ConnectedTo_Node { get; set; }

        public string ConnectedTo_Driver { get; set; }
        public string ConnectedTo_CLID { get; set; }

        public decimal Speed { get; set; }
        public decimal Databits { get; set; }
        public decimal Parity { get; set; }
        public decimal Stopbits { get; set; }
        public decimal Handshake { get; set; }
    }

    /// <summary>
    /// One AuftragRezept row holding the recipe's tare case, its priced case and the order dates of
    /// both, used by BuildSqlCommandObject to choose a case.
    /// </summary>
    public class AIT1DBLineDataGFNr
    {
        public string RezeptId { get; set; }
        public string Rezept_Node { get; set; }
        public string Rezept_GFNr { get; set; }
        public string Taxiert_Node { get; set; }
        public string Taxiert_GFNr { get; set; }
        public DateTime TaraDatum { get; set; }
        public DateTime TaxiertDatum { get; set; }
    }

    /// <summary>
    /// Summed deliveries for one position of one case, used to scale line quantities.
    /// </summary>
    public class AIT1DBDauerVerordnungData
    {
        public string Node { get; set; }
        public string GFNr { get; set; }
        public decimal APos { get; set; }
        public decimal Abgaben { get; set; }
    }

    public class AIT1DBLineData : AnyDBLineData
    {
        public string GFArt { get; set; }
        public string Node { get; set; }
        public string GFNr { get; set; }
        public string CLId { get; set; }
        /// <summary>
        /// Summed quantity as read from the query, before scaling by AbgabeAnzahl.
        /// </summary>
        public decimal MengeRaw { get; set; }

        /// <summary>
        /// Summed deliveries for the position; stays 0 when no continuous prescription matched.
        /// </summary>
        public decimal AbgabeAnzahl { get; set; }
        public decimal AuftragPosition { get; set; }
    }

}

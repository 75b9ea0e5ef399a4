/*
 * Loads and stores the single parameter record of the database through one lazily created entity
 * context that all methods of an instance share. GetParameter returns the first stored row; on an
 * empty table it builds a default row, fills web service credentials from the WaWi connection when
 * possible, and saves it. SetParameter inserts only into an empty table. GetLieferanten supplies
 * suppliers as key/value pairs for selection lists.
 */
using DraleRia;
using DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using static DAL.AnyConnectionHelper;

namespace BLL
{
    public class ParameterBO
    {
        /// <summary>
        /// Created on first use by CheckEntities and kept for the life of the instance, so entities
        /// returned by GetParameter stay tracked by this context.
        /// </summary>
        private TORVANOREntities en;

        /// <summary>
        /// Liest die Parameter der Datenbank
        /// </summary>
        public Parameter GetParameter(dlgSchreibeLog dlgSchreibeLog)
        {
            CheckEntities();

            // Only the first row is used; an empty table leads into the default branch below,
            // which also writes the row so later calls find it.
            var p = en.Parameter.Select(n => n).FirstOrDefault();
            if (p == null)
            {
                p = new Parameter();
                p.WebserviceURL = "https://service.herba.at/";
                p.StammURL = "http://service.vendor.example/torvanor/";

                p.Name = "Apotheke \"Zum fröhlichen Test\"";
                p.Strasse = "Teststraße 23";
                p.Ort = "4711 Testingen";

                p.SignaturAutomatisch = true;
                p.SignaturNachJederBuchung = false;
                p.Anbruch = 2;                              //2 = neu
                p.DokumentenArchiv = true;
                p.DokumentenArchivPflicht = true;
                p.BemerkungAktiv = 0; // 0 = aus

                var gHerba = Guid.Parse("{014a698a-a867-411d-8fea-64c517e32058}");

                //wenn existiert Herba als Lieferant, dann Watchlist auf diesen setzen
                var l = en.Lieferant.FirstOrDefault(n => n.DatendienstGuid == gHerba);
                // LieferantNr stays unset when no supplier carries this data-service Guid.
                if (l != null)
                {
                    p.LieferantNr = l.LieferantNr;
                }
                p.LieferantenBelegDatum = 1; //1 = Belegdatum, 2 = Buchungsdatum 
                p.KundenBelegDatum = 2;
                p.EntsorgungsBelegDatum = 1;  

                // Any failure while reading master data is swallowed, so the defaults are still
                // saved, just without credentials.
                try
                {
                    // Only these four connection modes supply master data; any other mode leaves
                    // the webservice ID, user and password unset.
                    switch (WaWiConnectionManager.GetMode())
                    {
                        case WaWiConnectionType.DALTATRO2Connection:
                        case WaWiConnectionType.DALTATROConnection:
                        case WaWiConnectionType.ApoConnection:
                        case WaWiConnectionType.ApoConnectionMitB:
                            using (IAnyConnection WaWiCon = WaWiConnectionManager.GetCurrentWaWiConnection())
                            {
                                WaWiCon.SetSchreibeLog(dlgSchreibeLog);
                                // Init must come before GetStammdaten, with DeInit after it; the
                                // using block disposes the connection even if one of these calls
                                // throws.
                                WaWiCon.Init();
                                var aStammdaten = WaWiCon.GetStammdaten();
                                p.WebserviceIDF = aStammdaten.IDF;
                                p.WebserviceUser = aStammdaten.User;
                                p.WebservicePassword = aStammdaten.Password;
                                WaWiCon.DeInit();
                            }
                            break;
                    }
                }
                catch
                {
                }
                
                p.BackupTime = Fixwerte.DEFAULT_BACKUPTIME;                
                p.BackupGenerations = Fixwerte.DEFAULT_BACKUPGENERATIONS;

                p.AVSTNS = "avsprod.world";
                p.DRAMEVANMandantId = -1;

                p.WawiTyp = 0;

                // Saving here means the defaults are created once; later calls return the stored
                // row instead.
                en.AddToParameter(p);
                en.SaveChanges();
            }
            return p;
        }

        private void CheckEntities()
        {
            if (en == null)
            {
                en = DT.GetNewEntities();
            }
        }

        public TORVANOREntities GetEntities()
        {
            CheckEntities();
            return en;
        }

        /// <summary>
        /// Setzt die Parameter in der Datenbank
        /// </summary>
        public void SetParameter(Parameter parameter)
        {
            CheckEntities();

            // A row is added only when the table is empty; otherwise the passed object is not
            // attached, and SaveChanges writes just what en already tracks, such as edits to the
            // object GetParameter returned from this same instance.
            if (!en.Parameter.Select(p => p).Any())
            {
                en.AddToParameter(parameter);
            }
            en.SaveChanges();
        }

        public List<SimpleKeyValuePair<int, string>> GetLieferanten()
        {
            CheckEntities();

            // Sorted by name, with LieferantNr as key and the name as display value.
            return en.Lieferant.OrderBy(l => l.Name).Select(l => new SimpleKeyValuePair<int, string>() { Key = l.LieferantNr, Value = l.Name }).ToList();
        }
    }
}

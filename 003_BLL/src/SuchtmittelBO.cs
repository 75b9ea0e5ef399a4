/*
 * Loads and saves Suchtmittel records with their StaerkeStueck and SubstanzUmrechnung child rows
 * through the TORVANOREntities context, and logs each insert or update as a text of changed
 * values. GetSuchtmittel checks the version string from ViewAccess.GetSMVersion and, when it
 * differs from the last one seen, refreshes the shared context and re-reads only the Suchtmittel
 * whose child rows carry a newer LastChanged stamp. Insert and update first build a change text
 * from two DDSuchtmittel models, log it, then save and reload the StaerkeStueck rows from the
 * store. CreateAnbruch, CreateStueckzahl and SortedInsert add missing piece-count-1 entries for
 * every distinct strength, kept in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraleRia;
using System.Data.Objects;
using System.Data;
using System.Linq.Expressions;
using System.Data.Objects.DataClasses;
using DAL;

namespace BLL
{
    public class SuchtmittelBO
    {
        /// <summary>
        /// Last version string handled by GetSuchtmittel; while it matches the current one the
        /// cache refresh is skipped.
        /// </summary>
        string _Version = "";
        /// <summary>
        /// Highest LastChanged stamp over all three tables at the last refresh; zero means no
        /// refresh has run yet.
        /// </summary>
        long _MaxSMVersion = 0;

        /// <summary>
        /// A null context falls back to the shared DT.ASEntities, so several business objects may
        /// lock and refresh the same context.
        /// </summary>
        public SuchtmittelBO(TORVANOREntities pEN)
        {
            if (pEN == null)
            {
                en = DT.ASEntities;
            }
            else
            {
                en = pEN;
            }
        }

        public TORVANOREntities en { get; set; }

        /// <summary>
        /// Liefert alle Suchtmittel
        /// </summary>
        /// <returns></returns>
        public TList<Suchtmittel> GetSuchtmittel()
        {
            // The lock below covers only the following if statement, so comparing and updating
            // _Version happens as one step for callers sharing this context.
            string sVersionID = ViewAccess.GetSMVersion();
            #region Aktualisieren Cache

            //  Aktualisieren des Cache wenn sich die SM Version geändert hat
            lock (en)
            if (_Version != sVersionID)
            {
                //  Load live stored version of SuchtmittelListe and SubstanzUmrechnung
                var x = ViewAccess.GetSMWithVersion();

                // StoreWins overwrites the in-memory entities with the current database values
                // before the stamps are read.
                en.Refresh(RefreshMode.StoreWins, en.Suchtmittel);
                en.Refresh(RefreshMode.StoreWins, en.StaerkeStueck);
                en.Refresh(RefreshMode.StoreWins, en.SubstanzUmrechnung);

                long maxLastChanged = 0;
                foreach (var item in en.Suchtmittel.ToList())
                {
                    // The stamp bytes are reversed so the first stored byte becomes the most
                    // significant one for BitConverter on a little-endian machine; e.g. bytes 00
                    // 00 00 00 00 00 01 00 give 256.
                    item.LLastChanged = BitConverter.ToInt64(item.LastChanged.AsEnumerable().Reverse().ToArray(), 0);
                    maxLastChanged = Math.Max(item.LLastChanged, maxLastChanged);
                }
                foreach (var item in en.StaerkeStueck.ToList())
                {
                    item.LLastChanged = BitConverter.ToInt64(item.LastChanged.AsEnumerable().Reverse().ToArray(), 0);
                    maxLastChanged = Math.Max(item.LLastChanged, maxLastChanged);
                }
                foreach (var item in en.SubstanzUmrechnung.ToList())
                {
                    item.LLastChanged = BitConverter.ToInt64(item.LastChanged.AsEnumerable().Reverse().ToArray(), 0);
                    maxLastChanged = Math.Max(item.LLastChanged, maxLastChanged);
                }

                // On the first refresh the current maximum becomes the baseline, so no item counts
                // as changed and the loop below does nothing.
                if (_MaxSMVersion == 0)
                    _MaxSMVersion = maxLastChanged;

                var lstSM = new List<Suchtmittel>();
                // Only child rows newer than the previous maximum select their parent; a
                // Suchtmittel appears once per such row, and changes to the Suchtmittel row alone
                // add nothing here.
                lstSM.AddRange(en.SubstanzUmrechnung.ToList().Where(n => n.LLastChanged > _MaxSMVersion).Select(n => n.Suchtmittel));
                lstSM.AddRange(en.StaerkeStueck.ToList().Where(n => n.LLastChanged > _MaxSMVersion).Select(n => n.Suchtmittel));

                foreach (var item in lstSM)
                {
                    // Each affected parent drops its cached data and reloads its two child
                    // collections before its derived packaging names and EANs are rebuilt.
                    item.ResetCache();

                    en.Refresh(RefreshMode.StoreWins, item.StaerkeStueck);
                    en.Refresh(RefreshMode.StoreWins, item.SubstanzUmrechnung);

                    item.TryGetAbpackungsBezeichnungen();
                    item.GetEANs();

                }

                // The new maximum is stored only after the changed items are handled, so the next
                // refresh compares against this run's stamps.
                _MaxSMVersion = maxLastChanged;

                _Version = sVersionID;

            }

            #endregion

            lock (en)
            {
                // Both child collections are loaded eagerly, and LoadReferences then runs once per
                // item while the lock is still held.
                var sml = en.Suchtmittel.Include("StaerkeStueck").Include("SubstanzUmrechnung").ToList();

                foreach (Suchtmittel item in sml)
                {
                    item.LoadReferences();
                }

                // SM-Liste Holen
                return new TList<Suchtmittel>(sml);
            }
        }

        /// <summary>
        /// Insert Suchtmittel
        /// </summary>
        /// <param name="sm"></param>
        public void InsertSuchtmittel(Suchtmittel sm)
        {
            using (TORVANOREntities en = DT.GetNewEntities())
            {
                // The original model stays empty, so GetChanges reports every set value of the new
                // Suchtmittel as a change.
                DDSuchtmittel smModelOrig = new DDSuchtmittel();
                DDSuchtmittel smModelChanged = new DDSuchtmittel();
                smModelChanged.FromEntity(sm);

                string sChanges = smModelChanged.GetChanges(smModelOrig);

                string sChanges2 = "";
                sChanges2 = LogStaerkenChanges(smModelOrig, smModelChanged, sChanges2);
                sChanges2 = LogSubstanzUmrechnungChanges(smModelOrig, smModelChanged, sChanges2);

                #region RemoveEmptyLines
                // One Replace pass can leave doubled breaks: three CRLFs become two, so the loop
                // repeats until none remain.
                while (sChanges2.IndexOf("\r\n\r\n") != -1)
                    sChanges2 = sChanges2.Replace("\r\n\r\n", "\r\n");
                #endregion

                sChanges = sChanges.TrimEnd('\n', '\r');
                sChanges2 = sChanges2.TrimEnd('\n', '\r');

                // Nothing is logged when both texts are blank; inserts are logged with code 40,
                // updates with code 41.
                if (!String.IsNullOrWhiteSpace(sChanges2) || !String.IsNullOrWhiteSpace(sChanges))
                    Utils.LogWithNewEntities(smModelChanged.Bezeichnung +
                        "\r\n" + sChanges + sChanges2, 40, -1, -1);

                // This lock and save use the short-lived context created above, not the shared
                // property.
                lock (en)
                {
                    en.AddToSuchtmittel(sm);
                    en.SaveChanges();

                    #region Refresh StaerkeStueck

                    // After saving, the new StaerkeStueck rows are reloaded so store-generated
                    // values show up on the entity.
                    RefreshStaerkeStueck(sm);

                    #endregion
                }

            }
        }

        private static void RefreshStaerkeStueck(Suchtmittel sm)
        {
            // The refresh runs through the context the Suchtmittel is attached to, which may
            // differ from the one that saved it.
            var con = sm.GetContext();

            foreach (var item in sm.StaerkeStueck.ToList())
            {
                con.Refresh(RefreshMode.StoreWins, item);
            }
        }

        /// <summary>
        /// Update Suchtmittel
        /// </summary>
        /// <param name="sm"></param>
        public void UpdateSuchtmittel(Suchtmittel sm)
        {
            DDSuchtmittel smModelOrig = new DDSuchtmittel();
            using (TORVANOREntities en = DT.GetNewEntities())
            {
                // The stored state is read in a separate context with both child collections
                // loaded, so the original model holds the database values and not the edited
                // entity.
                Suchtmittel smOrig = en.Suchtmittel.FirstOrDefault(n => n.SuchtmittelNr == sm.SuchtmittelNr);

                smOrig.SubstanzUmrechnung.Load();
                smOrig.StaerkeStueck.Load();

                smModelOrig.FromEntity(smOrig);

            }

            DDSuchtmittel smModelChanged = new DDSuchtmittel();
            smModelChanged.FromEntity(sm);

            string sChanges = smModelChanged.GetChanges(smModelOrig);

            string sChanges2 = "";
            sChanges2 = LogStaerkenChanges(smModelOrig, smModelChanged, sChanges2);
            sChanges2 = LogSubstanzUmrechnungChanges(smModelOrig, smModelChanged, sChanges2);

            #region RemoveEmptyLines
            while (sChanges2.IndexOf("\r\n\r\n") != -1)
                sChanges2 = sChanges2.Replace("\r\n\r\n", "\r\n");
            #endregion

            // Unlike the insert path, both ends are trimmed here, because the two texts are joined
            // with an extra line break.
            sChanges = sChanges.Trim('\n', '\r');
            sChanges2 = sChanges2.Trim('\n', '\r');

            if (!String.IsNullOrWhiteSpace(sChanges2) || !String.IsNullOrWhiteSpace(sChanges))
                Utils.LogWithNewEntities((smModelOrig.Bezeichnung + "\r\n" +
                    sChanges + "\r\n" + sChanges2).Trim('\n', '\r'), 41, -1, -1);

            lock (en)
            {
                // ClientWins keeps the edited values and marks them as changes, so SaveChanges
                // writes them to the database.
                en.Refresh(RefreshMode.ClientWins, sm);
                en.SaveChanges();

                #region Refresh StaerkeStueck

                RefreshStaerkeStueck(sm);

                #endregion
            }
        }

        /// <summary>
        /// Only entries in the changed model are visited: an entry with EF_Id 0 or with no original
        /// of the same EF_Id is compared against a blank model, others against their original; each
        /// result ends with CRLF.
        /// </summary>
        private static string LogSubstanzUmrechnungChanges(DDSuchtmittel smModelOrig, DDSuchtmittel smModelChanged, string sChanges2)
        {
            for (int i = 0; i < smModelChanged.SubstanzUmrechnungListe.Count; i++)
            {
                if (smModelChanged.SubstanzUmrechnungListe[i].EF_Id == 0)
                    sChanges2 += smModelChanged.SubstanzUmrechnungListe[i].GetChanges(new DDSubstanzUmrechnung()) + "\r\n";
                else
                {
                    var ssOrig = smModelOrig.SubstanzUmrechnungListe.
                        FirstOrDefault(n => n.EF_Id == smModelChanged.SubstanzUmrechnungListe[i].EF_Id);

                    if (ssOrig != null)
                        sChanges2 += smModelChanged.SubstanzUmrechnungListe[i].GetChanges(ssOrig) + "\r\n";
                    else
                        sChanges2 += smModelChanged.SubstanzUmrechnungListe[i].GetChanges(new DDSubstanzUmrechnung()) + "\r\n";
                }
            }

            return sChanges2;
        }

        /// <summary>
        /// Works like LogSubstanzUmrechnungChanges for the strength list, matching originals by
        /// EF_Id.
        /// </summary>
        private static string LogStaerkenChanges(DDSuchtmittel smModelOrig, DDSuchtmittel smModelChanged, string sChanges2)
        {
            for (int i = 0; i < smModelChanged.StaerkenListe.Count; i++)
            {
                if (smModelChanged.StaerkenListe[i].EF_Id == 0)
                    sChanges2 += smModelChanged.StaerkenListe[i].GetChanges(new DDStaerkeStueck()) + "\r\n";
                else
                {
                    var ssOrig = smModelOrig.StaerkenListe.
                        FirstOrDefault(n => n.EF_Id == smModelChanged.StaerkenListe[i].EF_Id);
                    if (ssOrig != null)
                        sChanges2 += smModelChanged.StaerkenListe[i].GetChanges(ssOrig) + "\r\n";
                    else
                        sChanges2 += smModelChanged.StaerkenListe[i].GetChanges(new DDStaerkeStueck()) + "\r\n";

                }
            }
            return sChanges2;
        }

        /// <summary>
        /// Legt fehlende "Anbruch" Einträge für alle existierenden Suchtmittel an
        /// </summary>
        public void CreateOptionalAnbruch()
        {
            // Missing entries are added deactivated and saved in one SaveChanges call; the
            // returned text is not used.
            string res = "";
            using (TORVANOREntities en = DT.GetNewEntities())
            {
                CreateAnbruch(ref res, en, true, true);
                en.SaveChanges();
            }
        }

        /// <summary>
        /// Liefert einen String mit allen zusätzlich zu erzeugenden Anbruch-Datensätzen
        /// </summary>
        /// <returns></returns>
        public string GetOptionalAnbruchToDo()
        {
            string res = "";
            using (TORVANOREntities en = DT.GetNewEntities())
            {
                // Nothing is added to the entities, and RejectChanges discards the state the run
                // leaves in the context, so only the text is kept.
                res = CreateAnbruch(ref res, en, false, false);
                DT.RejectChanges(en);
                return res;
            }
        }

        private static string CreateAnbruch(ref string res, TORVANOREntities en, bool bAdd = false, bool bAddAsDeaktiviert = false)
        {
            // Only active finished-drug Suchtmittel are checked, each with its StaerkeStueck rows
            // loaded.
            foreach (var item in en.Suchtmittel.Include("StaerkeStueck").Where(n => n.Typ == (int)SuchtmittelTyp.FertigArzneiMittel && n.IstDeaktiviert == false).ToList())
            {
                var alleStaerkenAbschlag = item.StaerkeStueck.DistinctBy(n => n.Staerke).ToList();

                // Two copies of the current rows: colLoop stays unchanged as the reference, while
                // CreateStueckzahl inserts new rows into colLoop2.
                TObservableCollection<StaerkeStueck> colLoop = new TObservableCollection<StaerkeStueck>();
                colLoop.AddRange(item.StaerkeStueck);
                TObservableCollection<StaerkeStueck> colLoop2 = new TObservableCollection<StaerkeStueck>();
                colLoop2.AddRange(item.StaerkeStueck);

                foreach (var ss in BLL.SuchtmittelBO.CreateStueckzahl(colLoop2, 1, alleStaerkenAbschlag, item.EinheitStaerke).ToList())
                {
                    ss.IstNurAnbruch = true;
                    ss.IstAktiv = !bAddAsDeaktiviert;
                }

                // Different counts mean rows were added; e.g. strengths 10 and 20 with rows (10,1)
                // and (20,5) add (20,1), giving "Name: <display of 20>" in the text.
                if (colLoop.Count != colLoop2.Count)
                {
                    var ssList = colLoop2.Except(colLoop).ToList();
                    res += item.Bezeichnung + ": ";
                    foreach (var ssitem in ssList)
                    {
                        res += ssitem.StaerkeDisplay + ", ";

                        //  StandardAnbruch-Einträge für alle Neuen erstellen
                        if (bAdd)
                        {
                            // Only with bAdd does the new row join the entity's collection and so
                            // get saved by the caller.
                            item.StaerkeStueck.Add(ssitem);
                        }
                    }
                    res = res.TrimEnd(' ', ',') + "\r\n";
                    
                }
            }
            // Each product line ends with CRLF; the trailing one is removed from the whole text.
            return res.TrimEnd('\n', '\r');
        }

        /// <summary>
        /// For each distinct strength without a row of that strength and the given piece count, a
        /// new row is created, inserted into col in sorted position and also returned; strengths
        /// already covered produce nothing.
        /// </summary>
        public static List<StaerkeStueck> CreateStueckzahl(TObservableCollection<StaerkeStueck> col, int stueckzahl, List<StaerkeStueck> distinctStaerkeAngabe, string sStaerkeEinheit)
        {
            var newList = new List<StaerkeStueck>();
            foreach (var staerke in distinctStaerkeAngabe)
            {
                if (!col.Any(n => n.Staerke == staerke.Staerke && n.StueckZahl == stueckzahl))
                {
                    var ss = new StaerkeStueck();
                    ss.StaerkeNr = staerke.StaerkeNr;
                    ss.StueckZahl = stueckzahl;
                    ss.HatStueckZahl = true;
                    ss.LocalStaerkeEinheit = sStaerkeEinheit;
                    ss.StaerkeSet = staerke.Staerke;

                    SortedInsert(ss, col);
                    newList.Add(ss);
                }
            }
            return newList;
        }

        /// <summary>
        /// Sorts a copy including the new row by Staerke and then StueckZahl and inserts at that
        /// index; e.g. [(10,1),(20,5)] plus (20,1) inserts at 1. The result stays sorted only if
        /// lst already was.
        /// </summary>
        public static void SortedInsert(StaerkeStueck ss, TObservableCollection<StaerkeStueck> lst)
        {
            var tempList = lst.ToList();
            tempList.Add(ss);
            tempList = tempList.OrderBy(n => n.Staerke).ThenBy(n => n.StueckZahl).ToList();
            lst.Insert(tempList.IndexOf(ss), ss);
        }

        public List<string> GetAllPZNs()
        {
            // Goes through GetSuchtmittel, so a version change refreshes the cache first.
            var sms = GetSuchtmittel();

            var lstPZN = new List<string>();
            foreach (var sm in sms)
            {
                foreach (var ss in sm.StaerkeStueck)
                {
                    lstPZN.Add(ss.PZNFormatted);
                }

                foreach (var su in sm.SubstanzUmrechnung)
                {
                    lstPZN.Add(su.PZNFormatted);
                }
            }
            // PZNs shared by several rows are returned only once.
            return lstPZN.Distinct().ToList();
        }
    }
}

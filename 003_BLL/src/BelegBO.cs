/*
 * Manages vouchers (Beleg) and their positions through one Entity Framework object context: it
 * loads master data, numbers vouchers and journal entries, and creates or updates vouchers before
 * saving them. Most reads lock the context and refresh results with StoreWins, so entities show
 * database values instead of local edits. When a position's handed-out piece count differs from
 * whole packages, a companion Anbruch position is added on one linked Anbruch voucher. Lieferant
 * vouchers that pass DoCheckCanAddBelegConf also get a BelegConf record with original positions
 * for transfer back. Call SetBuchungsJahr first, because titles, number lookups and GetBelege read
 * a year that starts at 0.
 */
using DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DraleRia;
using BLL.Sonstige;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;

namespace BLL
{
    public class BelegBO
    {
        /// <summary>
        /// A null context makes this instance use the shared DT.ASEntities and tag it
        /// "DT.ASEntities". Otherwise the given context is tagged with this instance's UniqueId,
        /// which is source, an underscore and a new GUID, so source "X" gives "X_" followed by the
        /// GUID.
        /// </summary>
        public BelegBO(TORVANOREntities pEN, string source)
        {
            UniqueId = source + "_" + Guid.NewGuid().ToString();
            if (pEN == null)
            {
                en = DT.ASEntities;
                en.UniqueId = "DT.ASEntities";
            }
            else
            {
                en = pEN;
                en.UniqueId = UniqueId;
            }
        }

        /// <summary>
        /// Booking year read by GetBelegTitel, GetNextBelegNummer(BelegArt) and GetBelege. It stays
        /// 0 until SetBuchungsJahr is called.
        /// </summary>
        private int _Buchungsjahr;

        /// <summary>
        /// UniqueId
        /// </summary>
        public string UniqueId { get; set; }

        /// <summary>
        /// EntityContainer
        /// </summary>
        public DAL.TORVANOREntities en { get; set; }  // globales Datenbankmodel

        /// <summary>
        /// Types missing from the switch, such as Anbruch, leave Title null, and string
        /// concatenation treats null as empty, so the result is only the number and year part. For
        /// example, KundenBeleg number 12, not closed, gives "Kundenbeleg 12/" followed by the
        /// booking year; when closed it gives "Kundenbeleg ----/" and the year.
        /// </summary>
        public string GetBelegTitel(BelegArt belegart, int belegNummer, bool Abgeschlossen)
        {
            string Title = null;

            switch (belegart)
            {
                case BelegArt.KundenBeleg: Title = "Kundenbeleg "; break;
                case BelegArt.LieferantenBeleg: Title = "Lieferantenbeleg "; break;
                case BelegArt.ErsterfassungsBeleg: Title = "Ersterfassungsbeleg "; break;
                case BelegArt.EntsorgungsBeleg: Title = "Entsorgungsbeleg "; break;
                case BelegArt.KorrekturBeleg: Title = "Korrekturbeleg "; break;
                case BelegArt.KorrekturEntsorgungsBeleg: Title = "Korrektur-Entsorgungsbeleg "; break;
                case BelegArt.KorrekturErsterfassungsBeleg: Title = "Korrektur-Ersterfassungsbeleg "; break;
                case BelegArt.KorrekturKundenBeleg: Title = "Korrektur-Kundenbeleg "; break;
                case BelegArt.KorrekturLieferantenBeleg: Title = "Korrektur-Lieferantenbeleg "; break;
            }
            if (Abgeschlossen == true)
            {
                Title = Title + "----/" + GetBuchungsJahr().ToString();
            }
            else
            {
                Title = Title + belegNummer.ToString() + "/" + GetBuchungsJahr().ToString();
            }
            return Title;
        }

        /// <summary>
        /// Uses the stored booking year, so it depends on SetBuchungsJahr having been called.
        /// </summary>
        public int GetNextBelegNummer(BelegArt belegart)
        {
            int buchungsjahr = GetBuchungsJahr();
            return GetNextBelegNummer(belegart, buchungsjahr);
        }

        public int GetBuchungsJahr()
        {
            return this._Buchungsjahr;
        }

        public void SetBuchungsJahr(int jahr)
        {
            this._Buchungsjahr = jahr;
        }

        /// <summary>
        /// Returns the highest BelegNummer of the given type and year plus 1, or 1 when there is
        /// none. Gaps are not reused: existing numbers 1, 2 and 5 give 6.
        /// </summary>
        public  int GetNextBelegNummer(BelegArt belegart, int buchungsjahr)
        {
            int iBelegArt = (int)belegart;
            // The query is deferred, so Any and Max below each send their own database query.
            IQueryable<int> QI = en.Beleg.AsQueryable().Where(b => b.BelegArt == iBelegArt && b.Jahr == buchungsjahr).Select(b => b.BelegNummer);
            if (!QI.Any())
            {
                return 1;
            }
            else
            {
                return QI.Max() + 1;
            }
        }

        public List<Kunde> GetKunden()
        {
            List<Kunde> L = null;
            lock (en)
            {
                // ToList runs the query before sorting, so the sort happens in memory. Order:
                // active before deactivated (false sorts before true), then customers with a
                // non-empty NameDisplay, then Nachname, Vorname and SVNr.
                L = en.Kunde.AsQueryable().Select(k => k).ToList().OrderBy(n=>n.istDeaktiviert).ThenByDescending(n => (n.NameDisplay.Length > 0)).ThenBy(n => n.Nachname).ThenBy(n => n.Vorname).ThenBy(n => n.SVNr).ToList();
                // StoreWins replaces any unsaved local changes on these customers with the values
                // now in the database.
                en.Refresh(RefreshMode.StoreWins, L);
                return L;
            }
        }

        public List<Lieferant> GetLieferanten()
        {
            List<Lieferant> L = null;
            lock (en)
            {
                // Only the last OrderBy and its ThenBy calls set the order: active suppliers
                // first, then names that start with the fixed prefix, then by name.
                L = en.Lieferant.AsQueryable().OrderBy(l => l.Name).OrderBy(n => n.istDeaktiviert).ThenByDescending(n => n.Name.StartsWith("Herba")).ThenBy(n => n.Name).ToList();
                en.Refresh(RefreshMode.StoreWins, L);
            }
            return L;
        }

        public List<Suchtmittel> GetSuchtmittel()
        {
            lock (en)
            {
                // StaerkeStueck and SubstanzUmrechnung are loaded eagerly with each Suchtmittel,
                // sorted by Bezeichnung.
                IOrderedQueryable<Suchtmittel> qSucht = en.Suchtmittel.Include("StaerkeStueck").Include("SubstanzUmrechnung").AsQueryable().OrderBy(s => s.Bezeichnung);
                foreach (Suchtmittel s in qSucht.ToList())
                {
                    // The LastChanged bytes are reversed before BitConverter reads the first
                    // eight, so on a little-endian machine the first stored byte becomes the most
                    // significant one.
                    s.LLastChanged = BitConverter.ToInt64(s.LastChanged.AsEnumerable().Reverse().ToArray(), 0);
                    s.ResetCache();
                    // Refreshes the substance and both related collections from the store before
                    // the packaging names and EANs are computed from them.
                    en.Refresh(RefreshMode.StoreWins, s);
                    en.Refresh(RefreshMode.StoreWins, s.StaerkeStueck);
                    en.Refresh(RefreshMode.StoreWins, s.SubstanzUmrechnung);
                    s.TryGetAbpackungsBezeichnungen();
                    s.GetEANs();
                }
                // Runs the query a second time to build the returned list.
                return qSucht.ToList();
            }

        }

        /// <summary>
        /// Finds the StaerkeStueck with the same StaerkeStueckNr in this context, then loads its
        /// Suchtmittel and that substance's SubstanzUmrechnung. Returns null when lOther is null.
        /// </summary>
        public StaerkeStueck GetStaerkeStueck(StaerkeStueck lOther, bool bDetach)
        {
            if (lOther == null) { return null; }
            StaerkeStueck newStaerkeStueck = en.StaerkeStueck.FirstOrDefault(n => n.StaerkeStueckNr == lOther.StaerkeStueckNr);
            newStaerkeStueck.SuchtmittelReference.Load();
            newStaerkeStueck.Suchtmittel.SubstanzUmrechnung.Load();

            return newStaerkeStueck;
        }

        /// <summary>
        /// Loads the voucher with the same BelegNr into this context and refreshes it. JournalBO
        /// then loads the navigation properties of the voucher and of each of its positions.
        /// </summary>
        public Beleg GetBeleg(Beleg lOther)
        {
            if (lOther == null) { return null; }
            Beleg newBeleg = en.Beleg.FirstOrDefault(n => n.BelegNr == lOther.BelegNr);
            en.Refresh(RefreshMode.StoreWins, newBeleg);
            JournalBO.LoadAllBelegProperties(newBeleg);
            foreach(Position p in newBeleg.Position)
            {
                JournalBO.LoadAllPositionProperties(p);
            }
            return newBeleg;
        }

        /// <summary>
        /// Re-fetches by LieferantNr so the returned entity belongs to this context and holds
        /// current database values.
        /// </summary>
        public Lieferant GetLieferant(Lieferant lOther)
        {
            if (lOther == null) { return null; }
            Lieferant newLieferant = en.Lieferant.FirstOrDefault(n => n.LieferantNr == lOther.LieferantNr);
            en.Refresh(RefreshMode.StoreWins, newLieferant);
            return newLieferant;
        }

        /// <summary>
        /// Same pattern as GetLieferant, keyed by KundeNr.
        /// </summary>
        public Kunde GetKunde(Kunde lOther)
        {
            if (lOther == null) { return null; }
            Kunde newKunde = en.Kunde.FirstOrDefault(n => n.KundeNr == lOther.KundeNr);
            en.Refresh(RefreshMode.StoreWins, newKunde);
            return newKunde;
        }

        /// <summary>
        /// Same pattern as GetLieferant, keyed by BenutzerNr.
        /// </summary>
        public Benutzer GetBenutzer(Benutzer lOther)
        {
            if (lOther == null) { return null; }
            Benutzer newBenutzer = en.Benutzer.FirstOrDefault(n => n.BenutzerNr == lOther.BenutzerNr);
            en.Refresh(RefreshMode.StoreWins, newBenutzer);
            return newBenutzer;
        }

        #region Anbruch

        /// <summary>
        /// Works only on positions of Anbruch or KorrekturAnbruch vouchers; for any other type it
        /// returns null. It needs anbruchPos.Beleg to be loaded already. It follows the
        /// AnbruchHaupt link to the main position, refreshes that position and its voucher from the
        /// store, and makes sure its Beleg and StaerkeStueck are loaded.
        /// </summary>
        public Position GetCorrelatingHauptPosition(Position anbruchPos)
        {
            Position res = null;

            if ((((BelegArt)anbruchPos.Beleg.BelegArt == BelegArt.Anbruch) || ((BelegArt)anbruchPos.Beleg.BelegArt == BelegArt.KorrekturAnbruch)))
            {
                var IIIAnbruchPosType = this.GetCorrelatingAnbruchType((BelegArt)anbruchPos.Beleg.BelegArt).Value;
                if (anbruchPos != null)
                {
                    if (!anbruchPos.AnbruchHauptReference.IsLoaded)
                        anbruchPos.AnbruchHauptReference.Load();
                    res = anbruchPos.AnbruchHaupt;
                }

                if (res != null)
                {
                    res.GetContext().Refresh(RefreshMode.StoreWins, res);
                    if(res.Beleg != null) { 
                        res.GetContext().Refresh(RefreshMode.StoreWins, res.Beleg);
                    }
                    if (!res.BelegReference.IsLoaded)
                        res.BelegReference.Load();
                    if (!res.StaerkeStueckReference.IsLoaded)
                        res.StaerkeStueckReference.Load();
                }
            }
            return res;
        }

        /// <summary>
        /// Mirror of GetCorrelatingHauptPosition for KundenBeleg and KorrekturKundenBeleg
        /// positions. It loads the voucher first, because the type check reads it, then follows
        /// AnbruchPosition and loads the target in the same way.
        /// </summary>
        public Position GetCorrelatingAnbruchPosition(Position hauptPosition)
        {
            Position res = null;
            if (!hauptPosition.BelegReference.IsLoaded)
                hauptPosition.BelegReference.Load();
            if (
                ((BelegArt)hauptPosition.Beleg.BelegArt == BelegArt.KundenBeleg) ||
                ((BelegArt)hauptPosition.Beleg.BelegArt == BelegArt.KorrekturKundenBeleg)
               )
            {
                var IIIAnbruchPosType = this.GetCorrelatingAnbruchType((BelegArt)hauptPosition.Beleg.BelegArt).Value;
                if (hauptPosition != null)
                {
                    if (!hauptPosition.AnbruchPositionReference.IsLoaded)
                        hauptPosition.AnbruchPositionReference.Load();
                    res = hauptPosition.AnbruchPosition;
                }
                if (res != null)
                {
                    res.GetContext().Refresh(RefreshMode.StoreWins, res);
                    if (res.Beleg != null)
                    {
                        res.GetContext().Refresh(RefreshMode.StoreWins, res.Beleg);
                    }
                    if (!res.BelegReference.IsLoaded)
                        res.BelegReference.Load();
                    if (!res.StaerkeStueckReference.IsLoaded)
                        res.StaerkeStueckReference.Load();
                }
            }
            return res;
        }

        /// <summary>
        /// Maps in both directions: a Kunden voucher type to its Anbruch type and back, with
        /// correction types kept as correction types. Any other type gives null. Both callers check
        /// for one of the four types before they use .Value.
        /// </summary>
        private BelegArt? GetCorrelatingAnbruchType(BelegArt ba)
        {
            if (ba == BelegArt.KundenBeleg)
            {
                return BelegArt.Anbruch;
            }
            if (ba == BelegArt.KorrekturKundenBeleg)
            {
                return BelegArt.KorrekturAnbruch;
            }
            if (ba == BelegArt.Anbruch)
            {
                return BelegArt.KundenBeleg;
            }
            if (ba == BelegArt.KorrekturAnbruch)
            {
                return BelegArt.KorrekturKundenBeleg;
            }
            return default(BelegArt?);
        }



        #endregion

        /// <summary>
        /// Returns null when no Suchtmittel is given; otherwise a package is needed for everything
        /// that is not a substance.
        /// </summary>
        public bool? IsPackungNeeded(Suchtmittel suchtmittel)
        {
            if (suchtmittel != null)
            {
                return (!suchtmittel.IsSubstanz);
            }
            return default(bool?);
        }

        /// <summary>
        /// Positions are handled in PositionsNummer order and each takes the next journal number.
        /// An Anbruch position takes the number right after its main position: starting at 100,
        /// position A with an Anbruch and position B without one give A=100, Anbruch=101, B=102.
        /// All Anbruch positions of this voucher share one Anbruch voucher, created when the first
        /// one is needed.
        /// </summary>
        public void AddBelegAndSave(Beleg beleg, List<Position> positionen, Benutzer signator, List<Tuple<string, decimal, string, int>> lstSAPPos, string customerID)
        {
            int nextJournalNumber = GetNextJournalNummer();
            Beleg anbruchBeleg = null;
            foreach (Position p in positionen.OrderBy(n => n.PositionsNummer).ToList())
            {
                p.JournalNummer = nextJournalNumber++;
                // Anbruch hier
                if (p.StaerkeStueck != null)
                {
                    // An opened-package entry is needed when the handed-out piece count differs
                    // from whole packages, comparing absolute values, and an opened-package variant
                    // is allowed and available. Example: Menge 2 with
                    // StueckZahl 10 is 20 pieces, so AbgabeStueck 15 triggers one.
                    if (p.AbgabeStueck.HasValue && (Decimal)Math.Abs(p.AbgabeStueck.Value) != Math.Abs(p.Menge * p.StaerkeStueck.StueckZahl.Value) && GetAnbruch(p) != null)
                    {
                        if (anbruchBeleg == null)
                        {
                            anbruchBeleg = EntityObjectFactory.CreateBeleg();
                            
                            SetAnbruchsBelegProperties(beleg, signator, anbruchBeleg);

                            en.AddToBeleg(anbruchBeleg);
                        }

                        Position anbruchPosition = EntityObjectFactory.CreatePosition();
                        // Negative whole-package pieces minus the handed-out pieces: Menge 2,
                        // StueckZahl 10 and AbgabeStueck -15 give -20 - (-15) = -5.
                        anbruchPosition.Menge = (-1) * p.Menge * p.StaerkeStueck.StueckZahl.Value - p.AbgabeStueck.Value;
                        anbruchPosition.JournalNummer = nextJournalNumber++;
                        anbruchPosition.Bemerkung = "Anbruch zu " + beleg.BelegText;
                        anbruchPosition.Erfasser = beleg.Erfasser;
                        anbruchPosition.Sig_Erfasser_Datum = beleg.Sig_Erfasser_Datum;
                        anbruchPosition.AnbruchHaupt = p;
                        if (signator != null)
                        {
                            anbruchPosition.Signator = signator;
                            anbruchPosition.Sig_Signator_Datum = DateTime.Now;
                        }
                        IEnumerable<StaerkeStueck> ChangableStaerkeStueck = GetAnbruchStaerkeStueck(p);
                        // GetAnbruch(p) in the condition above already found at least one matching
                        // Anbruch strength, so First has an element to return.
                        anbruchPosition.StaerkeStueck = ChangableStaerkeStueck.First();
                        anbruchBeleg.Position.Add(anbruchPosition);
                    }
                }
                // The main position is added to the voucher whether or not an Anbruch was created
                // for it.
                beleg.Position.Add(p);
            }
            en.AddToBeleg(beleg);

            // The only SaveChanges for this call happens in AddBelegConf_Impl, so the voucher, the
            // Anbruch voucher and any BelegConf are written together.
            AddBelegConf_Impl(beleg, lstSAPPos, customerID);

        }

        /// <summary>
        /// Saves even when no BelegConf was added. Returns the highest BelegConfNr on the voucher
        /// after saving, or -1 if it has none.
        /// </summary>
        public int AddBelegConf_Impl(Beleg beleg, List<Tuple<string, decimal, string, int>> lstSAPPos, string customerID)
        {
            // Rücktransfer über die SAP-Schnittstelle

            if (DoCheckCanAddBelegConf(beleg))
            {
                AddBelegConfAndOrigPositionen(beleg, lstSAPPos, customerID);
            }
            lock (en)
            {
                en.SaveChanges();
            }
            if (beleg.BelegConf != null && beleg.BelegConf.Count > 0)
            {
                return beleg.BelegConf.OrderByDescending(n => n.BelegConfNr).FirstOrDefault().BelegConfNr;
            }
            return -1;
        }

        /// <summary>
        /// True only for a non-documentation LieferantenBeleg whose supplier name contains the
        /// fixed text (checked in lower case) and whose Auftragsnummer is exactly 10 characters,
        /// all numeric, and only outside training mode. char.IsNumber also accepts Unicode numeric
        /// characters other than 0-9.
        /// </summary>
        private static bool DoCheckCanAddBelegConf(Beleg beleg)
        {
            if (!string.IsNullOrWhiteSpace(beleg.Auftragsnummer))
            {
                if (beleg.BelegArt == (int)BelegArt.LieferantenBeleg && beleg.IstDokuBeleg == false)
                {
                    if (beleg.Lieferant != null && beleg.Lieferant.Name.ToLower().Contains("herba") == true && beleg.Auftragsnummer.Length == 10)
                    {
                        if (beleg.Auftragsnummer.ToCharArray().All(n => char.IsNumber(n)))
                        {
                            if (DALFixwerte.UebungsModus == false)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The new BelegConf starts with status ZuBuchen and no confirmation date, and takes the
        /// delivery and warehouse job numbers from the voucher. It is only added to the context;
        /// the caller saves it.
        /// </summary>
        public void AddBelegConfAndOrigPositionen(Beleg beleg, List<Tuple<string, decimal, string, int>> lstSAPPos, string customerID)
        {
            BelegConf belConf = new BelegConf();
            belConf.Beleg = beleg;
            belConf.BuchungsDatum = DateTime.Now;
            belConf.ConfDatum = default(DateTime?);
            belConf.DeliveryNumber = beleg.Auftragsnummer;
            belConf.WarehouseJobNumber = beleg.LagerAuftragsNummer;
            belConf.ConfStatus = (int)BelConfStatus.ZuBuchen;
            belConf.CustomerId = customerID; // Service ID
            en.AddToBelegConf(belConf);

            this.AddBelegConfOrigPositionenOnly(lstSAPPos, belConf);
        }

        /// <summary>
        /// Each tuple maps Item1 to PZN, Item2 to Menge, Item3 to Bezeichnung and Item4 to
        /// OrigPosNr. A null list adds nothing, which is how UpdateBelegAndSave creates a BelegConf
        /// with no original positions.
        /// </summary>
        public void AddBelegConfOrigPositionenOnly(List<Tuple<string, decimal, string, int>> lstSAPPos, BelegConf belConf)
        {
            if (lstSAPPos != null)
            {
                foreach (Tuple<string, decimal, string, int> t in lstSAPPos)
                {
                    BelegOrigPosition origPos = new BelegOrigPosition();
                    origPos.BelegConf = belConf;
                    belConf.BelegOrigPosition.Add(origPos);
                    origPos.PZN = t.Item1;
                    origPos.Menge = t.Item2;
                    origPos.Bezeichnung = t.Item3;
                    origPos.OrigPosNr = t.Item4;
                    en.AddToBelegOrigPosition(origPos);
                }
            }
        }

        /// <summary>
        /// Journal numbers are shared by positions and closings (Abschluss), so the next one is
        /// above the highest in either table: highest Abschluss 40 and highest Position 57 give 58,
        /// and empty tables give 1. It reads DT.ASEntities, not the instance context, so positions
        /// added but not yet saved in en are not counted.
        /// </summary>
        public static int GetNextJournalNummer()
        {
            int nextNumber = 1;
            int? maxAbschlussPos = null;
            int? maxPos = null;// numbers are written on positions and abschluesse
            if (DT.ASEntities.Abschluss.Select(p => p.JournalNummer).Any())
            {
                maxAbschlussPos = DT.ASEntities.Abschluss.Select(p => p.JournalNummer).Max();
            }

            if (DT.ASEntities.Position.Select(p => p.JournalNummer).Any())
            {
                maxPos = DT.ASEntities.Position.Select(p => p.JournalNummer).Max();
            }
            if (maxPos.HasValue && maxAbschlussPos.HasValue)
            {
                nextNumber = Math.Max(maxAbschlussPos.Value, maxPos.Value) + 1;
            }
            else if (maxPos.HasValue && !maxAbschlussPos.HasValue)
            {
                nextNumber = maxPos.Value + 1;
            }
            else if (!maxPos.HasValue && maxAbschlussPos.HasValue)
            {
                nextNumber = maxAbschlussPos.Value + 1;
            }
            else
            {
                nextNumber = 1;
            }
            return nextNumber;
        }

        /// <summary>
        /// The Anbruch voucher is a correction type exactly when the main voucher is one. It copies
        /// the main voucher's number, dates, year, recorder and Korrigiert flag, links back through
        /// AnbruchHaupt, and takes a signature only when a signator is given.
        /// </summary>
        private static void SetAnbruchsBelegProperties(Beleg beleg, Benutzer signator, Beleg anbruchBeleg)
        {
            if (Beleg.IsNotKorrBeleg(beleg.BelegArt))
            {
                anbruchBeleg.BelegArt = (int) BelegArt.Anbruch;
            }
            else
            {
                anbruchBeleg.BelegArt = (int)BelegArt.KorrekturAnbruch;
            }
            anbruchBeleg.BelegNummer = beleg.BelegNummer;
            anbruchBeleg.Datum = beleg.Datum;
            anbruchBeleg.Jahr = beleg.Jahr;
            anbruchBeleg.ErfassungsDatum = beleg.ErfassungsDatum;
            anbruchBeleg.Erfasser = beleg.Erfasser;
            anbruchBeleg.Sig_Erfasser_Datum = beleg.Sig_Erfasser_Datum;
            anbruchBeleg.Korrigiert = beleg.Korrigiert;
            anbruchBeleg.AnbruchHaupt = beleg;
            CopyFieldsToAnbruchsBeleg(beleg, anbruchBeleg);
            if (signator != null)
            {
                anbruchBeleg.Signator = signator;
                anbruchBeleg.Sig_Signator_Datum = DateTime.Now;
            }
        }

        /// <summary>
        /// Used both when an Anbruch voucher is created and when one is updated, so the customer,
        /// supplier and reference numbers match the main voucher.
        /// </summary>
        private static void CopyFieldsToAnbruchsBeleg(Beleg beleg, Beleg anbruchBeleg)
        {
            anbruchBeleg.Kunde = beleg.Kunde;
            anbruchBeleg.Lieferant = beleg.Lieferant;
            anbruchBeleg.Auftragsnummer = beleg.Auftragsnummer;
            anbruchBeleg.LagerAuftragsNummer = beleg.LagerAuftragsNummer;
            anbruchBeleg.SGVignetteNummer = beleg.SGVignetteNummer;
            anbruchBeleg.RezeptNummer = beleg.RezeptNummer;
        }

        public void UpdateBelegAndSave(Beleg beleg, List<Position> positionen, Benutzer signator)
        {
            // The start value follows both GetNextJournalNummer and the positions of this
            // context.
            int nextJournalNumber = GetNextJournalNummer();
            // Positions added to this context but not yet saved are counted here, so new numbers
            // do not collide with them.
            if (en.Position.Any())
            {
                nextJournalNumber = Math.Max(nextJournalNumber, en.Position.Select(p => p.JournalNummer).Max() + 1);
            }

            // new ones get created within this list:
            List<Position> PosToEdit = positionen.Where(n => beleg.Position.Contains(n)).ToList();

            // Anbruchhandling: Wir lehnen uns was die Inventarerstellung angeht an die Abschlußbestätigung an
            // deshalb können wir hier im Vergleich zum Original-Anbruchhandling das Handling auf Positionsebene verfeinern.

            // Update Positions
            if (!beleg.AnbruchBelegReference.IsLoaded)
                beleg.AnbruchBelegReference.Load();
            Beleg anbruchBeleg = beleg.AnbruchBeleg;
            foreach (Position p in PosToEdit)
            {
                // anbruchBeleg is passed by reference, so an Anbruch voucher created for one
                // position is reused for the positions that follow.
                CreateOrUpdateAnbruchBelegIfNecessary(beleg, p, signator, ref nextJournalNumber, ref anbruchBeleg);
            }
            // change signature if necessary:
            if (anbruchBeleg != null)
            {
                // The Anbruch voucher and all of its positions take the main voucher's signator
                // and signature date, which replaces the null signator used when one is created
                // during this update.
                anbruchBeleg.Signator = beleg.Signator;
                anbruchBeleg.Sig_Signator_Datum = beleg.Sig_Signator_Datum;
                CopyFieldsToAnbruchsBeleg(beleg, anbruchBeleg);

                foreach (Position p in anbruchBeleg.Position.ToList())
                {
                    p.Signator = beleg.Signator;
                    p.Sig_Signator_Datum = beleg.Sig_Signator_Datum;
                }
            }

            //Delete surplus Positions if necessary:
            if (positionen.Where(n => !beleg.Position.Contains(n)).ToList().Count > 0)
            {
                // Thrown before SaveChanges, so this call writes nothing to the database.
                throw new Exception("PositionCountChangedAfterEditException");
            }

            beleg.AnbruchBeleg = anbruchBeleg;

            //Delete if any (Selbstverständlich nur Positionen ohne Signatur):
            if (en.Position.AsQueryable().Where(n => n.Beleg.BelegNr == beleg.BelegNr).ToList().Where(n => !positionen.Any(m => m.PositionNr == n.PositionNr)).ToList().Count > 0)
            {
                throw new Exception("PositionsToDeleteAfterEditException");
            }

            // With no BelegConf yet, one is created. If none is Gebucht or Storniert and at least
            // one is in Fehler or ComAbgebrochenBekannt, every open record is marked
            // ManuellBehandelt and a new one is added. Otherwise nothing changes.
            if (DoCheckCanAddBelegConf(beleg))
            {
                beleg.BelegConf.Load();
                beleg.GetContext().Refresh(RefreshMode.StoreWins, beleg.BelegConf);

                if (beleg.BelegConf.Count == 0)
                {
                    AddBelegConfAndOrigPositionen(beleg, null, DraleRia.Fixwerte.Parameter.WebserviceIDF);
                }
                else if (!beleg.BelegConf.Any(n => n.ConfStatus == (int)BelConfStatus.Gebucht || n.ConfStatus == (int)BelConfStatus.Storniert))
                {
                    // unter Konkurrenzbedingungen Datensätze entfernen, die eine andere Processing-ID erhalten haben
                    if (beleg.BelegConf.Any(n => n.ConfStatus == (int)BelConfStatus.Fehler  || n.ConfStatus == (int)BelConfStatus.ComAbgebrochenBekannt)) 
                    {
                        foreach (BelegConf bc in beleg.BelegConf)
                        {
                            if (bc.ConfStatus == (int)Sonstige.BelConfStatus.ZuBuchen 
                                || bc.ConfStatus == (int)Sonstige.BelConfStatus.Fehler 
                                || bc.ConfStatus == (int)Sonstige.BelConfStatus.Rueckgemeldet 
                                || bc.ConfStatus == (int)Sonstige.BelConfStatus.ComAbgebrochen 
                                || bc.ConfStatus == (int)Sonstige.BelConfStatus.ComAbgebrochenBekannt)
                            {
                                // The stored procedure writes the status directly to the database;
                                // the StoreWins refresh then copies it into the tracked entity so
                                // SaveChanges does not write the old status back.
                                SPAccess.BelegConfSetBelegStatus(bc.BelegConfNr, (int)Sonstige.BelConfStatus.ManuellBehandelt);
                                bc.GetContext().Refresh(RefreshMode.StoreWins, bc);
                            }
                        }
                        AddBelegConfAndOrigPositionen(beleg, null, DraleRia.Fixwerte.Parameter.WebserviceIDF);
                    }
                }
            }

            lock (en)
            {
                en.SaveChanges();
            } // End Lock

            // Reset only after SaveChanges returns without an exception.
            beleg.TempSignaturAufgehoben = false;
        }



        /// <summary>
        /// Three outcomes. If the pieces differ from whole packages and an Anbruch strength exists,
        /// the Anbruch position is created or updated. If the pieces match again and an Anbruch
        /// position exists, that position is deleted, and its voucher too once it is empty.
        /// Otherwise nothing changes. A new Anbruch voucher gets no signator here;
        /// UpdateBelegAndSave copies the signature afterwards.
        /// </summary>
        private void CreateOrUpdateAnbruchBelegIfNecessary(Beleg beleg, Position p, Benutzer signator, ref int nextJournalNr, ref Beleg anbruchBeleg)
        {
            if (p.AbgabeStueck.HasValue)
            {
                // Needs p.StaerkeStueck and its StueckZahl, because .Value is read directly.
                bool NeedsPossibleNewAnbruchPosition = ((decimal)Math.Abs(p.AbgabeStueck.Value) != Math.Abs(p.Menge * p.StaerkeStueck.StueckZahl.Value));
                Position AnbruchPosition = GetCorrelatingAnbruchPosition(p);
                Tuple<StaerkeStueck, decimal> Tuple = GetAnbruch(p);

                // Anbruchposition soll gelöscht bzw. wegen Rücknahme der Anbruchpflicht so abgeändert werden:
                bool NeedsDeletingAnbruch = ((decimal)Math.Abs(p.AbgabeStueck.Value) == Math.Abs(p.Menge * p.StaerkeStueck.StueckZahl.Value) && AnbruchPosition != null);
                if (NeedsPossibleNewAnbruchPosition && Tuple != null)
                {
                    if (anbruchBeleg == null)
                    {
                        // Anbruch erstellen / einfügen 
                        anbruchBeleg = EntityObjectFactory.CreateBeleg();
                        SetAnbruchsBelegProperties(beleg, null, anbruchBeleg);
                        AnbruchPosition = EntityObjectFactory.CreatePosition();
                        anbruchBeleg.Position.Add(AnbruchPosition);
                        en.AddToBeleg(anbruchBeleg);
                    }
                    else if (AnbruchPosition == null)
                    {
                        AnbruchPosition = EntityObjectFactory.CreatePosition();
                        anbruchBeleg.Position.Add(AnbruchPosition);
                    }
                    else
                    {
                        anbruchBeleg = AnbruchPosition.Beleg;
                    }
                    // An existing Anbruch position keeps its journal number; only a new one
                    // (number 0) takes the next number.
                    if (AnbruchPosition.JournalNummer == 0)
                    {
                        AnbruchPosition.JournalNummer = nextJournalNr++;
                    }
                    AnbruchPosition.Bemerkung = "Anbruch zu " + beleg.BelegText;
                    AnbruchPosition.Erfasser = beleg.Erfasser;
                    AnbruchPosition.Sig_Erfasser_Datum = beleg.Sig_Erfasser_Datum;
                    AnbruchPosition.StaerkeStueck = Tuple.Item1;
                    AnbruchPosition.Menge = Tuple.Item2;
                }
                else if (NeedsDeletingAnbruch)
                {
                    // The position's voucher is loaded first, so the position can be removed from
                    // it and the now-empty voucher can be found.
                    if (!AnbruchPosition.BelegReference.IsLoaded)
                    {
                        AnbruchPosition.BelegReference.Load();
                    }
                    Beleg anbruchPosBeleg = AnbruchPosition.Beleg;
                    anbruchPosBeleg.Position.Remove(AnbruchPosition);
                    en.DeleteObject(AnbruchPosition);
                    if (anbruchPosBeleg.Position.Count == 0)
                    {
                        en.DeleteObject(anbruchPosBeleg);
                    }
                }
            }
        }

        /// <summary>
        /// Version for values not yet held in a Position. It returns null unless the strength has a
        /// piece count, the substance allows Anbruch and AbgabeStueck is set. Menge 1, StueckZahl
        /// 20 and AbgabeStueck -7 give -20 + 7 = -13.
        /// </summary>
        public static Tuple<StaerkeStueck, decimal> GetAnbruch(decimal Menge, StaerkeStueck ss, decimal? AbgabeStueck)
        {
            if (!ss.HatStueckZahl || !ss.Suchtmittel.IstAnbruchZulaessig || !AbgabeStueck.HasValue)
            {//Voraussetzung für Anbruchlogik
                return null;
            }

            StaerkeStueck anbruchStaerkeStueck = GetAnbruchStaerkeStueck(ss.Suchtmittel.StaerkeStueck, ss).FirstOrDefault();
            if (anbruchStaerkeStueck == null)
            {
                return null;
            }
            decimal anbruchMenge = -1 * Menge * ss.StueckZahl.Value - AbgabeStueck.Value;
            return new Tuple<StaerkeStueck, decimal>(anbruchStaerkeStueck, anbruchMenge);
        }

        /// <summary>
        /// Checks only that the substance allows Anbruch. p.AbgabeStueck and StueckZahl must be
        /// set, which callers in this class ensure by checking AbgabeStueck.HasValue first.
        /// </summary>
        public static Tuple<StaerkeStueck, decimal> GetAnbruch(Position p)
        {
            if (p.StaerkeStueck.Suchtmittel.IstAnbruchZulaessig == false)
            {
                return null;
            }
            StaerkeStueck anbruchStaerkeStueck = GetAnbruchStaerkeStueck(p).FirstOrDefault();
            if (anbruchStaerkeStueck == null)
            {
                return null;
            }
            decimal anbruchMenge = -1 * p.Menge * p.StaerkeStueck.StueckZahl.Value - p.AbgabeStueck.Value;
            return new Tuple<StaerkeStueck, decimal>(anbruchStaerkeStueck, anbruchMenge);
        }

        private static IEnumerable<StaerkeStueck> GetAnbruchStaerkeStueck(Position p)
        {
            return GetAnbruchStaerkeStueck(p.StaerkeStueck.Suchtmittel.StaerkeStueck, p.StaerkeStueck);
        }

        /// <summary>
        /// Selects strength entries of the same substance that report IsAnbruch and have the same
        /// Staerke. The query is lazy and runs when the result is enumerated.
        /// </summary>
        private static IEnumerable<StaerkeStueck> GetAnbruchStaerkeStueck(EntityCollection<StaerkeStueck> ECss, StaerkeStueck ss)
        {
            return ECss.Where(pg => pg.IsAnbruch() && pg.Staerke == ss.Staerke);
        }

        /// <summary>
        /// Types not listed, such as Anbruch, give an empty string.
        /// </summary>
        public string GetBelegKuerzel(BelegArt _BelegArt)
        {
            string strBelegKuerzel;
            switch (_BelegArt)
            {
                case BelegArt.KundenBeleg: strBelegKuerzel = "Aus"; break;
                case BelegArt.LieferantenBeleg: strBelegKuerzel = "Ein"; break;
                case BelegArt.EntsorgungsBeleg: strBelegKuerzel = "Ent"; break;
                case BelegArt.ErsterfassungsBeleg: strBelegKuerzel = "Erst"; break;
                case BelegArt.KorrekturEntsorgungsBeleg: strBelegKuerzel = "KorrEnt"; break;
                case BelegArt.KorrekturErsterfassungsBeleg: strBelegKuerzel = "KorrErst"; break;
                case BelegArt.KorrekturKundenBeleg: strBelegKuerzel = "KorrAus"; break;
                case BelegArt.KorrekturLieferantenBeleg: strBelegKuerzel = "KorrEin"; break;
                case BelegArt.KorrekturBeleg: strBelegKuerzel = "Korr"; break;
                default: strBelegKuerzel = ""; break;
            }
            return strBelegKuerzel;
        }

        /// <summary>
        /// A position can be deleted only if it is not cancelled (Storniert), not on an Anbruch
        /// voucher, and unsigned.
        /// </summary>
        public bool IsPositionDeletable(Position p)
        {
            return !(p.Storniert || this.IsBelegAnbruch(p.Beleg) || p.Signator != null);
        }

        /// <summary>
        /// Anbruch, KorrekturAnbruch, KorrekturKundenBeleg and KorrekturLieferantenBeleg are
        /// read-only; the other correction types stay editable.
        /// </summary>
        public bool IsBelegEditable(Beleg b)
        {
            BelegArt ba = (BelegArt)b.BelegArt;
            return !(ba == BelegArt.Anbruch || ba == BelegArt.KorrekturAnbruch || ba == BelegArt.KorrekturKundenBeleg || ba == BelegArt.KorrekturLieferantenBeleg);
        }

        public bool IsPositionEditable(Position p)
        {
            return !p.Storniert && IsBelegEditable(p.Beleg);
        }

        /// <summary>
        /// Compares the voucher with the latest closing of any kind; with no closing it is never
        /// locked. On the closing's own day, an Inventur locks the voucher when its highest journal
        /// number is at most JournalNummerBis: with JournalNummerBis 500, a highest number of 480
        /// locks it and 520 does not. A year-end closing locks by year. On other days an Inventur
        /// locks vouchers dated before it.
        /// </summary>
        public bool IsLockedByAbschluss(Beleg b)
        {
            var abschlussBo = BusinessObjectFactory.CreateJahresAbschlussBO();
            var LastAbschluss = abschlussBo.GetDateOfLastAnyAbschluss();
            if (LastAbschluss == null)
            {
                return false;
            }
            DateTime? dtLastClosingDate = LastAbschluss.Abschlussdatum;
            if (dtLastClosingDate.HasValue && dtLastClosingDate.Value.Date == b.Datum)
            {
                int maxJNbOfThatDay = b.Position.Max(n => n.JournalNummer);
                if (LastAbschluss.Abschluss.Typ == (int)AbschlussTyp.Inventur)
                {
                    return (maxJNbOfThatDay <= LastAbschluss.Abschluss.JournalNummerBis);
                }
                else
                {
                    return b.Jahr <= LastAbschluss.Abschluss.Jahr;
                }
            }
            else if (LastAbschluss.Abschluss.Typ == (int)AbschlussTyp.Inventur)
            {
                return b.Datum < LastAbschluss.Abschlussdatum;
            }
            else
            {
                return b.Jahr <= LastAbschluss.Abschluss.Jahr;
            }
        }

        public bool IsBelegAnbruch(Beleg b)
        {
            return (b.BelegArt == (int)BelegArt.Anbruch || b.BelegArt == (int)BelegArt.KorrekturAnbruch);
        }

        /// <summary>
        /// Returns every voucher of the booking year without refreshing them, so entities already
        /// tracked keep their local values.
        /// </summary>
        public List<Beleg> GetBelege()
        {

            int Jahr = GetBuchungsJahr();
            List<Beleg> L = null;
            lock (en)
            {

                L = en.Beleg.Where(n => n.Jahr == Jahr).ToList();

            } // Endlock

            return L;
        }

        

        /// <summary>
        /// Counts BelegConf records still waiting for transfer (ZuBuchen) or that failed (Fehler).
        /// </summary>
        public int GetRuecktransferCount()
        {
            return en.BelegConf.Where(n => n.ConfStatus == (int)BelConfStatus.ZuBuchen || n.ConfStatus == (int)BelConfStatus.Fehler).Count();
        }
    }
}

/*
 * Reads, sorts, saves, deletes and checks Kunde and Lieferant records through one context: the one
 * passed in, or the shared DT.ASEntities. The list properties query under a lock on that context
 * and then refresh their results from the store, so unsaved local edits on those objects are
 * overwritten. Insert, update and delete mark one object and pass it to
 * DT.DetectSingleObjectChangesAndSave; deletes then write a log entry. The Validate and Check
 * methods look for Beleg rows or conflicting records before such changes.
 */
using System.Collections.Generic;
using System.Linq;
using DAL;
using System.Data;
using System.Data.Objects;
using System.Windows;
using System;

namespace BLL
{
    public class GeschaeftspartnerBO
    {
        /// <summary>
        /// A null context falls back to the shared DT.ASEntities, so such instances share tracked
        /// objects with every other user of that context.
        /// </summary>
        public GeschaeftspartnerBO(TORVANOREntities pEN)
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
        /// Sorting runs in the query: active entries come first because false sorts before true,
        /// then Nachname, Vorname and SVNr. Refresh with StoreWins then overwrites the tracked
        /// objects with store values. The lock on en serializes this with other code that locks the
        /// same context.
        /// </summary>
        public List<Kunde> Kunden
        {
            get
            {
                List<Kunde> result = null;
                lock (en)
                {
                    result = en.Kunde.AsQueryable().Select(k=>k)
                        .OrderBy(n => n.istDeaktiviert).ThenBy(n => n.Nachname).ThenBy(n => n.Vorname).ThenBy(n => n.SVNr).ToList();
                    en.Refresh(RefreshMode.StoreWins, result);
                }
                return result;
            }
        }

        /// <summary>
        /// ToList comes before the ordering, so the sort runs in memory on loaded objects, where
        /// NameDisplay can be read. Entries with a non-empty NameDisplay come first.
        /// </summary>
        public List<Kunde> KundenAlphabetischEinsortiert
        {
            get
            {
                List<Kunde> result = null;
                lock (en)
                {
                    result = en.Kunde.AsQueryable().Select(k => k).ToList()
                        .OrderByDescending(n => n.NameDisplay.Length > 0).ThenBy(n => n.Nachname).ThenBy(n => n.Vorname).ThenBy(n => n.SVNr).ToList();
                    en.Refresh(RefreshMode.StoreWins, result);
                }
                return result;
            }
        }

        public List<Lieferant> Lieferanten
        {
            get
            {
                List<Lieferant> result = null;
                lock (en)
                {
                    // Active suppliers come first, then those whose name starts with the fixed
                    // prefix, then the rest by name.
                    result = en.Lieferant.AsQueryable().Select(l => l)
                        .OrderBy(n => n.istDeaktiviert).ThenByDescending(n => n.Name.StartsWith("Herba")).ThenBy(n => n.Name).ToList();
                    en.Refresh(RefreshMode.StoreWins, result);
                }
                return result;
            }
        }

        /// <summary>
        /// Re-sorts the whole Lieferanten result by name only, which drops the active-first and
        /// prefix grouping.
        /// </summary>
        public List<Lieferant> LieferantenNormalSortiert
        {
            get
            {
                return Lieferanten.OrderBy(n => n.Name).ToList();
            }
        }

        /// <summary>
        /// Refresh with ClientWins keeps the object's current values but takes the store's values
        /// as originals. Every property that differs from the store is therefore saved.
        /// </summary>
        public void UpdateKunde(Kunde k)
        {
            en.Refresh(RefreshMode.ClientWins, k);
            DT.DetectSingleObjectChangesAndSave(en, k);
        }

        public void InsertKunde(Kunde k)
        {
            en.AddToKunde(k);
            DT.DetectSingleObjectChangesAndSave(en, k);
        }

        public void InsertLieferant(Lieferant l)
        {
            en.AddToLieferant(l);
            DT.DetectSingleObjectChangesAndSave(en, l);
        }

        public void UpdateLieferant(Lieferant l)
        {
            en.Refresh(RefreshMode.ClientWins, l);
            DT.DetectSingleObjectChangesAndSave(en, l);
        }



        /// <summary>
        /// After the save, the entry is accepted and the object detached, but NameDisplay can still
        /// be read for the log text. The log entry is written only if the save did not throw.
        /// </summary>
        public void DeleteKunde(Kunde k)
        {
            en.DeleteObject(k);
            DT.DetectSingleObjectChangesAndSave(en, k);
            Utils.LogWithNewEntities("Der Kunde '" + k.NameDisplay + "' wurde gelöscht!", (int)BLLNummernkreise.EregnisartenNr.KUNDE_DEAKTIVIEREN, -1, -1);
        }

        public void DeleteLieferant(Lieferant l)
        {
            en.DeleteObject(l);
            DT.DetectSingleObjectChangesAndSave(en, l);
            Utils.LogWithNewEntities("Der Lieferant '" + l.Name + "' wurde gelöscht!", (int)BLLNummernkreise.EregnisartenNr.LIEFERANT_DEAKTIVIEREN, -1, -1);
        }

        /// <summary>
        /// A supplier may be deleted only if no Beleg refers to it and DD_Eigenpflege is set. The
        /// matching Beleg rows are loaded and then counted.
        /// </summary>
        public bool ValidateLieferantToDelete(Lieferant l)
        {
            bool returnvalue = true;

            if (en.Beleg.Where(b => b.Lieferant.LieferantNr == l.LieferantNr).ToList().Count > 0 || !l.DD_Eigenpflege)
            {
                returnvalue = false;
            }

            return returnvalue;
        }

        /// <summary>
        /// Same Beleg check, without the DD_Eigenpflege condition.
        /// </summary>
        public bool ValidateLieferantToDeleteBuchungen(Lieferant l)
        {
            bool returnvalue = true;

            if (en.Beleg.Where(b => b.Lieferant.LieferantNr == l.LieferantNr).ToList().Count > 0)
            {
                returnvalue = false;
            }

            return returnvalue;
        }

        /// <summary>
        /// Returns false as soon as any Beleg refers to the customer.
        /// </summary>
        public bool ValidateKundeToDelete(Kunde k)
        {
            bool returnvalue = true;

            if (en.Beleg.Where(b => b.Kunde.KundeNr == k.KundeNr).ToList().Count > 0)
            {
                returnvalue = false;
            }

            return returnvalue;
        }

        /// <summary>
        /// Matches names without regard to case by applying ToLower on both sides. A given
        /// LieferantNr excludes that supplier itself, while null checks every supplier. Returns the
        /// first match or null.
        /// </summary>
        public Lieferant CheckLieferantDuplicate(string name, int? LieferantNr)
        {
            return en.Lieferant.Where(l => l.Name.ToLower() == name.ToLower() && (!LieferantNr.HasValue || l.LieferantNr != LieferantNr.Value)).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first deactivated customer with the same SVNr but a different KundeNr, or
        /// null.
        /// </summary>
        public Kunde CheckKundeDuplicateInactive(string SVNr, int? KundeNr)
        {
            return en.Kunde.Where(k => k.SVNr == SVNr && k.KundeNr != KundeNr && k.istDeaktiviert == true).FirstOrDefault();
        }
        /// <summary>
        /// Same as CheckKundeDuplicateInactive, restricted to active customers.
        /// </summary>
        public Kunde CheckKundeDuplicateActive(string SVNr, int? KundeNr)
        {
            return en.Kunde.Where(k => k.SVNr == SVNr && k.KundeNr != KundeNr && k.istDeaktiviert == false).FirstOrDefault();
        }
        /// <summary>
        /// Returns another customer that already uses the given KundenNummer, or null.
        /// </summary>
        public Kunde CheckKundeKundennummer(string Kundennummer, int? KundeNr)
        {
            return en.Kunde.Where(k => k.KundenNummer == Kundennummer && k.KundeNr != KundeNr).FirstOrDefault();
        }
    }
}

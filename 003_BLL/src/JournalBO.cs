/*
 * Loads journal positions with their Beleg, customer, supplier, strength item, signer and entry
 * user through Entity Framework, and decides whether a position may be signed when the document
 * archive is enabled. CheckCanSignDokumentArchiv loads the Beleg and its document assignment on
 * demand and approves only if a non-deleted document exists. GetPositionFromJournal refreshes the
 * position, its Beleg and its documents from the database, then calls LoadAllPositionProperties so
 * every navigation property is filled. BuchungsJahre runs a view query on each read and stores the
 * result in a field that ResetProperties clears.
 */
using DraleRia;
using DAL;
using DAL.ViewKlassen;
using System.Collections.Generic;
using System.Linq;

namespace BLL
{
    public class JournalBO
    {
        /// <summary>
        /// Overwritten on each read of BuchungsJahre and set to null by ResetProperties.
        /// </summary>
        List<int> _BuchungsJahre;
        /// <summary>
        /// Returns true when the archive is switched off; otherwise true only for a positive
        /// DokumentCount or a Beleg with at least one document not flagged IstGeloescht. The
        /// default -1 means no scan count is known, so the database is checked.
        /// </summary>
        public bool CheckCanSignDokumentArchiv(DAL.Position p, int DokumentCount = -1)
        {
            if (!Fixwerte.Parameter.DokumentenArchiv)
                return true;
            if (p == null)
                return false;
            // Loading is skipped for Added and Detached entities, which have no stored row to load
            // the reference from.
            if (p.Beleg == null && p.EntityState != System.Data.EntityState.Added && p.EntityState != System.Data.EntityState.Detached && !p.BelegReference.IsLoaded)
                p.BelegReference.Load();
            // Checked after the Beleg load but before a Beleg is required, so a fresh scan
            // approves even a position whose Beleg is still null.
            if (DokumentCount > 0) //Scanadmin ist angesteuert und Dokument gescannt -> DokumentCount ist 1 -> darf signieren
                return true;
            if (p.Beleg == null)
                return false;
            
            // Uses documents already in memory first and saves a query when any of them is not
            // deleted; if all are deleted it falls through and reloads from the database.
            if (p.Beleg.DokumentZuordnung != null && p.Beleg.DokumentZuordnung.Dokument != null && p.Beleg.DokumentZuordnung.Dokument.Count > 0)
            {
                if (p.Beleg.DokumentZuordnung.Dokument.Any(n => !n.IstGeloescht))
                    return true;
            }

            // A new position has nothing stored yet, so once the in-memory check above has failed
            // the answer is false.
            if (p.EntityState != System.Data.EntityState.Added)
            {
                if (!p.Beleg.DokumentZuordnungReference.IsLoaded)
                    p.Beleg.DokumentZuordnungReference.Load();
                if (p.Beleg.DokumentZuordnung == null)
                    return false;
                if (!p.Beleg.DokumentZuordnung.Dokument.IsLoaded)
                    p.Beleg.DokumentZuordnung.Dokument.Load();
                if (p.Beleg.DokumentZuordnung.Dokument == null)
                    return false;
                // Example: two assigned documents that both have IstGeloescht set give false.
                if (p.Beleg.DokumentZuordnung.Dokument.Count == 0 || !p.Beleg.DokumentZuordnung.Dokument.Any(n => !n.IstGeloescht))
                    return false;
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// p and p.Beleg must not be null, since the Beleg's type and number are read to build the
        /// message.
        /// </summary>
        public string GetErrorMsgCannotSignDokumentArchiv(Position p)
        {
            return $"Der Beleg {Beleg.BelegTextEx(p.Beleg.BelegArt, p.Beleg.BelegNummer, false)} kann nicht signiert werden, da noch kein Dokument zugeordnet ist.";
        }

        /// <summary>
        /// Ermittelt die Buchungsjahre
        /// </summary>
        public List<int> BuchungsJahre
        {
            get
            {
                // Every read queries the view again; callers needing the years repeatedly should
                // keep the returned list.
                _BuchungsJahre = ViewAccess.GetBuchungsjahre();
                return _BuchungsJahre;
            }
        }

        /// <summary>
        /// Ermittelt die Daten für das Journal für ein bestimmtes Jahr
        /// </summary>
        /// <param name="Jahr"></param>
        /// <returns></returns>
        public TList<Position> GetJournalDaten(int Jahr)
        {
            var st = new System.Diagnostics.Stopwatch(); ;
            st.Start();
            // Include eager-loads these related entities in the same query, so reading them per
            // row needs no further database round trip.
            var positionQuery = DT.ASEntities.Position
                .Include("StaerkeStueck")
                .Include("StaerkeStueck.Suchtmittel")
                .Include("Signator")
                .Include("Erfasser")
                .Include("Beleg")
                .Include("Beleg.Kunde")
                .Include("Beleg.Lieferant");

            // ToList executes the query for the Beleg year; sorting then happens in memory.
            var pos = positionQuery.Where(p => p.Beleg.Jahr == Jahr).ToList();
            st.Stop();

            // Newest Beleg date first.
            return new TList<Position>(pos.OrderByDescending(p => p.Beleg.Datum).ToList());
        }

        /// <summary>
        /// Liefert alle Positionen eines Jahres.
        /// </summary>
        /// <param name="en"></param>
        /// <returns></returns>
        public List<Position> GetPositionenFromYear(TORVANOREntities en, int Jahr)
        {
            // A null context falls back to the shared DT.ASEntities context.
            if (en == null)
                en = DT.ASEntities;

            return en.Position
                .Include("StaerkeStueck")
                .Include("StaerkeStueck.Suchtmittel")
                .Include("Signator")
                .Include("Erfasser")
                .Include("Beleg")
                .Include("Beleg.Kunde")
                .Include("Beleg.Lieferant")
                .Where(n => n.Beleg.Jahr == Jahr)
                .ToList();
        }

        /// <summary>
        /// Returns null for a null row or when no position has the row's PositionNr; en must not be
        /// null.
        /// </summary>
        public Position GetPositionFromJournal(VWJournal journalzeile, TORVANOREntities en)
        {
            if (journalzeile == null)
                return null;
            var posQ = en.Position
                .Include("StaerkeStueck")
                .Include("StaerkeStueck.Suchtmittel")
                .Include("Signator")
                .Include("Erfasser")
                .Include("Beleg")
                .Include("Beleg.Kunde")
                .Include("Beleg.Lieferant")
                .Where(n => n.PositionNr == journalzeile.PositionNr);
            var pos = posQ.FirstOrDefault();
            if (pos == null)
                return null;
            // StoreWins overwrites in-memory values with the database values, so changes stored
            // since this context first loaded the position, and then its Beleg, become visible.
            en.Refresh(System.Data.Objects.RefreshMode.StoreWins, pos);
            if (pos.Beleg != null)
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, pos.Beleg);
            // Loads references not yet loaded, including the other positions of the same Beleg,
            // which the Includes above do not cover.
            LoadAllPositionProperties(pos);
            if (pos.Beleg != null)
            {
                // DokumentZuordnung is not among the Includes, so it and its documents are loaded
                // here and each document refreshed to pick up current values such as IstGeloescht.
                pos.Beleg.DokumentZuordnungReference.Load();
                if (pos.Beleg.DokumentZuordnung != null)
                {
                    pos.Beleg.DokumentZuordnung.Dokument.Load();
                    foreach (var n in pos.Beleg.DokumentZuordnung.Dokument)
                        en.Refresh(System.Data.Objects.RefreshMode.StoreWins, n);
                }
            }
            return pos;
        }

        /// <summary>
        /// Each reference is loaded only when not yet loaded, so repeated calls issue no new
        /// queries; p.Beleg must be non-null after its load because the customer and supplier
        /// checks dereference it.
        /// </summary>
        public static void LoadAllPositionProperties(Position p)
        {
            if (!p.BelegReference.IsLoaded)
                p.BelegReference.Load();
            if (!p.Beleg.KundeReference.IsLoaded)
                p.Beleg.KundeReference.Load();
            if (!p.Beleg.LieferantReference.IsLoaded)
                p.Beleg.LieferantReference.Load();
            if (!p.StaerkeStueckReference.IsLoaded)
                p.StaerkeStueckReference.Load();
            if (p.StaerkeStueck != null && !p.StaerkeStueck.SuchtmittelReference.IsLoaded)
                p.StaerkeStueck.SuchtmittelReference.Load();
            if (!p.SignatorReference.IsLoaded)
                p.SignatorReference.Load();
            if (!p.ErfasserReference.IsLoaded)
                p.ErfasserReference.Load();
            if (!p.Beleg.Position.IsLoaded)
                p.Beleg.Position.Load();
        }
        /// <summary>
        /// Walks the positions currently in b.Position, loading each one's StaerkeStueck and its
        /// Suchtmittel, then the Beleg's Korrigiert and KorrigiertVon references.
        /// </summary>
        public static void LoadAllBelegProperties(Beleg b)
        {
            foreach (var p in b.Position)
            {
                if (!p.StaerkeStueckReference.IsLoaded)
                    p.StaerkeStueckReference.Load();
                if (p.StaerkeStueck != null && !p.StaerkeStueck.SuchtmittelReference.IsLoaded)
                    p.StaerkeStueck.SuchtmittelReference.Load();
            }
            if (!b.KorrigiertReference.IsLoaded)
                b.KorrigiertReference.Load();
            if (!b.KorrigiertVonReference.IsLoaded)
                b.KorrigiertVonReference.Load();
        }

        /// <summary>
        /// Setzt interne Variablen zurück, sodass sie sich neu laden
        /// </summary>
        public void ResetProperties()
        {
            _BuchungsJahre = null;
        }

        public bool HasPositionen(int jahr)
        {
            // Any lets the database stop at the first matching position instead of counting them.
            return DT.ASEntities.Position.Any(p => p.Beleg.Jahr == jahr);
        }
    }
}

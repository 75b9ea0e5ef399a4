using System;
using System.Collections.Generic;
using DAL;

namespace BLL
{
    /// <summary>
    /// Writes the user-visible protocol (table Protokoll) and collects the change texts that go
    /// into it.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Event ids of protocol entries (Protokoll.Typ). The numbers that callers pass as plain
        /// numbers (20, 21, 30, 40, 41, 50, 51, 5000, 5001, 20001; 10001 from the reorganisation
        /// procedure) are kept free for what those callers write.
        /// </summary>
        public enum LogEintragTyp
        {
            Benutzeraktion = 1,
            ImportOkInfo = 10,
            ImportFailed = 11,
            NeueDatenGelöscht = 12,
            AltDatenGelöscht = 13,
            Benutzer = 20,
            Benutzerloeschung = 22,
            Benutzerdeaktivierung = 23,
            Benutzerreaktivierung = 24,
            Mitarbeiter = 25,
            SystemSettings = 30,
            Kunde = 31,
            Suchtmittelpflege_Loeschung = 42,
            Lieferantenpflege_Deaktivierung = 52,
            Lieferantenpflege_Reaktivierung = 53,
            Inventur_Aufhebung = 60,
            Inventur_AufhebungFehler = 61,
            Jahresabschluss_Aufhebung = 62,
            Jahresabschluss_AufhebungFehler = 63,
            BelegGebucht = 70,
            BelegGeaendert = 71,
            Fehler = 20000,
            FehlerSAP = 20001
        }

        private static readonly Dictionary<int, string> typTexte = new Dictionary<int, string>()
        {
            { 1, "Benutzeraktion" }, { 10, "Import" }, { 11, "Importfehler" }, { 12, "Daten gelöscht" }, { 13, "Altdaten gelöscht" },
            { 20, "Benutzer" }, { 21, "Benutzeränderung" }, { 22, "Benutzerlöschung" }, { 23, "Benutzerdeaktivierung" }, { 24, "Benutzerreaktivierung" }, { 25, "Mitarbeiter" },
            { 30, "Einstellungen" }, { 31, "Kunde" }, { 40, "Suchtmittel" }, { 41, "Suchtmittel" }, { 42, "Suchtmittellöschung" },
            { 50, "Lieferant" }, { 51, "Lieferantenänderung" }, { 52, "Lieferantendeaktivierung" }, { 53, "Lieferantenreaktivierung" },
            { 60, "Inventur aufgehoben" }, { 61, "Inventur aufheben fehlgeschlagen" }, { 62, "Jahresabschluss aufgehoben" }, { 63, "Jahresabschluss aufheben fehlgeschlagen" },
            { 70, "Buchung" }, { 71, "Buchungsänderung" }, { 5000, "Datendienst" }, { 5001, "Datendienst" },
            { 10001, "Reorganisation" }, { 20000, "Fehler" }, { 20001, "SAP-Fehler" }
        };

        public static void LogWithNewEntities(string text, LogEintragTyp typ, int jahr = -1, int minOpenJahr = -1)
        {
            LogWithNewEntities(text, (int)typ, jahr, minOpenJahr);
        }

        /// <summary>
        /// Writes the entry through a context of its own, so changes pending in the caller's
        /// context are neither saved nor lost with it. Without a type the entry is an error (its
        /// one caller of that form, SAPBO, logs a failed reload).
        /// </summary>
        public static void LogWithNewEntities(string text, int typ = (int)LogEintragTyp.Fehler, int jahr = -1, int minOpenJahr = -1)
        {
            using (TORVANOREntities en = DT.GetNewEntities())
            {
                LogWithEntities(text, typ, jahr, minOpenJahr, en);
            }
        }

        /// <summary>
        /// Adds the entry to en and saves en. A year of -1 (or less) is stored as unknown.
        /// </summary>
        public static void LogWithEntities(string text, int typ, int jahr, int minOpenJahr, TORVANOREntities en)
        {
            Protokoll prot = EntityObjectFactory.CreateProtokoll();
            prot.Zeitpunkt = DateTime.Now;
            prot.Detailtext = text;
            prot.Typ = typ;
            prot.BenutzerName = PermissionManager.GetCurrentUsername();
            prot.Buchungsjahr = jahr > 0 ? jahr : (int?)null;
            prot.ErstesOffenesJahr = minOpenJahr > 0 ? minOpenJahr : (int?)null;
            prot.Node = Environment.MachineName;
            en.AddToProtokoll(prot);
            en.SaveChanges();
        }

        /// <summary>
        /// Appends "name: alt -> neu" on a line of its own to changes when the values differ, and
        /// returns neu, so a caller can assign and record in one step.
        /// </summary>
        public static T GetChanges<T>(string name, T neu, T alt, ref string changes)
        {
            if (!EqualityComparer<T>.Default.Equals(neu, alt))
            {
                changes += name + ": " + (alt == null ? "" : alt.ToString()) + " -> " + (neu == null ? "" : neu.ToString()) + "\r\n";
            }
            return neu;
        }

        public static string GetTypText(int? typ)
        {
            string text;
            if (typ == null)
                return "";
            return typTexte.TryGetValue(typ.Value, out text) ? text : typ.Value.ToString();
        }
    }
}

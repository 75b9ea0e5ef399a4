using DAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Linq;
namespace BLL
{
    /// <summary>
    /// Business object for user accounts. All reads and writes go through the one context held in
    /// en, so callers that pass the same context see each other's tracked changes.
    /// </summary>
    public class BenutzerBO
    {
        #region Konstruktor

        /// <summary>
        /// A null pEN is allowed and means the shared context from DT.ASEntities is used instead of
        /// a caller-owned one.
        /// </summary>
        public BenutzerBO(TORVANOREntities pEN)
        {
            if (pEN == null)
            {
                this.en = DT.ASEntities;
            }
            else
            {
                this.en = pEN;
            }
        }

        #endregion

        #region Allgemeine Definitionen

        public TORVANOREntities en { get; set; }
        #endregion

        #region Properties

        public List<Benutzer> Benutzer
        {
            get
            {
                // Somit wird sichergestellt, dass die GUI immer den neusten Datensatz beim Anzeigen in der DataGrid hat.
                List<Benutzer> items = null;
                // The lock keeps other threads using this context out between loading and
                // refreshing. StoreWins replaces any unsaved in-memory edits on these users with
                // the current database values.
                lock (en) { items = en.Benutzer.ToList(); en.Refresh(RefreshMode.StoreWins, items); }

                // Sortieren
                return items.OrderBy(n => n.Nachname).ThenBy(n => n.Vorname).ThenBy(n => n.BenutzerName).ToList();
            }
        }

        /// <summary>
        /// Same refresh as Benutzer, but sorted by Nachname and then BenutzerName, without Vorname.
        /// </summary>
        public List<Benutzer> BenutzerAlphabetischEinsortiert
        {
            get
            {
                // Somit wird sichergestellt, dass die GUI immer den neusten Datensatz beim Anzeigen in der DataGrid hat.
                List<Benutzer> items = null;
                lock (en) { items = en.Benutzer.ToList(); en.Refresh(RefreshMode.StoreWins, items); }

                // Sortieren
                return items.OrderBy(n => n.Nachname).ThenBy(n => n.BenutzerName).ToList();
            }
        }


        #endregion

        #region Datensaetze verwalten

        /// <summary>
        /// Den Benutzer in der Datenbank einfuegen.
        /// </summary>
        /// <param name="benutzer">Der neue Benutzer</param>
        public void AddBenutzer(Benutzer benutzer)
        {
            // Locking on the context keeps this insert from interleaving with the refresh in the
            // list getters.
            lock (en)
            {
                en.AddToBenutzer(benutzer);
                en.SaveChanges();
            }
        }
        /// <summary>
        /// Den Benutzer in der Datenbank aktualisieren.
        /// </summary>
        /// <param name="benutzer">Der Benutzer</param>
        public void UpdateBenutzer(Benutzer benutzer)
        {
            lock (en)
            {
                // ClientWins keeps the caller's edited values and takes the database values as the
                // originals. SaveChanges then writes the edits even if the row changed in the
                // database since it was loaded.
                en.Refresh(RefreshMode.ClientWins, benutzer);
                en.SaveChanges();
            }
        }

        /// <summary>
        /// Den Benutzer aus der Datenbank löschen.
        /// </summary>
        /// <param name="benutzer">Der Benutzer</param>
        public void DeleteBenutzer(Benutzer benutzer)
        {
            // Delete, reset, deactivate and reactivate save without taking the lock on en.
            en.DeleteObject(benutzer);
            en.SaveChanges();
            // The log entry is written only after SaveChanges returns, so a failed save leaves no
            // log entry.
            Utils.LogWithNewEntities($"Der Benutzer '{benutzer.BenutzerName}' wurde gelöscht!", Utils.LogEintragTyp.Benutzerloeschung, -1, -1);
        }
        #endregion

        #region Statische Operationen

        /// <summary>
        /// Kennwort eines Benutzers zurücksetzen.
        /// </summary>
        /// <param name="benutzer">Benutzer</param>
        public void KennwortZuruecksetzen(Benutzer benutzer)
        {
            // The new hash reuses the user's stored Salt, so only Passwort changes. The reset
            // value is fixed and is the same for every user.
            benutzer.Passwort = PermissionManager.GeneratePasswordHash("123", benutzer.Salt);
            en.SaveChanges();
            Utils.LogWithNewEntities($"Das Kennwort des Benutzers '{benutzer.BenutzerName}' wurde zurückgesetzt.", Utils.LogEintragTyp.Benutzer, -1, -1);
        }

        /// <summary>
        /// Benutzer deaktivieren.
        /// </summary>
        /// <param name="benutzer">Benutzer</param>
        public void BenutzerDeaktivieren(Benutzer benutzer)
        {
            // The account is only flagged, not removed, so its record stays in the database.
            benutzer.istDeaktiviert = true;
            en.SaveChanges();
            Utils.LogWithNewEntities($"Der Benutzer '{benutzer.BenutzerName}' wurde deaktiviert.", Utils.LogEintragTyp.Benutzerdeaktivierung, -1, -1);
        }

        /// <summary>
        /// Benutzer reaktivieren.
        /// </summary>
        /// <param name="benutzer">Benutzer</param>
        public void BenutzerReaktivieren(Benutzer benutzer)
        {
            benutzer.istDeaktiviert = false;
            en.SaveChanges();
            Utils.LogWithNewEntities($"Der Benutzer '{benutzer.BenutzerName}' wurde wieder aktiviert.", Utils.LogEintragTyp.Benutzerreaktivierung, -1, -1);
        }

        /// <summary>
        /// Pruefen, ob ein Benutzername schon vorhanden ist.
        /// </summary>
        /// <param name="Benutzername">Benutzername</param>
        /// <returns>Wenn ja TRUE</returns>
        public bool CheckBenutzerDuplicate(string Benutzername)
        {
            Benutzername = Benutzername.ToLower();
            // Both sides are lower-cased, so "Admin" and "admin" count as duplicates. A null
            // Benutzername throws at the ToLower call above.
            return en.Benutzer.Where(k => k.BenutzerName.ToLower() == Benutzername).FirstOrDefault() != null;
        }
        #endregion
    }
}

/*
 * Parameterless factory methods, each of which returns a new instance of one entity type, so these
 * objects are created in one place. Each call builds a fresh object with its default state. No
 * context is involved, so nothing is attached or saved here.
 */
namespace DAL
{
    public static class EntityObjectFactory
    {
        public static Suchtmittel CreateSuchtmittel()
        {
            return new Suchtmittel();
        }

        public static DokumentZuordnung CreateDokumentZuordnung()
        {
            return new DokumentZuordnung();
        }

        /// <summary>
        /// Returns a StaerkeStueck, the same as CreateStaerkeStueck, not the Staerke class.
        /// </summary>
        public static StaerkeStueck CreateStaerke()
        {
            return new StaerkeStueck();
        }

        public static StaerkeStueck CreateStaerkeStueck()
        {
            return new StaerkeStueck();
        }

        public static Beleg CreateBeleg()
        {
            return new Beleg();
        }

        public static Position CreatePosition()
        {
            return new Position();
        }

        public static Protokoll CreateProtokoll()
        {
            return new Protokoll();
        }

        public static Dokument CreateDokument()
        {
            return new Dokument();
        }

        public static Abschluss CreateAbschluss()
        {
            return new Abschluss();
        }

        public static Kunde CreateKunde()
        {
            return new Kunde();
        }

        public static Lieferant CreateLieferant()
        {
            return new Lieferant();
        }

        public static Benutzer CreateBenutzer()
        {
            return new Benutzer();
        }

        public static Parameter CreateParameter()
        {
            return new Parameter();
        }
    }
}

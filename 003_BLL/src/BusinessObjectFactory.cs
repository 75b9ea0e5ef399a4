/*
 * Builds each business object of the BLL layer through static methods, returning a fresh instance
 * on every call; the factory itself keeps no state. Some methods hand a caller's TORVANOREntities
 * context to the new object, one also passes a source string, one a year and a Dispatcher, and the
 * rest take no arguments.
 */
using DAL;
using System.Windows.Threading;


namespace BLL
{
    /// <summary>
    /// BusinessObjectFactory
    /// </summary>
    public class BusinessObjectFactory
    {
        public static SuchtmittelBO CreateSuchtmittelBO(TORVANOREntities en)
        {
            return new SuchtmittelBO(en);
        }

        public static JournalBO CreateJournalBO()
        {
            return new JournalBO();
        }

        public static BelegBO CreateBelegBO(TORVANOREntities en, string source)
        {
            return new BelegBO(en, source);
        }

        public static ListenBO CreateListenBO(int Jahr, Dispatcher disp)
        {
            return new ListenBO(Jahr, disp);
        }

        public static LagerstandBO CreateLagerstandBO()
        {
            return new LagerstandBO();
        }

        public static GeschaeftspartnerBO CreateGeschaeftsPartnerBO(TORVANOREntities en)
        {
            return new GeschaeftspartnerBO(en);
        }

        public static LoginBO CreateLoginBO()
        {
            return new LoginBO();
        }

        /// <summary>
        /// Passing null is allowed here: the BenutzerBO constructor then uses DT.ASEntities instead
        /// of a caller's context.
        /// </summary>
        public static BenutzerBO CreateBenutzerBO(TORVANOREntities en)
        {
            return new BenutzerBO(en);
        }

        public static ParameterBO CreateParameterBO()
        {
            return new ParameterBO();
        }

        public static AbschlussBO CreateJahresAbschlussBO()
        {
            return new AbschlussBO();
        }

        public static SystemBO CreateSystemBO()
        {
            return new SystemBO();
        }
    }
}

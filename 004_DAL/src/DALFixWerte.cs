/*
 * Shared constants for the data layer: account names, helper file names, code lengths, SQL
 * timeouts and executable names. It also holds a static practice-mode flag and two helpers: one
 * finds the transaction open on a SqlConnection through reflection, the other joins strings with a
 * separator.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;

namespace DAL
{
    public static class DALFixwerte
    {
        public const string SUPERUSER_LOWERCASE = "superuser";
        public const string SUPERUSER_UI = "Superuser";
        public const string PROG = "Prog";
        public const string PROGPWD = "<PROG_PASSWORD>";
        public const string PROGADMIN = "ProgAdmin";
        public const string PROGADMINPWD = "<PROGADMIN_PASSWORD>";
        public const string DBVERSION = "33";

        public const string CONNECT = "AIT2 SuchtmittelnachweisConnect";
        public const string CONNECT_EXE = "AIT2 SuchtmittelnachweisConnect.exe";
        public const string CONNECT_INTEROP_DLL = "AIT2 SuchtmittelnachweisConnectInterop.dll";
        public const string CONNECTPRAEFIX = "TORVANORConnect";

        public const string NAR = "NAR";
        public const string HERNAR = "HERNAR";

        /// <summary>
        /// NAR_Len and HERNAR_Len equal the lengths of the NAR and HERNAR texts above, 3 and 6
        /// characters.
        /// </summary>
        public const int NAR_Len = 3;
        public const int HERNAR_Len = 6;
        public const int BETRIEB_Len = 4;
        public const int BELEGNUMMER_Len = 10;
        public const int LAGERAUFTRAG_Len = 10;
        public const int HUID_Len = 20;

        public static Boolean UebungsModus { get; set; }

        /// <summary>
        /// Values of Parameter.Anbruch: how opened packs are booked.
        /// </summary>
        public enum Anbruch
        {
            Keine = 0,
            EntsorgungStueck = 1,
            Verbrauch = 2,
        }

        /// <summary>
        /// These are seconds when assigned to SqlCommand.CommandTimeout, as the practice-database
        /// copy does with LONG_SQLCOMMANDTIMEOUT. 6000 s is 100 minutes and 18000 s is five hours.
        /// </summary>
        public static readonly int VERY_LONG_SQLCOMMANDTIMEOUT = 18000;
        public static readonly int LONG_SQLCOMMANDTIMEOUT = 6000;

        public static string MAIN_EXE = "AIT2 Suchtmittelnachweis.exe";
        public static string MAIN_EXE_32 = "AIT2 Suchtmittelnachweis32.exe";

        /// <summary>
        /// Returns the SqlTransaction currently open on the connection, or null when there is none.
        /// It walks three non-public members in turn: the connection's InnerConnection, that
        /// object's AvailableInternalTransaction, and that object's Parent.
        /// </summary>
        public static SqlTransaction FetchTransaction(this SqlConnection conn)
        {
            var innerConnection = conn.GetType()
                                      .GetProperty("InnerConnection", BindingFlags.NonPublic | BindingFlags.Instance)
                                      .GetValue(conn, null);

            var reflectedTransaction = innerConnection.GetType()
                                   .GetProperty("AvailableInternalTransaction", BindingFlags.NonPublic | BindingFlags.Instance)
                                   .GetValue(innerConnection, null);

            return reflectedTransaction == null ? null
                   : (SqlTransaction)reflectedTransaction.GetType()
                                                    .GetProperty("Parent", BindingFlags.NonPublic | BindingFlags.Instance)
                                                    .GetValue(reflectedTransaction, null);
        }

        /// <summary>
        /// Puts seper between the two parts only when result is already non-empty. For example, ""
        /// plus "A" gives "A", and then "A" plus "B" with ", " gives "A, B". The joined text is
        /// written back through ref and also returned.
        /// </summary>
        public static string AddSeper(ref string result, string add, string seper)
        {
            if (result.Length > 0)
                result += seper + add;
            else
                result = add;
            return result;
        }

    }
}

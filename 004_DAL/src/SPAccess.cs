/*
 * Wraps calls to SQL Server stored procedures, plus a few direct SQL and DBCC statements, in
 * static methods. Most methods open their own connection from ViewAccess.GetConn(), run one
 * command, and map the reader rows or scalar result into view objects, tuples or plain values
 * before everything is disposed. Maintenance, backup and file-system helpers use
 * ViewAccess.GetConnProgAdmin() instead. A few methods take the caller's connection and
 * transaction, so several calls can be committed or rolled back as one batch. The nested classes
 * carry results, and the constant is the only state shared between methods.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using DAL.ViewKlassen;

using DB = System.Data.SqlClient;

namespace DAL
{
  public static class SPAccess
  {
    public const char TYP_PROG = 'X';

    /// <summary>
    /// Reads the first row returned for TYP_PROG and returns its FileInfoVersion column. Returns
    /// null when the procedure yields no row. The 'as string' cast also gives null when the column
    /// holds DBNull or a non-string value, so callers must handle null either way.
    /// </summary>
    public static string GetLastProgUpdateInfoFromStore()
    {
      using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
      {
        conn.Open();

        using (DB.SqlCommand cmd = new DB.SqlCommand())
        {
          cmd.Connection = conn;
          cmd.CommandText = "spUpdate_GetLastUpdate @Typ";
          // Declared as Char of length 1 to match the single-character constant.
          cmd.Parameters.Add("@Typ", System.Data.SqlDbType.Char, 1).Value = TYP_PROG;
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            if (dr.Read())
            {
              return dr["FileInfoVersion"] as string;
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the distinct node names, joined with ", ". It returns an empty string when no rows
    /// remain after the cleanup step.
    /// </summary>
    public static string GetActiveDBNodes()
    {
      string sDBNodes = "";

      using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
      {
        conn.Open();

        // The cleanup and the SELECT share one transaction. If either step throws, Commit is
        // skipped and disposing the transaction rolls back the cleanup.
        using (DB.SqlTransaction st = conn.BeginTransaction())
        {
          using (DB.SqlCommand cmd = new DB.SqlCommand())
          {
            cmd.Connection = conn;
            cmd.Transaction = st;


            // The cleanup procedure must run before the SELECT so that the query sees the table as
            // the procedure leaves it.
            cmd.CommandText = "exec spClientAliveSystem_CleanupThreads 0";
            cmd.ExecuteNonQuery();



            // Rows whose Node matches the LIKE pattern are excluded. In LIKE, '_' matches any
            // single character.
            cmd.CommandText = "SELECT Node FROM ClientAliveSystem WHERE Node NOT LIKE '%_UPD_%'";
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
              List<string> Nodes = new List<string>();
              while (dr.Read())
              {
                string sNode = dr["Node"] as string;
                int nIdx = -1;
                // Strips everything from the last underscore onwards, but only when that
                // underscore is not the first character. For example, "PC1_3" and "PC1_7" both
                // become "PC1", while "_X" stays as it is.
                if ((nIdx = sNode.LastIndexOf('_')) > 0)
                  sNode = sNode.Substring(0, nIdx);

                // Removes duplicates while keeping first-seen order. For example, rows "PC1_3",
                // "PC1_7" and "PC2" yield the list [PC1, PC2] and the string "PC1, PC2".
                if (!Nodes.Contains(sNode))
                  Nodes.Add(sNode);
              }

              sDBNodes = string.Join(", ", Nodes);
            }
          }
          st.Commit();
        }
      }
      return sDBNodes;
    }


    /// <summary>
    /// Maps the first result row of spCheckCanDoInventur into a DInventurpruefungsErgebnis. Returns
    /// null when no row comes back. Each flag is nullable, so a NULL column stays null rather than
    /// becoming false.
    /// </summary>
    public static ViewKlassen.DInventurpruefungsErgebnis CheckCanDoInventur(DateTime Stichtag)
    {

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spCheckCanDoInventur @Stichtag", cn))
        {
          cmd.Parameters.Add("@Stichtag", System.Data.SqlDbType.DateTime).Value = Stichtag;
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            if (dr.Read())
            {
              ViewKlassen.DInventurpruefungsErgebnis IP = new ViewKlassen.DInventurpruefungsErgebnis();
              IP.CanDo = DALH.GetValue<bool?>(dr, "CanDo");
              IP.DBLeer = DALH.GetValue<bool?>(dr, "DBLeer");
              IP.JahrAbgeschlossen = DALH.GetValue<bool?>(dr, "JahrAbgeschlossen");
              IP.NegativerBestand = DALH.GetValue<bool?>(dr, "NegativerBestand");
              IP.UnsignierteBelege = DALH.GetValue<bool?>(dr, "UnsignierteBelege");
              return IP;
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Passes LastChanged to spGetBelegNummern and turns every returned row into a DBelegNummer.
    /// The list is empty, not null, when no rows come back.
    /// </summary>
    public static List<DBelegNummer> GetBelegNummer(long LastChanged)
    {
      List<DBelegNummer> result = new List<DBelegNummer>();

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spGetBelegNummern @LastChanged", cn))
        {
          cmd.Parameters.Add("@LastChanged", System.Data.SqlDbType.BigInt).Value = LastChanged;
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              ViewKlassen.DBelegNummer bn = new ViewKlassen.DBelegNummer();
              bn.BelegNr = DALH.GetValue<int>(dr, "BelegNr");
              bn.Datum = DALH.GetValue<DateTime>(dr, "Datum");
              bn.Jahr = DALH.GetValue<int>(dr, "Jahr");
              bn.AuftragsNummer = DALH.GetValue<string>(dr, "AuftragsNummer");
              bn.LagerAuftragsNummer = DALH.GetValue<string>(dr, "LagerAuftragsNummer");
              // The column SGVignetteNummer feeds the Vignettenummer property, so the column and
              // property names differ here.
              bn.Vignettenummer = DALH.GetValue<string>(dr, "SGVignetteNummer");
              bn.Rezeptnummer = DALH.GetValue<string>(dr, "Rezeptnummer");
              bn.LastChanged = DALH.GetValue<long>(dr, "LastChanged");

              result.Add(bn);
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Same pattern as CheckCanDoInventur: the first row becomes a DAbschlusspruefungsErgebnis with
    /// nullable flags, and the method returns null when there is no row.
    /// </summary>
    public static DAbschlusspruefungsErgebnis CheckCanDoJahresAbschluss(DateTime Stichtag)
    {

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spCheckCanDoJahresAbschluss @Stichtag", cn))
        {
          cmd.Parameters.Add("@Stichtag", System.Data.SqlDbType.DateTime).Value = Stichtag;
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            if (dr.Read())
            {
              DAbschlusspruefungsErgebnis AP = new DAbschlusspruefungsErgebnis();
              AP.CanDo = DALH.GetValue<bool?>(dr, "CanDo");
              AP.Check_1_NAD_g_NULL = DALH.GetValue<bool?>(dr, "Check_1_NAD_g_NULL");
              AP.Check_2_Heute_k_NAD = DALH.GetValue<bool?>(dr, "Check_2_Heute_k_NAD");
              AP.Check_3_Heute_gl_NAD = DALH.GetValue<bool?>(dr, "Check_3_Heute_gl_NAD");
              AP.Check_4_Heute_g_NAD = DALH.GetValue<bool?>(dr, "Check_4_Heute_g_NAD");
              AP.Check_5_neg_Bestand = DALH.GetValue<bool?>(dr, "Check_5_neg_Bestand");
              AP.Check_6_unsig_Belege = DALH.GetValue<bool?>(dr, "Check_6_unsig_Belege");
              AP.Check_intern_LetztesJahrNichtAbgeschlossen = DALH.GetValue<bool?>(dr, "Check_intern_LetztesJahrNichtAbgeschlossen");
              AP.Check_intern_AktuellesJahrAbgeschlossen = DALH.GetValue<bool?>(dr, "Check_intern_AktuellesJahrAbgeschlossen");
              return AP;
            }
          }
        }
      }
      return null;
    }


    /// <summary>
    /// Tries spReOrderQueue up to 10 times, each time on a fresh connection. It returns true as
    /// soon as one execution completes. For example, three deadlock errors followed by a success
    /// return true on the fourth attempt, while ten deadlocks in a row fall through to false.
    /// </summary>
    public static bool ReOrderQueue()
    {
      //deadlock vermeiden
      for (int i = 0; i < 10; i++)
      {
        try
        {
          using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
          {
            cn.Open();
            using (SqlCommand cmd = new SqlCommand("exec spReOrderQueue", cn))
            {
              cmd.ExecuteNonQuery();
              return true;
            }
          }
        }
        catch (Exception E)
        {
          // Only errors whose message contains "deadlock", matched case-insensitively through
          // ToLower, cause another attempt. Any other exception ends the loop at once with false.
          if (!(E.Message.ToLower().Contains("deadlock")))
            return false;
        }
      }
      return false;
    }

    public static void KorrigiereStaerkeNr()
    {

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spKorrigiereStaerkeNr", cn))
        {
          cmd.ExecuteNonQuery();
        }
      }


    }

    public static void FillDatendienstId()
    {

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spFillDatendienstId", cn))
        {
          cmd.ExecuteNonQuery();
        }
      }


    }

    public static void FillDatendienstIdLieferant()
    {

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spFillDatendienstIdLieferant", cn))
        {
          cmd.ExecuteNonQuery();
        }
      }
    }

    public static void MarkAllStammdatenAsExported()
    {

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spMarkAllStammdatenAsExported", cn))
        {
          cmd.ExecuteNonQuery();
        }
      }


    }

    public static void DeleteNewData(int iAltdatenConst)
    {
      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlTransaction st = cn.BeginTransaction())
        {
          using (SqlCommand cmd = new SqlCommand("exec spDeleteNewData @ALTDATEN", cn))
          {
            cmd.Transaction = st;
            cmd.Parameters.Add("@ALTDATEN", System.Data.SqlDbType.Int).Value = iAltdatenConst;
            cmd.CommandTimeout = DALFixwerte.LONG_SQLCOMMANDTIMEOUT;
            cmd.ExecuteNonQuery();
            // Commit is reached only if ExecuteNonQuery succeeds. On an exception, disposing the
            // uncommitted transaction rolls the deletion back.
            st.Commit();
          }
        }
      }
    }

    /// <summary>
    /// Mirror of DeleteNewData for spDeleteOldData: same transaction handling, parameter and long
    /// timeout.
    /// </summary>
    public static void DeleteOldData(int iAltdatenConst)
    {

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlTransaction st = cn.BeginTransaction())
        {
          using (SqlCommand cmd = new SqlCommand("exec spDeleteOldData @ALTDATEN", cn))
          {
            cmd.Transaction = st;
            cmd.Parameters.Add("@ALTDATEN", System.Data.SqlDbType.Int).Value = iAltdatenConst;
            cmd.CommandTimeout = DALFixwerte.LONG_SQLCOMMANDTIMEOUT;
            cmd.ExecuteNonQuery();
            st.Commit();
          }
        }
      }

    }

    /// <summary>
    /// The caller owns both the connection and the transaction and must pass an open connection.
    /// Nothing is committed here, so the clear only takes effect once the caller commits.
    /// </summary>
    public static void ClearPZNStrichcode(SqlConnection sqlConn, SqlTransaction st)
    {
      using (SqlCommand cmd = new SqlCommand("exec spClearPZNStrichcode", sqlConn))
      {
        cmd.Connection = sqlConn;
        cmd.Transaction = st;
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Uses the caller's open connection and transaction, like ClearPZNStrichcode, so many inserts
    /// can go into one transaction.
    /// </summary>
    public static void InsertPZNStrichcode(SqlConnection sqlConn, SqlTransaction st, string PZN, string EAN)
    {
      using (SqlCommand cmd = new SqlCommand("exec spInsertPZNStrichcode @PZN, @EAN", sqlConn))
      {
        cmd.Connection = sqlConn;
        cmd.Transaction = st;
        
        // The NVarChar sizes 7 and 13 fix the parameter lengths sent for PZN and EAN.
        cmd.Parameters.Add("@PZN", System.Data.SqlDbType.NVarChar, 7).Value = PZN;
        cmd.Parameters.Add("@EAN", System.Data.SqlDbType.NVarChar, 13).Value = EAN;
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Returns the first column of the first row from spGetEANPZNCS, cast to string.
    /// </summary>
    public static string GetPZNEANCS()
    {
      using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
      {
        sqlConn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spGetEANPZNCS", sqlConn))
        {
          cmd.Connection = sqlConn;
          return (string)cmd.ExecuteScalar();
        }
      }
    }

    /// <summary>
    /// Reads every PZN/EAN pair from spGetEANPZN. PZN is turned into text with ToString and passed
    /// through DALH.PadPZN, so the column does not have to be a string. EAN is cast directly to
    /// string.
    /// </summary>
    public static List<DPZNEAN> GetPZNEAN()
    {
      List<DPZNEAN> PZNEAN = new List<DPZNEAN>();
      using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
      {
        sqlConn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spGetEANPZN", sqlConn))
        {
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              PZNEAN.Add(new DPZNEAN(DALH.PadPZN(dr["PZN"].ToString()), (string)dr["EAN"]));
            }
          }
        }
      }
      return PZNEAN;
    }

    /// <summary>
    /// sp_MSforeachtable runs the command once per table, with '?' replaced by the table name. Each
    /// pass prints the name and then runs DBCC DBREINDEX. The ' ' index argument means all indexes
    /// on the table, and 80 is the fill factor.
    /// </summary>
    public static void RebuildIndizes()
    {
      //brauchen db_owner-rechte
      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec sp_MSforeachtable @command1=\"print '?' " +
          "DBCC DBREINDEX ('?', ' ', 80)\"", cn))
        {
          // A rebuild over all tables can run long, so the long timeout from DALFixwerte is used.
          cmd.CommandTimeout = DALFixwerte.LONG_SQLCOMMANDTIMEOUT;
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Finds the databases whose names match the LIKE pattern, then shrinks a file in each of them,
    /// one after another, on the same admin connection.
    /// </summary>
    public static void ShrinkDokDBs()
    {
      //brauchen db_owner-rechte
      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
      {
        cn.Open();
        // Names are collected first, and the reader is closed before any further command runs.
        // Without MARS, a connection allows only one open reader at a time.
        List<string> DokDBs = new List<string>();

        using (SqlCommand cmd = new SqlCommand("SELECT name FROM sys.databases WHERE name LIKE 'TORVANORDok_%'"))
        {
          cmd.Connection = cn;
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              DokDBs.Add(dr["name"] as string);
            }
          }
        }

        foreach (string sDokDB in DokDBs)
        {
          // The database name is used as the file name inside brackets, with ']' doubled to ']]'
          // so the name stays one quoted identifier. Target size 0 asks for the smallest possible
          // size.
          using (SqlCommand cmd = new SqlCommand("DBCC SHRINKFILE([" + sDokDB.Replace("]", "]]") + "], 0)"))
          {
            // DBCC SHRINKFILE acts on the current database, so the connection must switch to each
            // database before its command runs. The connection stays in the last database until it
            // is disposed.
            cn.ChangeDatabase(sDokDB);
            cmd.Connection = cn;
            cmd.CommandTimeout = DALFixwerte.LONG_SQLCOMMANDTIMEOUT;
            cmd.ExecuteNonQuery();
          }
        }
      }
    }

    /// <summary>
    /// Calls spCreateDokDB for the given year on the admin connection, with a 150-second timeout.
    /// </summary>
    public static void CreateDokumentDB(int Jahr)
    {
      //brauchen db_owner-rechte
      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spCreateDokDB @Jahr", cn))
        {
          cmd.Parameters.Add("@Jahr", System.Data.SqlDbType.Int).Value = Jahr;
          cmd.CommandTimeout = 150;
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Same as CreateDokumentDB, but also passes Version to spUpdateDokDB.
    /// </summary>
    public static void UpdateDokumentDB(int Jahr, int Version)
    {
      //brauchen db_owner-rechte
      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spUpdateDokDB @Jahr, @Version", cn))
        {
          cmd.Parameters.Add("@Jahr", System.Data.SqlDbType.Int).Value = Jahr;
          cmd.Parameters.Add("@Version", System.Data.SqlDbType.Int).Value = Version;
          cmd.CommandTimeout = 150;
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Returns one (BelegConfNr, LastChanged) tuple per row, for the given currentLastChanged
    /// value. The direct casts require the columns to come back as non-null int and bigint.
    /// </summary>
    public static List<Tuple<int, long>> BelegConfGetChanged(long currentLastChanged)
    {
      List<Tuple<int, long>> result = new List<Tuple<int, long>>();

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spBelegConfGetChanged @currentLastChanged", cn))
        {
          cmd.Parameters.Add("@currentLastChanged", System.Data.SqlDbType.BigInt).Value = currentLastChanged;
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              Tuple<int, long> t = new Tuple<int, long>((int)dr["BelegConfNr"], (long)dr["LastChanged"]);
              result.Add(t);
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Like BelegConfGetChanged, but each tuple also carries ConfStatus as its second item. The
    /// same non-null int/bigint cast requirements apply.
    /// </summary>
    public static List<Tuple<int, int, long>> BelegConfGetStatusUpdates(long currentLastChanged)
    {
      List<Tuple<int, int, long>> result = new List<Tuple<int, int, long>>();

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spBelegConfGetStatusUpdates @currentLastChanged", cn))
        {
          cmd.Parameters.Add("@currentLastChanged", System.Data.SqlDbType.BigInt).Value = currentLastChanged;
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              Tuple<int, int, long> t = new Tuple<int, int, long>((int)dr["BelegConfNr"], (int)dr["ConfStatus"], (long)dr["LastChanged"]);
              result.Add(t);
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Runs spUploadSystemSetBelegStatus with the given BelegConfNr and ConfStatus. It does not use
    /// a transaction of its own.
    /// </summary>
    public static void BelegConfSetBelegStatus(int BelegConfNr, int ConfStatus)
    {
      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spUploadSystemSetBelegStatus @BelegConfNr, @ConfStatus", cn))
        {
          cmd.Parameters.Add("@BelegConfNr", System.Data.SqlDbType.Int).Value = BelegConfNr;
          cmd.Parameters.Add("@ConfStatus", System.Data.SqlDbType.Int).Value = ConfStatus;
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Counts the rows returned by spBelegConfGetUeberfaellige without reading any column, and
    /// returns 0 when there are none.
    /// </summary>
    public static int BelegConfGetUeberfaellige()
    {
      int result = 0;

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spBelegConfGetUeberfaellige", cn))
        {
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
              result++;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Returns the procedure's scalar result cast to bool.
    /// </summary>
    public static bool CanDeleteAllSuchtmittelandLieferanten()
    {
      using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
      {
        conn.Open();
        using (DB.SqlCommand cmd = new DB.SqlCommand("exec spCanDeleteAllSuchtmittelandLieferanten", conn))
        {
          return (bool)cmd.ExecuteScalar();
        }
      }
    }

    /// <summary>
    /// Runs the delete inside a transaction with a 150-second timeout. If ExecuteNonQuery throws,
    /// Commit is skipped and the transaction rolls back.
    /// </summary>
    public static void DeleteAllSuchtmittelandLieferanten()
    {
      using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
      {
        conn.Open();
        using (DB.SqlTransaction st = conn.BeginTransaction())
        {
          using (DB.SqlCommand cmd = new DB.SqlCommand("exec spDeleteAllSuchtmittelandLieferanten @Yes", conn))
          {
            cmd.Transaction = st;
            //Sicherheit für direkte Ausführung
            cmd.Parameters.Add("@Yes", System.Data.SqlDbType.Bit).Value = true;
            cmd.CommandTimeout = 150;
            cmd.ExecuteNonQuery();
            st.Commit();
          }
        }
      }
    }

    /// <summary>
    /// Returns the scalar from spCanDeleteSuchtmittel for one SuchtmittelNr, cast to bool.
    /// </summary>
    public static bool CanDeleteSuchtmittel(int SuchtmittelNr)
    {
      using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
      {
        conn.Open();
        using (DB.SqlCommand cmd = new DB.SqlCommand("exec spCanDeleteSuchtmittel @SuchtmittelNr", conn))
        {
          cmd.Parameters.Add("@SuchtmittelNr", System.Data.SqlDbType.Int).Value = SuchtmittelNr;
          return (bool)cmd.ExecuteScalar();
        }
      }
    }

    /// <summary>
    /// Returns the scalar from spCanDeleteLieferant for one LieferantNr, cast to bool.
    /// </summary>
    public static bool CanDeleteLieferant(int LieferantNr)
    {
      using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
      {
        conn.Open();
        using (DB.SqlCommand cmd = new DB.SqlCommand("exec spCanDeleteLieferant @LieferantNr", conn))
        {
          cmd.Parameters.Add("@LieferantNr", System.Data.SqlDbType.Int).Value = LieferantNr;
          return (bool)cmd.ExecuteScalar();
        }
      }
    }

    /// <summary>
    /// Runs spMoveSingleTemporaryScanToOtherQueue with the scan id and the target queue id. Nothing
    /// is returned.
    /// </summary>
    public static void MoveSingleTemporaryScanToOtherQueue(int iTemporaryScanId, int iQueueId)
    {
      using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
      {
        conn.Open();
        using (DB.SqlCommand cmd = new DB.SqlCommand("exec spMoveSingleTemporaryScanToOtherQueue @TemporaryScanId, @QueueId", conn))
        {
          cmd.Parameters.Add("@TemporaryScanId", System.Data.SqlDbType.Int).Value = iTemporaryScanId;
          cmd.Parameters.Add("@QueueId", System.Data.SqlDbType.Int).Value = iQueueId;
          cmd.ExecuteNonQuery();
        }
      }
    }



    /// <summary>
    /// Builds one DSQLFolder per drive reported by spBackup_ListDrives. These are drives seen by
    /// the SQL Server machine, which is why the admin connection is used.
    /// </summary>
    public static List<DSQLFolder> GetFixedDrives()
    {
      List<DSQLFolder> result = new List<DSQLFolder>();
      using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
      {
        sqlConn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spBackup_ListDrives", sqlConn))
        {
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              DSQLFolder item = new DSQLFolder();
              // The drive letter column gets a colon added, and Fullpath adds a backslash. For
              // example, "D" becomes Name "D:" and Fullpath "D:\".
              item.Name = DALH.GetValueLeerstring<string>(dr, "drive") + ":";
              item.Name_Lower = item.Name.ToLower();
              item.Fullpath = item.Name + @"\";
              item.Description = DALH.GetValueLeerstring<string>(dr, "Typ");
              item.IsHDD = true;
              // Adds free space to the description using the custom format "0,0", which inserts
              // group separators. For example, MBFree 12345 and Typ "Fixed" give "Fixed (12,345 MB
              // frei)" in an English culture. The separator follows the current culture.
              item.Description += " (" + String.Format("{0:0,0}", DALH.GetValueLeerstring<int>(dr, "MBFree")) + " MB frei)";
              result.Add(item);
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Lists the folders directly below sPath on the SQL Server machine, using xp_dirtree with
    /// depth 1.
    /// </summary>
    public static List<DSQLFolder> GetSubFolders(string sPath)
    {
      List<DSQLFolder> result = new List<DSQLFolder>();
      using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
      {
        sqlConn.Open();
        using (SqlCommand cmd = new SqlCommand("exec master.dbo.xp_dirtree @Path, @Level", sqlConn))
        {
          cmd.Parameters.Add("@Path", System.Data.SqlDbType.NVarChar, 255).Value = sPath;
          cmd.Parameters.Add("@Level", System.Data.SqlDbType.Int).Value = 1;
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              DSQLFolder item = new DSQLFolder();
              item.Name = DALH.GetValueLeerstring<string>(dr, "subdirectory");
              item.Name_Lower = item.Name.ToLower();
              // Fullpath is built by plain concatenation, so sPath must already end with a
              // backslash. For example, "D:\" plus "Backup" gives "D:\Backup\", which can be
              // passed straight back in for the next level.
              item.Fullpath = sPath + item.Name + @"\";
              item.IsFolder = true;
              result.Add(item);
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Creates the directory on the SQL Server machine through xp_create_subdir. It returns true
    /// whenever the call does not throw; a failure surfaces as an exception, not as false.
    /// </summary>
    public static bool CreateSubFolder(string sPath)
    {
      using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
      {
        sqlConn.Open();
        using (SqlCommand cmd = new SqlCommand("exec master.dbo.xp_create_subdir @Path", sqlConn))
        {
          cmd.Parameters.Add("@Path", System.Data.SqlDbType.NVarChar, 255).Value = sPath;
          cmd.ExecuteNonQuery();
          return true;
        }
      }
    }

    /// <summary>
    /// Describes one entry in the server-side drive and folder lists. GetFixedDrives sets IsHDD,
    /// and GetSubFolders sets IsFolder.
    /// </summary>
    public class DSQLFolder
    {
      public string Name { get; set; }
      public string Description { get; set; }
      public bool IsClient { get; set; }
      public bool IsHDD { get; set; }
      public bool IsFolder { get; set; }
      public string Fullpath { get; set; }
      //Helper
      public string Name_Lower { get; set; }
    }



    /// <summary>
    /// Holds one row of spBackup_GetBackupHistory. It adds display strings that stand in for null
    /// timestamps.
    /// </summary>
    public class DBBackupStatus
    {
      public string DBName { get; set; }
      public DateTime? LastBackup { get; set; }
      public DateTime? DBCreateDate { get; set; }
      /// <summary>
      /// Formats LastBackup as day.month.year hours:minutes:seconds, or returns a fixed warning
      /// text when no backup is recorded.
      /// </summary>
      public string LastBackupUI
      {
        get
        {
          if (LastBackup == null)
            return "nie gesichert!";
          else
            return LastBackup.Value.ToString("dd.MM.yyyy HH:mm:ss");
        }
      }
      public int? CopyStatus { get; set; }
      public DateTime? CopyWhen { get; set; }
      /// <summary>
      /// Same display rule as LastBackupUI, applied to CopyWhen.
      /// </summary>
      public string CopyWhenUI
      {
        get
        {
          if (CopyWhen == null)
            return "nie kopiert!";
          else
            return CopyWhen.Value.ToString("dd.MM.yyyy HH:mm:ss");
        }
      }
    }

    /// <summary>
    /// Maps every row of spBackup_GetBackupHistory into a DBBackupStatus. The date and status
    /// columns are read as nullable, so a NULL becomes null.
    /// </summary>
    public static List<DBBackupStatus> GetBackupHistory()
    {
      List<DBBackupStatus> result = new List<DBBackupStatus>();
      using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
      {
        sqlConn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spBackup_GetBackupHistory ", sqlConn))
        {
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              DBBackupStatus item = new DBBackupStatus();
              item.DBName = DALH.GetValueLeerstring<string>(dr, "DBName");
              item.LastBackup = DALH.GetValue<DateTime?>(dr, "LastBackup");
              item.DBCreateDate = DALH.GetValue<DateTime?>(dr, "DBCreateDate");
              item.CopyWhen = DALH.GetValue<DateTime?>(dr, "CopyWhen");
              item.CopyStatus = DALH.GetValue<int?>(dr, "CopyStatus");
              result.Add(item);
            }
          }
        }
      }
      return result;
    }

    public static string GetSQLHostName()
    {
      using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
      {
        sqlConn.Open();
        // SERVERPROPERTY('MachineName') returns the name of the machine the SQL Server instance
        // runs on.
        using (SqlCommand cmd = new SqlCommand("SELECT SERVERPROPERTY('MachineName')", sqlConn))
        {
          return (cmd.ExecuteScalar()).ToString();
        }
      }
    }


    /// <summary>
    /// Passes UserId to spBackup_SetLastLogin on the normal connection.
    /// </summary>
    public static void SetLastLogin(int UserId)
    {
      using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
      {
        sqlConn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spBackup_SetLastLogin @UserId", sqlConn))
        {
          cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = UserId;
          cmd.ExecuteNonQuery();
        }
      }
    }
    /// <summary>
    /// Returns the scalar from spBackup_GetLastLogin, cast to a nullable DateTime.
    /// </summary>
    public static DateTime? GetLastLogin()
    {
      using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
      {
        sqlConn.Open();
        using (SqlCommand cmd = new SqlCommand("exec spBackup_GetLastLogin", sqlConn))
        {
          return (DateTime?)cmd.ExecuteScalar();
        }
      }
    }


    /// <summary>
    /// Reads the From/To number ranges with their LastChanged values. The list is sorted by From in
    /// memory, so the result is ascending no matter what order the procedure returns.
    /// </summary>
    public static List<DGestohlenInfo> GetGestohlenInfo()
    {
      List<DGestohlenInfo> result = new List<DGestohlenInfo>();

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();

        using (SqlCommand cmd = new SqlCommand("exec spGestohlen_GetList", cn))
        {

          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              DGestohlenInfo e = new DGestohlenInfo();

              e.From = DALH.GetValue<long>(dr, "FromNr");
              e.To = DALH.GetValue<long>(dr, "ToNr");
              e.LastChanged = DALH.GetValue<long>(dr, "LastChanged");

              result.Add(e);
            }
          }

        }
      }
      return result.OrderBy(n => n.From).ToList();
    }

    /// <summary>
    /// Returns -1 when the procedure's scalar is DBNull, so callers can tell "no value" apart from
    /// a real long result.
    /// </summary>
    public static long GetGestohlenInfo_CS()
    {
      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();

        using (SqlCommand cmd = new SqlCommand("exec spGestohlen_CS", cn))
        {
          var cs = cmd.ExecuteScalar();
          if (cs == DBNull.Value)
            return -1;
          return (long)cs;
        }
      }
    }

    /// <summary>
    /// Like the PZN helpers, this runs on the caller's connection and transaction. It is typically
    /// paired with InsGestohlenInfo so that clearing and reinserting the ranges commit together.
    /// </summary>
    public static void ClearGestohlenInfo(SqlConnection cn, SqlTransaction st)
    {
      using (SqlCommand cmd = new SqlCommand("exec spGestohlen_Clear", cn))
      {
        cmd.Transaction = st;
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Inserts one range into the caller's transaction. Nothing checks the order of from and to
    /// here.
    /// </summary>
    public static void InsGestohlenInfo(SqlConnection cn, SqlTransaction st, long from, long to)
    {
      using (SqlCommand cmd = new SqlCommand("exec spGestohlen_Insert @FromNr, @ToNr", cn))
      {
        cmd.Transaction = st;
        cmd.Parameters.Add("@FromNr", System.Data.SqlDbType.BigInt).Value = from;
        cmd.Parameters.Add("@ToNr", System.Data.SqlDbType.BigInt).Value = to;
        cmd.ExecuteNonQuery();
      }
    }



    /// <summary>
    /// Result holder for GetRezeptkontrolle_Setup. Both dates stay null when the procedure returns
    /// no row or returns NULL.
    /// </summary>
    public class DRezeptkontrolleSetup
    {
      public DateTime? ErsteBuchungSMNW2 { get; set; }
      public DateTime? ErsteBuchungFlunitrazepamMitDokument { get; set; }
    }

    /// <summary>
    /// Always returns a non-null DRezeptkontrolleSetup, filled from the first row if one exists.
    /// The StartMethod and EndMethod calls bracket the database work. EndMethod is not reached if
    /// the query throws.
    /// </summary>
    public static DRezeptkontrolleSetup GetRezeptkontrolle_Setup()
    {
      QUAVABEXStopwatch SW0 = new QUAVABEXStopwatch();

      SW0.StartMethod();

      DRezeptkontrolleSetup result = new DRezeptkontrolleSetup();

      using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
      {
        cn.Open();
        using (DB.SqlCommand cmd = new DB.SqlCommand("exec spRezeptkontrolle_GetSetup", cn))
        {
          using (DB.SqlDataReader dr = cmd.ExecuteReader())
          {
            if (dr.Read())
            {
              result.ErsteBuchungFlunitrazepamMitDokument = DALH.GetValue<DateTime?>(dr, "ErsteBuchungFlunitrazepamMitDokument");
              result.ErsteBuchungSMNW2 = DALH.GetValue<DateTime?>(dr, "ErsteBuchungSMNW2");
            }
          }
        }
      }


      SW0.EndMethod("GetRezeptkontrolle_Setup", 0);
      return result;
    }


  }
}

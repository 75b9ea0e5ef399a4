/*
 * Groups three business-layer helpers: a Rijndael wrapper that turns strings into uppercase hex
 * ciphertext and back, a background upload worker, and a static class that picks and caches a WaWi
 * connection type. The upload worker runs on its own thread and holds an id obtained through the
 * spUploadSystem* stored procedures. In each series it takes up to five BelegConf numbers,
 * confirms each through SAPBO.BestaetigeLieferung and reports the resulting status back.
 * _CurrentId is the state all its database calls share: _TryGetId sets it, _Alive clears it when
 * no row comes back, _Die clears it after release, and uploads run only while it is set. The
 * connection class probes connection kinds in a fixed order, caches the first hit in a static
 * field and can write it to the Parameter table, where later GetMode calls with bUseParameter read
 * it.
 */
using DraleRia;
using DAL;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Data.SqlClient;
using System.Data;
using System.Data.Objects;

namespace BLL
{
    /// <summary>
    /// Holds one Rijndael instance with a fixed key and IV, so encrypting the same input always
    /// yields the same hex text; the helper must not be used after Dispose.
    /// </summary>
    public class RijndaelHelper : IDisposable
    {
        private Rijndael rijndael;

        private UTF8Encoding encoding;

        /// <summary>
        /// key must have a length Rijndael accepts (16, 24 or 32 bytes) and vector must match the
        /// block size, 16 bytes by default, or the property setters throw.
        /// </summary>
        public RijndaelHelper(byte[] key, byte[] vector)
        {
            encoding = new UTF8Encoding();
            rijndael = Rijndael.Create();
            rijndael.Key = key;
            rijndael.IV = vector;
        }

        /// <summary>
        /// Parses hex two characters per byte, e.g. "0AFF" gives {0x0A, 0xFF}; Convert.ToByte with
        /// base 16 accepts either letter case, and an odd length makes the last Substring call
        /// throw.
        /// </summary>
        private static byte[] GetBytes(string str)
        {
            int iLength = str.Length;
            byte[] sHex = new byte[iLength / 2];
            for (int i = 0; i < iLength; i += 2)
            {
                sHex[i/2] = Convert.ToByte(str.Substring(i, 2), 16);
            }

            return sHex;
        }

        /// <summary>
        /// Inverse of GetBytes: BitConverter yields "0A-FF", and removing the dashes leaves "0AFF",
        /// always uppercase; an empty array gives an empty string.
        /// </summary>
        private static string GetString(byte[] bytes)
        {
            string sText = BitConverter.ToString(bytes);
            sText = sText.Replace("-", "");
            return sText;
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of the input and hex-encodes them through GetString; a null
        /// input throws in encoding.GetBytes. Padding rounds the output up to whole blocks: with
        /// the default 16-byte block, a 5-byte input becomes 16 bytes (32 hex characters), and a
        /// 16-byte input becomes 32 bytes.
        /// </summary>
        public string Encrypt(string valueToEncrypt)
        {
            byte[] bytes = encoding.GetBytes(valueToEncrypt);

            using (var transform = rijndael.CreateEncryptor())
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The result is read inside this using block because disposing a CryptoStream
                    // also closes the MemoryStream beneath it.
                    using (CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        // The last block and its padding reach the MemoryStream only here, so this
                        // must run before reading.
                        cryptoStream.FlushFinalBlock();
                        // Writing left the position at the end; rewinding lets Read copy the whole
                        // ciphertext.
                        stream.Position = 0;
                        byte[] encrypted = new byte[stream.Length];
                        stream.Read(encrypted, 0, encrypted.Length);
                        return GetString(encrypted);
                    }
                }
            }
        }


        /// <summary>
        /// Reverses Encrypt: the hex text goes through GetBytes, through a decryptor, and the plain
        /// bytes are decoded as UTF-8. Only text from Encrypt with the same key and IV gives back
        /// the original string; padding is checked and stripped at FlushFinalBlock.
        /// </summary>
        public string Decrypt(string strin)
        {
            byte[] bytes = GetBytes(strin);
            using (var transform = rijndael.CreateDecryptor())
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        cryptoStream.FlushFinalBlock();
                        stream.Position = 0;
                        // stream.Length here is the plaintext length after the padding was
                        // removed.
                        byte[] decryptedBytes = new byte[stream.Length];
                        stream.Read(decryptedBytes, 0, decryptedBytes.Length);
                        return encoding.GetString(decryptedBytes);
                    }
                }
            }
        }

        public void Dispose()
        {
            if (rijndael != null)
                rijndael.Dispose();
        }
    }

    /// <summary>
    /// Background worker that uploads BelegConf records in series while holding a database-granted
    /// id; UploadSingle and SetSingleState do one-off uploads on the caller's thread.
    /// </summary>
    public class UploadManager
    {
        /// <summary>
        /// o_lck serializes StartThread; _CurrentManager and _Current are static, and StartThread
        /// creates a new worker only when no thread exists or the previous one has ended.
        /// </summary>
        static object o_lck = new object();
        static UploadManager _CurrentManager = null;
        static Thread _Current = null;
        /// <summary>
        /// Per-instance stop flag, set by Shutdown and polled by DoWork and WaitForSeconds.
        /// </summary>
        bool _bShutdown = false;

        // Time which will last between each check beetween BelegConfs(sec)
        const int SECONDS_CHECK_THREAD = 30;
        /// <summary>
        /// Counts loop passes; with the 5-second sleep per pass, the id check at the loop top fires
        /// once this reaches 6 (6 * 5 = 30).
        /// </summary>
        int iCheckThread = 0;

        // Time which will last between not-upload-cycle of a Uploadmanager (spUpldMgr is negative)
        const int SECONDS_SLEEP = 5;

        // Time which will last between each successful upload
        const int SECONDS_SLEEP_AFTERUPLOAD = 5;
        /// <summary>
        /// The _FAST values apply while FastMode is true, see GetWaitAfterUpload and
        /// GetWaitAfterSeries.
        /// </summary>
        const int SECONDS_SLEEP_AFTERUPLOAD_FAST = 2;

        // Contolls for how long the System waits, before tring to do other things after an upload
        const int SECONDS_SLEEP_AFTERUPLOAD_SERIES = 30;
        const int SECONDS_SLEEP_AFTERUPLOAD_SERIES_FAST = 5;

        // Wait time after the OutThread could not find IDs
        const int SECONDS_SLEEP_AFTER_NO_ID = 60;

        // Waittime when there are no BelegConfs left
        const int SECONDS_SLEEP_IDLE = 60;

        /* Number of BelegConfs that time will be uploaded maximally per upload-cycle */
        const int UPLOADITEMS = 5;


        public static UploadManager CurrentManager
        {
            get
            {
                return _CurrentManager;
            }
        }

        /// <summary>
        /// A second call while the worker is alive does nothing; otherwise CurrentManager is
        /// replaced by the new instance. SetApartmentState must be called before Start.
        /// </summary>
        public static void StartThread()
        {
            lock (o_lck)
            {
                if ((_Current == null) || (!_Current.IsAlive))
                {
                    _CurrentManager = new UploadManager();
                    _Current = new Thread(_CurrentManager.DoWork);
                    _Current.SetApartmentState(ApartmentState.STA);
                    _Current.Start();
                }
            }
        }

        /// <summary>
        /// Only sets the flag; DoWork finishes its current step, leaves the loop and releases its
        /// id via _Die, so the thread ends some time after this returns.
        /// </summary>
        public void Shutdown()
        {
            _bShutdown = true;
        }

        /// <summary>
        /// Id returned by spUploadSystemTryGetId; null means none is held and DoWork skips
        /// uploading. UploadSingle and SetSingleState write the same field.
        /// </summary>
        string _CurrentId = null;

        public UploadManager()
        {
        }

        /// <summary>
        /// Shortens the waits after each upload and series; DoWork sets it back to false when
        /// _TakeBeleg returns nothing.
        /// </summary>
        public bool FastMode { get; set; }

        int GetWaitAfterSeries()
        {
            if (this.FastMode)
                return SECONDS_SLEEP_AFTERUPLOAD_SERIES_FAST;
            else
                return SECONDS_SLEEP_AFTERUPLOAD_SERIES;
        }

        int GetWaitAfterUpload()
        {
            if (this.FastMode)
                return SECONDS_SLEEP_AFTERUPLOAD_FAST;
            else
                return SECONDS_SLEEP_AFTERUPLOAD;
        }

        /// <summary>
        /// Each pass: once the counter allows, try to get an id if none is held and wait 60 seconds
        /// on failure; with an id, run a series of up to UPLOADITEMS records; then sleep 5 seconds
        /// and confirm the id with _Alive. On shutdown the id is released with _Die.
        /// </summary>
        void DoWork()
        {
            // Runs once at thread start, before any id is requested.
            _ResetUploadTries();

            // Last processed BelegConfNr, passed as MinId to the next take; it starts at 0 and
            // carries over between series.
            int iLastId = 0;

            while (!_bShutdown)
            {
                // Trace: passes with iCheckThread 0 to 5 skip this; the pass that sees 6 resets it
                // and the increment below makes it 1, so the check repeats every sixth pass, about
                // 30 seconds of base sleep plus any upload time.
                if (iCheckThread * SECONDS_SLEEP >= SECONDS_CHECK_THREAD)
                {
                    this.iCheckThread = 0;
                    // Short-circuit: _TryGetId runs only when no id is held, so a held id is never
                    // replaced here.
                    if ((this._CurrentId==null) && (!this._TryGetId(false)))
                    {
                        WaitForSeconds(SECONDS_SLEEP_IDLE);
                    }

                }
                this.iCheckThread++;


                if (_CurrentId != null)
                {
                    // The series also ends early when nothing is left or the id is lost, and i--
                    // gives extra turns for numbers with no matching row.
                    for (int i = 0; i < UPLOADITEMS; i++)
                    {
                        try
                        {
                            // A null result ends the series and turns FastMode off.
                            int? iId = _TakeBeleg(iLastId);
                            if (!iId.HasValue)
                            {
                                FastMode = false;
                                break;
                            }

                            // A fresh context per record, so the entity reflects the store at this
                            // moment.
                            using (var Entities = DT.GetNewEntities())
                            {
                                var beleg = Entities.BelegConf.FirstOrDefault(_ => _.BelegConfNr == iId.Value);
                                if (beleg != null)
                                {
                                    // The status reported is whatever beleg.ConfStatus holds after
                                    // BestaetigeLieferung returns.
                                    BLL.BOs.SAPBO.BestaetigeLieferung(beleg);
                                    this._PutBeleg(iId.Value, beleg.ConfStatus);
                                }
                                else
                                {
                                    // No entity for this number: it is reported with status 2, and
                                    // i-- keeps it from counting toward the five uploads of this
                                    // series.
                                    this._PutBeleg(iId.Value, 2);
                                    i--;
                                }
                            }

                            // Reached only without an exception, so after a failure the next take
                            // uses the previous iLastId again.
                            iLastId = iId.Value;

                            WaitForSeconds(GetWaitAfterUpload());

                            // A lost id ends the series at once; _Alive has already set _CurrentId
                            // to null, so uploads stop until the next id check.
                            if (!_Alive())
                            {
                                Logging.WriteError("CurrentId Null ... Abbruch der Hochlade-Schleife!");
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged and the for loop moves on, so each failed attempt
                            // still uses one of the five turns.
                            Logging.WriteError("Interner Fehler innerhalb der UploadManager-Schleife: \r\n" + ex.ToString());
                        }
                    }

                    WaitForSeconds(GetWaitAfterSeries());

                    // The return value is not needed; a lost id shows up as _CurrentId being null.
                    _Alive();
                }

                WaitForSeconds(SECONDS_SLEEP);

                _Alive();
            }

            // Releases the id once Shutdown ends the loop.
            _Die();
        }

        /// <summary>
        /// Forces an id, takes this exact number, reloads and confirms the record, reports its
        /// status, reloads again and releases the id. It writes the same _CurrentId as DoWork, so
        /// called on the running CurrentManager it replaces the loop's id and clears it at the end.
        /// </summary>
        public void UploadSingle(BelegConf beleg)
        {
            _TryGetId(true);

            _TakeSpecificBeleg(beleg.BelegConfNr);
            // StoreWins replaces the local values of beleg with the database's, so the upload
            // starts from the stored state.
            beleg.GetContext().Refresh(RefreshMode.StoreWins, beleg);
            beleg.ConfStatusChanged();

            BLL.BOs.SAPBO.BestaetigeLieferung(beleg);
            _PutBeleg(beleg.BelegConfNr, beleg.ConfStatus);

            // Reload so the caller's object shows what the database holds after _PutBeleg.
            beleg.GetContext().Refresh(RefreshMode.StoreWins, beleg);
            beleg.ConfStatusChanged();

            _Die();
        }

        /// <summary>
        /// Like UploadSingle without the upload: takes the record, reports confStatus as given and
        /// releases the id.
        /// </summary>
        public void SetSingleState(BelegConf beleg, int confStatus)
        {
            _TryGetId(true);

            _TakeSpecificBeleg(beleg.BelegConfNr);
            _PutBeleg(beleg.BelegConfNr, confStatus);

            _Die();
        }

        /// <summary>
        /// Sleeps in one-second steps so Shutdown is noticed within about a second; zero or
        /// negative values return at once.
        /// </summary>
        private void WaitForSeconds(int seconds)
        {
            if (_bShutdown)
                return;

            for (int i = 0; i < seconds; i++)
            {
                Thread.Sleep(1000);
                if (_bShutdown)
                    return;
            }
        }

        /// <summary>
        /// Its UPDATE runs only while the current date is before a fixed cutoff: rows with
        /// ConfStatus 2, UploadTries of 15 or more and a BuchungsDatum on or after a fixed date get
        /// UploadTries set to 10, and the changed-row count is logged.
        /// </summary>
        private void _ResetUploadTries()
        {
            if (DateTime.Now <= new DateTime(2021, 12, 1))
            {
                Logging.WriteMessage("_ResetUploadTries", "Start");

                using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
                {
                    conn.Open();
                    using (SqlCommand cmAPO = new SqlCommand("UPDATE BelegConf SET UploadTries = 10 WHERE ConfStatus = 2 AND UploadTries >= 15 AND BuchungsDatum >= '1.7.2021'"))
                    {
                        cmAPO.Connection = conn;
                        int iRet = cmAPO.ExecuteNonQuery();
                        Logging.WriteMessage("_ResetUploadTries", "Count: " + iRet.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Sends a fresh Guid, this node's name and the force flag to spUploadSystemTryGetId. If a
        /// row comes back, its ThreadId becomes _CurrentId, which may differ from the Guid sent;
        /// with no row it returns false and leaves _CurrentId unchanged.
        /// </summary>
        private bool _TryGetId(bool bForce = false)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmAPO = new SqlCommand(@"exec spUploadSystemTryGetId @ThreadId, @Node, @Force"))
                {
                    cmAPO.Connection = conn;
                    cmAPO.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = Guid.NewGuid().ToString();
                    // Machine name plus process id, e.g. "SRV01_4711".
                    cmAPO.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = Environment.MachineName + "_" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                    cmAPO.Parameters.Add("@Force", SqlDbType.Bit).Value = bForce;
                    using (SqlDataReader dr = cmAPO.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            _CurrentId = (string)dr["ThreadId"].ToString();
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Heartbeat: returns false without a database call when no id is held; if the procedure
        /// returns no row, _CurrentId is set to null.
        /// </summary>
        private bool _Alive()
        {
            if (_CurrentId == null)
                return false;

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmAPO = new SqlCommand(@"exec spUploadSystemAlive @ThreadId"))
                {
                    cmAPO.Connection = conn;
                    cmAPO.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = _CurrentId ?? (object)DBNull.Value;
                    using (SqlDataReader dr = cmAPO.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return true;
                        }
                        else
                        {
                            this._CurrentId = null;
                            return false;
                        }
                    }
                }
            }
        }

        private void _Die()
        {
            if (_CurrentId == null)
                return;

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmAPO = new SqlCommand(@"exec spUploadSystemDie @ThreadId, @Node"))
                {
                    cmAPO.Connection = conn;
                    cmAPO.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = _CurrentId;
                    cmAPO.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = Environment.MachineName;
                    cmAPO.ExecuteNonQuery();
                    this._CurrentId = null; 
                }
            }
        }

        /// <summary>
        /// Returns the BelegConfNr of the first row from spUploadSystemTakeBeleg, or null when none
        /// comes back; the cast needs a non-null int column. _TakeBeleg sends the last processed
        /// number with Specific false, _TakeSpecificBeleg an exact number with Specific true.
        /// </summary>
        private int? __TakeBeleg(int MinId, bool bSpecific)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmAPO = new SqlCommand(@"exec spUploadSystemTakeBeleg @ThreadId, @MinId, @Specific"))
                {
                    cmAPO.Connection = conn;
                    cmAPO.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = _CurrentId;
                    cmAPO.Parameters.Add("@MinId", SqlDbType.Int).Value = MinId;
                    cmAPO.Parameters.Add("@Specific", SqlDbType.Bit).Value = bSpecific;
                    using (SqlDataReader dr = cmAPO.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return (int)dr["BelegConfNr"];
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
        }

        private int? _TakeBeleg(int BelegConfNr)
        {
            return __TakeBeleg(BelegConfNr, false);
        }

        private int? _TakeSpecificBeleg(int BelegNr)
        {
            return __TakeBeleg(BelegNr, true);
        }

        /// <summary>
        /// ThreadId defaults to the held id, so callers normally pass only number and status.
        /// </summary>
        private void _PutBeleg(int BelegConfNr, int Status, string ThreadId = null)
        {
            if (ThreadId == null)
                ThreadId = _CurrentId;

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmAPO = new SqlCommand(@"exec spUploadSystemPutBeleg @ThreadId, @BelegConfNr, @Status"))
                {
                    cmAPO.Connection = conn;
                    cmAPO.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = ThreadId;
                    cmAPO.Parameters.Add("@BelegConfNr", SqlDbType.Int).Value = BelegConfNr;
                    cmAPO.Parameters.Add("@Status", SqlDbType.Int).Value = Status;
                    cmAPO.ExecuteNonQuery();
                }
            }
        }
    }

    /// <summary>
    /// Static WaWi connection selector: probes connection kinds, caches the result in _mode and
    /// builds the matching IAnyConnection.
    /// </summary>
    public static class WaWiConnectionManager
    {
        /// <summary>
        /// Same as assigning SchreibeLog; the two catch blocks below skip logging when it is null.
        /// </summary>
        public static void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            SchreibeLog = dlg;
        }

        public static AnyConnectionHelper.dlgSchreibeLog SchreibeLog { get; set; }

        public static bool CheckAIT2Connection()
        {
            return AIT2Connection.TestAIT2();
        }

        public static bool CheckAITConnection()
        {
            return AIT1Connection.TestAIT1("ait");
        }

        public static bool CheckApoConnection()
        {
            return ApoConnection.TestAPO(SchreibeLog);
        }

        /// <summary>
        /// Succeeds when TestDRAMEVAN returns 1 or more; that value is stored as DRAMEVANMandantId
        /// in the first Parameter row. A failure while saving is only logged and the method still
        /// returns true.
        /// </summary>
        public static bool CheckDRAMEVANConnection()
        {
            int iRet = DRAMEVANConnection.TestDRAMEVAN(DraleRia.Fixwerte.Parameter.DRAMEVANMandantId.ToString(), Fixwerte.Parameter.AVSTNS);
            if (iRet >= 1)
            {
                try
                {
                    using (TORVANOREntities Entities = DT.GetNewEntities())
                    {
                        var dbParameter = (from p in Entities.Parameter select p).FirstOrDefault();
                        if (dbParameter != null)
                        {
                            dbParameter.DRAMEVANMandantId = iRet;
                            Entities.SaveChanges();
                        }
                    }
                    // Reloads the shared parameter object so Fixwerte.Parameter sees the value
                    // saved through a separate context.
                    Fixwerte.ParameterEntities.Refresh(RefreshMode.StoreWins, Fixwerte.Parameter);
                }
                catch (Exception ex)
                {
                    if (SchreibeLog != null)
                        SchreibeLog("SetDRAMEVANMandant: " + ex.ToString());
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Detection runs only while this is Unknown, so NothingFound is also kept and not probed
        /// again in this process.
        /// </summary>
        static WaWiConnectionType _mode = WaWiConnectionType.Unknown;

        /// <summary>
        /// Reads only the stored WawiTyp, without probing or touching the cache.
        /// </summary>
        public static bool IsRezeptkontrolleAvailable()
        {
            if (GetMode(true, true) == WaWiConnectionType.DALTATRO2Connection)
                return true;

            return false;
        }

        /// <summary>
        /// A cached mode is returned regardless of the flags. Otherwise, with bUseParameter, a
        /// nonzero stored WawiTyp is taken as is; else the probes run and the first success wins.
        /// bUseOnlyParameter returns the stored value directly and neither reads nor writes the
        /// cache.
        /// </summary>
        public static WaWiConnectionType GetMode(bool bUseParameter = true, bool bUseOnlyParameter = false)
        {
            if (bUseOnlyParameter)
                return (WaWiConnectionType)Fixwerte.Parameter.WawiTyp;

            if (_mode==WaWiConnectionType.Unknown)
            {
                // A stored value skips probing and is cached without being written back.
                if (bUseParameter && Fixwerte.Parameter.WawiTyp != 0)
                {
                    _mode = (WaWiConnectionType)Fixwerte.Parameter.WawiTyp;
                    return _mode;
                }

                // Order matters: if both AIT2 and AIT answer, AIT2 wins; CheckDRAMEVANConnection
                // also saves DRAMEVANMandantId when it succeeds.
                if (CheckAIT2Connection())
                {
                    _mode = WaWiConnectionType.DALTATRO2Connection;
                }
                else if (CheckAITConnection())
                {
                    _mode = WaWiConnectionType.DALTATROConnection;
                }
                else if (CheckDRAMEVANConnection())
                {
                    _mode = WaWiConnectionType.DRAMEVANConnection;
                }
                else if (CheckApoConnection())
                {
                    _mode = WaWiConnectionType.ApoConnection;
                }
                else
                {
                    // Wenn gar nichts gefunden wurde!
                    _mode = WaWiConnectionType.NothingFound;
                }

                // Only a found mode is persisted, so NothingFound leaves the stored WawiTyp as it
                // was.
                if (bUseParameter && _mode != WaWiConnectionType.Unknown && _mode != WaWiConnectionType.NothingFound)
                {
                    try
                    {
                        using (TORVANOREntities Entities = DT.GetNewEntities())
                        {
                            var dbParameter = Entities.Parameter.FirstOrDefault();
                            if (dbParameter != null)
                            {
                                dbParameter.WawiTyp = (int)_mode;
                                Entities.SaveChanges();
                            }
                        }
                        Fixwerte.ParameterEntities.Refresh(RefreshMode.StoreWins, Fixwerte.Parameter);
                    }
                    catch (Exception ex)
                    {
                        if (SchreibeLog != null)
                            SchreibeLog("GetWaWiMode " + ex.ToString());
                    }
                }
            }
            return _mode;
        }

        /// <summary>
        /// Creates a new connection object per call; any other mode, such as NothingFound, yields
        /// null, so callers must check.
        /// </summary>
        public static IAnyConnection GetCurrentWaWiConnection(bool bUseParameter = true)
        {
            WaWiConnectionType wawiMode = GetMode(bUseParameter);

            if (wawiMode == WaWiConnectionType.DALTATRO2Connection)
            {
                return new AIT2Connection();
            }
            else if (wawiMode == WaWiConnectionType.DALTATROConnection)
            {
                return new AIT1Connection();
            }
            else if (wawiMode == WaWiConnectionType.DRAMEVANConnection)
            {
                return new DRAMEVANConnection();
            }
            else if (wawiMode == WaWiConnectionType.ApoConnection)
            {
                return new ApoConnection(false);
            }
            else if (wawiMode == WaWiConnectionType.ApoConnectionMitB)
            {
                return new ApoConnection(true);
            }

            return null;
        }

        /// <summary>
        /// Maps a stored WawiTyp number to a display label; unlisted numbers give "NotImplemented".
        /// </summary>
        public static string GetWawiTextFromId(int WawiTyp)
        {
            switch (WawiTyp)
            {
                case 0: // NotTested
                    return "Unbekannt!";
                case 5: // NothingFound
                    return "Keine gefunden!";
                case 30: // AITConnection
                    return "AIT";
                case 10: // AIT2Connection
                    return "AIT2";
                case 20: // DRAMEVANConnection
                    return "Scan1";
                case 40: // ApoConnection
                    return "Scan2";
                case 45: // ApoConnectionMitB
                    return "Scan2MitB";
                default:
                    return "NotImplemented";
            }
        }
    }
}

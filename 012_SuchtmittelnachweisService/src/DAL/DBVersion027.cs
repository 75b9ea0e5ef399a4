
/*
 * Builds the complete version-27 database schema as an ordered series of DBDefinition objects that
 * InitTables appends to lstCreates. Each object carries one kind of SQL text: table entries set
 * Name and CommandCreate, index entries set only CommandIndex, and two nameless entries set
 * CommandUpdate to empty DBVersion and insert 27. Entries sit in lstCreates in the order they are
 * added, and every table named in a REFERENCES clause is added before any table that points at it.
 * Every SQL fragment ends in \r\n, which also confines the inline -- remarks inside the statements
 * to their own line.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion027 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Fills lstCreates with one entry per table, index or version statement. It only builds
        /// SQL text and adds entries; it executes nothing itself. Nothing here clears lstCreates
        /// first, so a second call on the same instance appends a second full set of entries after
        /// the first.
        /// </summary>
        public void InitTables()
        {
            // Declared once and given a fresh instance at the start of every section. Because it
            // can be assigned null, DBDefinition is a reference type, so a new object per section
            // keeps later property assignments away from objects already passed to lstCreates.Add.
            DBDefinition def = null;

            #region DBVersion
            // DBVersion stores the schema version as text in Versionsnummer. IDENTITY(1,1) numbers
            // rows 1, 2, 3 and so on in insert order.
            def = new DBDefinition();
            def.Name = "DBVersion";
            def.CommandCreate = "";
            // Each fragment ends in \r\n so the assembled statement keeps one column per line.
            // This matters wherever a fragment carries a -- remark, because T-SQL ends such a
            // remark at the line break.
            def.CommandCreate += "CREATE TABLE DBVersion\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            def.CommandCreate += ")\r\n";

            // This entry has a Name and CommandCreate but no CommandUpdate. The version value
            // itself comes from the two entries that follow.
            lstCreates.Add(def);


            // A separate entry with only CommandUpdate set and no Name. Its DELETE removes every
            // row from DBVersion, so the INSERT in the next entry leaves a single row instead of
            // adding to rows left by earlier versions.
            def = new DBDefinition();
            def.CommandUpdate = "";
            def.CommandUpdate += "DELETE FROM DBVersion\r\n";

            lstCreates.Add(def);


            def = new DBDefinition();
            def.CommandUpdate = "";
            // The literal 27 is an integer going into a VARCHAR(100) column, so SQL Server
            // converts it implicitly and the stored text is '27'. When it runs after the DELETE
            // above, DBVersion ends up with exactly one row whose value matches the 027 in this
            // class's name.
            def.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (27) \r\n";

            lstCreates.Add(def);

            #endregion

            #region ChangesetInformation

            // The identity key column of ChangesetInformation carries the table's own name. Jahr
            // and the three counters are all nullable, so a row can be inserted with any subset of
            // them. PosLastChanged and BelegLastChanged are bigint, eight bytes wide, the same
            // width as a SQL Server timestamp value.
            def = new DBDefinition();
            def.Name = "ChangesetInformation";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "    Jahr INT,\r\n";
            def.CommandCreate += "    PosLastChanged bigint,\r\n";
            def.CommandCreate += "    BelegLastChanged bigint,\r\n";
            def.CommandCreate += "    PositionsCount int\r\n";
            def.CommandCreate += ")\r\n";

            lstCreates.Add(def);

            #endregion


            #region UebungsInfo

            def = new DBDefinition();
            def.Name = "UebungsInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Both flags are NOT NULL DEFAULT 0, so an INSERT that lists no columns (INSERT ...
            // DEFAULT VALUES) produces UebungsDatenbank = 0 and Dirty = 0.
            def.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            def.CommandCreate += ")\r\n";

            lstCreates.Add(def);


            #endregion


            #region Suchtmittel
            // StaerkeStueck and SubstanzUmrechnung both reference Suchtmittel, so this entry has
            // to stay ahead of both in lstCreates. SQL Server rejects a REFERENCES clause whose
            // target table does not exist yet.
            def = new DBDefinition();
            def.Name = "Suchtmittel";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            def.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // TINYINT limits Typ to the whole numbers 0 through 255. Any larger code fails on
            // insert with an arithmetic overflow.
            def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // SG2_Kz, Einheit and ManuelleAnlage are NOT NULL with no default, so every INSERT
            // into Suchtmittel has to name them. Bezeichnung and Typ have the same requirement.
            def.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            def.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            // DD_Eigenpflege defaults to 1 while DD_Exportiert defaults to 0, so a row inserted
            // without either column starts with the pair 1/0.
            def.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            def.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // TimeStamp is SQL Server's rowversion type. The server fills it with a database-wide
            // increasing binary(8) value on every insert and update, and it cannot be written
            // directly. The same LastChanged column recurs in many tables below.
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region StaerkeStueck
            def = new DBDefinition();
            def.Name = "StaerkeStueck";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES with no column list targets the primary key of Suchtmittel, which is
            // SuchtmittelNr. Together with NOT NULL, this means every StaerkeStueck row must point
            // at an existing Suchtmittel row.
            def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The trailing --UPD durch SP is a T-SQL remark inside the statement. The comma placed
            // before it keeps the column list valid, and the \r\n after it ends the remark, so the
            // following columns are still created.
            def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            def.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    StueckZahl INTEGER,\r\n";
            def.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            // StaerkeNr is NOT NULL without a default and must be supplied on insert. StueckZahl,
            // by contrast, is nullable even though HatStueckZahl defaults to 0.
            def.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            // As on the GesamtBezeichnung line, the remarks after the commas are dropped by the
            // server, so these columns are created under the names IstAktiv and IstNurAnbruch,
            // both defaulting to 0.
            def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            def.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            def.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion

            #region SubstanzUmrechnung
            // SubstanzUmrechnung is also tied to Suchtmittel by a mandatory key. Mengeninhalt
            // DECIMAL(10,3) keeps three decimal places and at most seven digits before the point.
            // For example, 12.5 is stored as 12.500, and any value from 10,000,000 upward
            // overflows.
            def = new DBDefinition();
            def.Name = "SubstanzUmrechnung";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            def.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion

            #region Benutzer
            // Benutzer is referenced by the signature columns of Abschluss, Beleg and Position and
            // by DokumentZuordnung, so it is added before all of them.
            def = new DBDefinition();
            def.Name = "Benutzer";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Benutzer\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BenutzerName here is non-Unicode VARCHAR(20), narrower than the NVARCHAR(50)
            // BenutzerName in Protokoll. A name that fits Protokoll can therefore exceed this
            // column.
            def.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            def.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            def.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            def.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            def.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            def.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // IstSuperUser and the five rights flags after it are NOT NULL with no default, so an
            // INSERT must list each of them. Only Signieren and istDeaktiviert fall back to 0.
            def.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            def.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            def.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            def.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            def.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            def.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            def.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // getdate() is evaluated by the server when the row is inserted without AngelegtAm, so
            // the value is the server's local date and time, not the client's.
            def.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            def.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            def.CommandCreate += "    LastChanged timestamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region Kunde
            // Kunde rows are referenced from Beleg.KundeNr. Apart from the key and row version,
            // every column is nullable or defaulted, so a customer can be stored with no name at
            // all.
            def = new DBDefinition();
            def.Name = "Kunde";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Kunde\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed width, so a shorter SVNr is padded with trailing spaces to ten
            // characters, and a longer one is rejected.
            def.CommandCreate += "    SVNr CHAR(10),\r\n";
            def.CommandCreate += "    Titel NVARCHAR(100),\r\n";
            def.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
            def.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
            def.CommandCreate += "    Name NVARCHAR(100),\r\n";
            def.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
            def.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
            def.CommandCreate += "    Ort NVARCHAR(80),\r\n";
            def.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            def.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            def.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
            def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region Lieferant
            // Lieferant rows are referenced from Beleg.LieferantNr. Name and ManuelleAnlage are
            // the only columns an insert has to supply; the others are nullable or defaulted.
            def = new DBDefinition();
            def.Name = "Lieferant";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Lieferant\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            def.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            def.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            def.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            def.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            def.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region Parameter
            def = new DBDefinition();
            def.Name = "Parameter";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Parameter\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";

            // The settings columns are NOT NULL with defaults, so a row inserted with only
            // defaults already has usable values: empty strings, 0 flags, and -1 for DRAMEVANMandantId.
            def.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            def.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            def.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";

            def.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            // LieferantNr has no REFERENCES clause, so its default 0 is accepted even though
            // Lieferant identity keys start at 1 and no Lieferant row can have key 0.
            def.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // The leading -- turns this fragment into a T-SQL remark, so no Signatur column is
            // created. The \r\n closes the remark before SignaturAutomatisch.
            def.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            // SignaturAutomatisch defaults to 1 while SignaturNachJederBuchung defaults to 0, so a
            // defaulted row starts with the first setting on and the second off.
            def.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            def.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            def.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
            def.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            def.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            def.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            def.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            def.CommandCreate += "    StammURL nvarchar(500),\r\n";
            // DisableAutoRotate, Anbruch and the later selection settings are INT rather than BIT.
            // The column therefore accepts any integer, not just 0 and 1.
            def.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";

            def.CommandCreate += "    DRAMEVANMandantId INT NOT NULL DEFAULT -1,\r\n";
            def.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
            def.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
            // The Sicherungsstrecke group is one on/off flag plus three nullable nvarchar(500)
            // values. Only the flag has a default, which is 0.
            def.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
            def.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
            def.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";
            def.CommandCreate += "    LagerstandsAnzeigeAuswahl INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    SuchtmittelauswahlSortierung INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    SuchtmittelauswahlDeaktivierte INT NOT NULL DEFAULT 0,\r\n";

            def.CommandCreate += "    LastChanged TimeStamp\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region SicherungsstreckeHistory
            // Every data column in SicherungsstreckeHistory is NOT NULL with no default, so each
            // insert has to supply DBName, both paths, CopyWhen and CopyStatus. This table has no
            // LastChanged row version.
            def = new DBDefinition();
            def.Name = "SicherungsstreckeHistory";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";

            def.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
            def.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
            def.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
            def.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
            def.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region Abschluss
            // Abschluss refers to Benutzer twice. Both signature columns are nullable, and SQL
            // Server skips the foreign-key check for NULL, so a row can exist before anyone has
            // recorded or signed it.
            def = new DBDefinition();
            def.Name = "Abschluss";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Abschluss\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";

            def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            // JournalNummer is required, while JournalNummerVon and JournalNummerBis may stay
            // NULL. Nothing in this table keeps Von at or below Bis.
            def.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            def.CommandCreate += "    JournalNummerBis INTEGER,\r\n";

            def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";

            // Status and Typ are TINYINT NOT NULL without defaults, so each is limited to 0
            // through 255 and must be given on insert.
            def.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";

            // NVARCHAR(MAX) holds text of up to 2 GB, so neither remark column imposes a practical
            // length limit.
            def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            def.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";

            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    LastChanged timestamp\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region Abschluss Check
            // AbschlussCheck has one nullable BIT column and no primary key. It is a heap that can
            // hold any number of rows, including duplicates and NULLs.
            def = new DBDefinition();
            def.Name = "AbschlussCheck";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "  CanDo BIT\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion



            #region Beleg
            // Beleg references Kunde, Lieferant and Benutzer, all added earlier. It also refers to
            // itself three times, through Korrigiert, KorrigiertVon and AnbruchZu. A
            // self-reference is allowed inside its own CREATE TABLE because the key it points to
            // is declared in the same statement.
            def = new DBDefinition();
            def.Name = "Beleg";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Beleg\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";

            def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum are DATE and keep no time of day, whereas the signature
            // dates are datetime and keep the time.
            def.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            def.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    LagerAuftragsNummer NVARCHAR(20),\r\n";
            // KundeNr and LieferantNr are both nullable. The schema allows a Beleg with a
            // customer, a supplier, both, or neither.
            def.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            def.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            def.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            def.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu each hold the BelegNr of another Beleg or
            // NULL. The foreign key only requires that a non-NULL value names an existing row.
            def.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            def.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            def.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDokuBeleg BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion

            #region Beleg indizes
            // Index entries carry only CommandIndex and no Name, and they follow the Beleg entry
            // so the table exists first. Columns in INCLUDE are stored in the index leaf rows
            // without being part of the key, so a query on AnbruchZu that needs only BelegNr can
            // be answered from this index alone.
            def = new DBDefinition();
            def.CommandIndex = "";
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Keyed on Jahr and then IstEBBeleg. A filter such as Jahr = @jahr AND IstEBBeleg = 1
            // seeks on both key columns and reads BelegNr and Datum from the leaf rows without
            // touching the table.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Key order matters here. Seeks have to fix IstEBBeleg first, so a query that filters
            // only on Sig_Signator or only on Jahr cannot seek on this index, because those are
            // the second and third keys.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // With Jahr as the only key and BelegNr and LastChanged included, one year's Beleg
            // rows and their row versions can be read from the index without touching the table.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // This is the reverse arrangement of the index above: keyed by BelegNr and carrying
            // Jahr and LastChanged, for lookups that start from BelegNr.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            lstCreates.Add(def);

            #endregion

            #region Position
            // Each Position belongs to exactly one Beleg, because BelegNr is NOT NULL. A Position
            // may also point at a StaerkeStueck, at signing Benutzer rows, and through AnbruchZu
            // at another Position. All of these referenced tables are added earlier.
            def = new DBDefinition();
            def.Name = "Position";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Position\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            def.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    StaerkeStueckNr INTEGER REFERENCES StaerkeStueck,\r\n";
            // Menge is required and rounds to three decimals, like the other DECIMAL(10,3)
            // quantities. For example, 0.12345 is stored as 0.123. Negative values are not
            // excluded by the type.
            def.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            // LagerstandSG3 is explicitly nullable, so rows whose SG3 value is unknown simply
            // leave it NULL.
            def.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            def.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            def.CommandCreate += "    StueckVoll INTEGER,\r\n";
            def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            // Storniert is NOT NULL with no default, so every Position insert has to state whether
            // the line is cancelled.
            def.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDokuZeile BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region Position indizes

            def = new DBDefinition();
            def.CommandIndex = "";
            // Keyed on BelegNr and then PositionNr. All positions of one Beleg lie together in the
            // index, ordered by PositionNr.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(def);


            def = new DBDefinition();
            def.CommandIndex = "";
            // All three columns are keys, so a query grouping by StaerkeStueckNr and BelegNr and
            // summing Menge finds every value it needs inside this index.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // BelegNr followed by LastChanged lets the row versions of one Beleg's positions be
            // compared without reading the wide Position rows.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // A single-column index for seeks by JournalNummer.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(def);

            
            def = new DBDefinition();
            lstCreates.Add(def);

            #endregion

            #region BelegConf
            // BelegConf references Beleg through a nullable BelegNr. BuchungsDatum defaults to the
            // server time and ConfStatus to 0, and all other columns are nullable, so INSERT ...
            // DEFAULT VALUES succeeds. UploadSystemId is bigint like UploadSystem's key, but it
            // has no REFERENCES clause.
            def = new DBDefinition();
            def.Name = "BelegConf";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE BelegConf\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	BelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";

            def.CommandCreate += "	BelegNr INT REFERENCES Beleg, \r\n";
            def.CommandCreate += "	\r\n";
            def.CommandCreate += "	BuchungsDatum datetime NOT NULL default getdate(),\r\n";
            def.CommandCreate += "	ConfDatum datetime,\r\n";
            def.CommandCreate += "	ConfStatus INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "	CustomerId NVARCHAR(20),\r\n";
            def.CommandCreate += "	DeliveryNumber NVARCHAR(20),\r\n";
            def.CommandCreate += "	WarehouseJobNumber NVARCHAR(20),\r\n";
            def.CommandCreate += "	AllPositionsOk BIT,\r\n";
            def.CommandCreate += "	UploadSystemId bigint,\r\n";
            def.CommandCreate += "	UploadTries int,\r\n";
            def.CommandCreate += "	FirstTry datetime,\r\n";
            def.CommandCreate += "	LastTry datetime,\r\n";
            def.CommandCreate += "	LastChanged timestamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region BelegOrigPosition
            // BelegOrigPosition and the next table share the same column layout, and both
            // reference BelegConf, which is why BelegConf is added first. Menge is the only value
            // an insert has to supply.
            def = new DBDefinition();
            def.Name = "BelegOrigPosition";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	BelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";

            def.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            def.CommandCreate += "	\r\n";
            def.CommandCreate += "	OrigPosNr INT,\r\n";
            def.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            def.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            def.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region BelegConfPosition
            // Same layout as BelegOrigPosition, in its own table with its own identity numbering.
            // Key values in the two tables can therefore coincide.
            def = new DBDefinition();
            def.Name = "BelegConfPosition";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	BelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";

            def.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            def.CommandCreate += "	\r\n";
            def.CommandCreate += "	OrigPosNr INT,\r\n";
            def.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            def.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            def.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion


            #region Protokoll
            // Apart from the identity key, Zeitpunkt is the only required column. The year and
            // maximum-number columns are nullable INTs. DokumentZuordnung references this table,
            // so it comes earlier in the list.
            def = new DBDefinition();
            def.Name = "Protokoll";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Protokoll\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            def.CommandCreate += "    Node NVARCHAR(16),\r\n";
            def.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            def.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            def.CommandCreate += "    Buchungsjahr INT,\r\n";
            def.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            def.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            def.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            def.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            def.CommandCreate += "    Typ INTEGER\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region DokumentZuordnung
            // DokumentZuordnung links to Beleg, Protokoll, Abschluss and Benutzer, each through a
            // nullable column. A row may point at any combination of them or at none, because the
            // schema does not require exactly one to be set. IstQueue has no default and must be
            // supplied.
            def = new DBDefinition();
            def.Name = "DokumentZuordnung";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            def.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            def.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss,\r\n";
            def.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region DokumentDBInfo
            // DBGuid is NOT NULL with no NEWID() default, so the inserting code has to provide the
            // GUID. DBVersion falls back to 100 when it is omitted.
            def = new DBDefinition();
            def.Name = "DokumentDBInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    Jahr int NOT NULL,\r\n";
            def.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            def.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            def.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region Dokument
            // Dokument needs both DokumentZuordnung and DokumentDBInfo, which are added just
            // before it. DokumentdatenId is NOT NULL but has no REFERENCES clause, so the database
            // accepts any integer there.
            def = new DBDefinition();
            def.Name = "Dokument";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Dokument\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            def.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    Seiten int NOT NULL,\r\n";
            def.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // The -- makes this fragment a remark, so Dokument gets no Daten column. The \r\n ends
            // the remark before DokumentDBInfoNr.
            def.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            def.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            def.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region Dokument Indizes
            def = new DBDefinition();
            def.CommandIndex = "";
            // This composite index groups the documents of one DokumentZuordnung and orders them
            // by DokumentNr, both ascending.
            def.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            def.CommandIndex += "(\r\n";
            def.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            def.CommandIndex += "  DokumentNr ASC\r\n";
            def.CommandIndex += ")\r\n";

            lstCreates.Add(def);

            def = new DBDefinition();
            lstCreates.Add(def);
            #endregion

            
            #region TemporaryScan

            // TemporaryScan holds up to three varbinary(max) images per row, each up to 2 GB.
            // ClientAliveSystemId is bigint to match ClientAliveSystem's key type, but it has no
            // REFERENCES clause, and ClientAliveSystem is added further down the list.
            def = new DBDefinition();
            def.Name = "TemporaryScan";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	TemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "	SortOrderId int,\r\n";
            def.CommandCreate += "	QueueId int,\r\n";
            def.CommandCreate += "	ClientAliveSystemId bigint,\r\n";
            def.CommandCreate += "	Typ nvarchar(10),\r\n";
            def.CommandCreate += "	SVNr nvarchar(50),\r\n";
            def.CommandCreate += "	RezeptNr nvarchar(50),\r\n";
            def.CommandCreate += "	SGVignetteNr nvarchar(50),\r\n";
            def.CommandCreate += "	NAR nvarchar(50),\r\n";
            def.CommandCreate += "	HERNAR nvarchar(50),\r\n";
            def.CommandCreate += "	Rotation int NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "	LastChanged timestamp,\r\n";
            def.CommandCreate += "	ImageBytes varbinary(max),\r\n";
            def.CommandCreate += "	ImageBytesLowRes varbinary(max),\r\n";
            def.CommandCreate += "	ImageBytesHighRes varbinary(max),\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion

            #region TemporaryScanChangeset

            // The identity key again carries the table's own name. Changeset and Zeilen are both
            // nullable.
            def = new DBDefinition();
            def.Name = "TemporaryScanChangeset";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	Changeset bigint,\r\n";
            def.CommandCreate += "	Zeilen int\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region TemporaryCheckDisable

            // TemporaryCheckDisable has a single nullable INT column and no primary key, so the
            // table may hold any number of rows.
            def = new DBDefinition();
            def.Name = "TemporaryCheckDisable";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	Value int\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region TempLockTable

            def = new DBDefinition();
            def.Name = "TempLockTable(Id";
            def.CommandCreate = "";
            // A one-line CREATE TABLE with a single nullable INT column Id and no key.
            def.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(def);
            #endregion


            #region UmbuchungTransaction

            // Rueckgaengig defaults to 0 and Datum to the server time, so an insert may leave both
            // out. The TransId columns in the following tables have the same INT type but no
            // REFERENCES clause, so the database does not tie them to a row here.
            def = new DBDefinition();
            def.Name = "UmbuchungTransaction";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	UmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "	Beschreibung nvarchar(255),\r\n";
            def.CommandCreate += "	Rueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "	Datum datetime NOT NULL DEFAULT getdate()\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion

            #region PosUmbuchungen

            // PosUmbuchungen stores old and new Suchtmittel and StaerkeStueck numbers side by
            // side, all as NOT NULL plain INTs without foreign keys. Only Menge is optional.
            def = new DBDefinition();
            def.Name = "PosUmbuchungen";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            def.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            def.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            def.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            def.CommandCreate += "	PositionNr int NOT NULL,\r\n";
            def.CommandCreate += "	IstEBBeleg bit NOT NULL,\r\n";
            def.CommandCreate += "	Menge decimal(10,3),\r\n";
            def.CommandCreate += "	TransId int NOT NULL\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region PosUmbuchungen

            // Unlike PosUmbuchungen, the old and new position numbers and quantities here are
            // nullable. The Suchtmittel and StaerkeStueck pairs and TransId remain required.
            def = new DBDefinition();
            def.Name = "PosUmbuchungenEB";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	PosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            def.CommandCreate += "	Jahr int NOT NULL,\r\n";
            def.CommandCreate += "	SumMenge decimal(10,3),\r\n";
            def.CommandCreate += "	OldPosNr int,\r\n";
            def.CommandCreate += "	OldMenge decimal(10,3),\r\n";
            def.CommandCreate += "	NewPosNr int,\r\n";
            def.CommandCreate += "	NewMenge decimal(10,3),\r\n";
            def.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            def.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            def.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            def.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            def.CommandCreate += "	TransId int NOT NULL\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region UmbuchungOrigData

            // XMLInformation is nvarchar(max), so it has no practical size limit. Its companion
            // XMLInformationDDVersion may stay NULL.
            def = new DBDefinition();
            def.Name = "UmbuchungOrigData";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	UmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "	DataType int NOT NULL,\r\n";
            def.CommandCreate += "	OldId int NOT NULL,\r\n";
            def.CommandCreate += "	TransId int NOT NULL,\r\n";
            def.CommandCreate += "	XMLInformationDDVersion int,\r\n";
            def.CommandCreate += "	XMLInformation nvarchar(max)\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion

            #region PosUmbuchungenLieferant

            // The key column is named PosUmbuchungId, the same as in PosUmbuchungen, but each
            // table has its own identity sequence starting at 1, so equal values in the two tables
            // name unrelated rows.
            def = new DBDefinition();
            def.Name = "PosUmbuchungenLieferant";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "	OldLieferantId int NOT NULL,\r\n";
            def.CommandCreate += "	NewLieferantId int NOT NULL,\r\n";
            def.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            def.CommandCreate += "	TransId int NOT NULL\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);
            #endregion


            #region PZNBarcode

            // PZN here is nvarchar(7), while StaerkeStueck.PZN is NVARCHAR(8). An eight-character
            // value that fits there is one character too long for this column. EAN allows 13
            // characters.
            def = new DBDefinition();
            def.Name = "PZNBarcode";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	PZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	PZN nvarchar(7) NOT NULL,\r\n";
            def.CommandCreate += "	EAN nvarchar(13) NOT NULL,\r\n";
            // Declaring the timestamp NOT NULL adds no burden on inserts, because the server
            // always fills a rowversion column itself.
            def.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion

            #region DatendienstInfo

            // Typ, Datum, Quelle and Success must be supplied. Einspieldatum defaults to the
            // server time at insert, and Dateiversion and Status may stay NULL.
            def = new DBDefinition();
            def.Name = "DatendienstInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	Typ int NOT NULL,\r\n";
            def.CommandCreate += "	Datum datetime NOT NULL,\r\n";
            def.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
            def.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            def.CommandCreate += "	Quelle int NOT NULL,\r\n";
            def.CommandCreate += "	Success bit NOT NULL,\r\n";
            def.CommandCreate += "	Status nvarchar(100)\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion


            #region UploadSystem

            // The bigint identity can count far past the int limit of 2,147,483,647. ThreadStart
            // and ThreadLastAlive have no defaults, so the inserting code supplies both
            // timestamps, while DeleteFlag starts at 0.
            def = new DBDefinition();
            def.Name = "UploadSystem";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
            def.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
            def.CommandCreate += "	ThreadId nvarchar(50),\r\n";
            def.CommandCreate += "	Node nvarchar(25),\r\n";
            def.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion



            #region ClientAliveSystem


            // ClientAliveSystem has the same shape as UploadSystem with client columns in place of
            // thread columns, plus a Scan flag that also defaults to 0.
            def = new DBDefinition();
            def.Name = "ClientAliveSystem";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
            def.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
            def.CommandCreate += "	ClientName nvarchar(50),\r\n";
            def.CommandCreate += "	Node nvarchar(25),\r\n";
            def.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion


            #region UpdateInfo

            // Typ is char(1), exactly one character. FileSize is bigint, so sizes above
            // 2,147,483,647 bytes still fit.
            def = new DBDefinition();
            def.Name = "UpdateInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            def.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            def.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            def.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
            def.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion



            #region LoginInfo


            // UserId is a nullable int with no REFERENCES to Benutzer, so the database accepts
            // login records for any integer or for none.
            def = new DBDefinition();
            def.Name = "LoginInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	UserId int,\r\n";
            def.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion

            #region DownloadInfo


            // Typ, FileSize, LastModifiedDate and CheckedTime are required with no defaults.
            // ResultText is limited to 255 characters.
            def = new DBDefinition();
            def.Name = "DownloadInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	DownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            def.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            def.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            def.CommandCreate += "	CheckedTime datetime NOT NULL,\r\n";
            def.CommandCreate += "	ResultText nvarchar(255)\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion




            #region GestohlenInfo


            // FromNr and ToNr are bigint and both required. There is no CHECK constraint, so
            // nothing in the schema keeps FromNr at or below ToNr.
            def = new DBDefinition();
            def.Name = "GestohlenInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE GestohlenInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	GestohlenInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	FromNr bigint NOT NULL,\r\n";
            def.CommandCreate += "	ToNr bigint NOT NULL,\r\n";
            def.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";

            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            #endregion

        }
    }
}
